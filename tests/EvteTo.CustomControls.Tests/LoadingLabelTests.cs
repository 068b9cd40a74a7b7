/*
 * Checks that a LoadingLabel's visibility follows its Loading flag: it becomes visible when
 * loading starts and hidden when loading stops.
 */
using EvteTo.CustomControls;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class LoadingLabelTests
   {
      [Fact]
      public void ShowsWhileLoading()
      {
         using (var label = new LoadingLabel())
         {
            label.Loading = true;
            Assert.True(label.Visible);
            label.Loading = false;
            Assert.False(label.Visible);
         }
      }
   }
}
