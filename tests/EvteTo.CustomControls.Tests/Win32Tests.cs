using System.Windows.Forms;
using EvteTo.CustomControls.Util;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class Win32Tests
   {
      [Fact]
      public void WindowAAsksTheApiAboutTheWindow()
      {
         using (var form = new Form())
         {
            form.Show();
            // With no native window, the API names no foreground window and no clip region.
            Assert.False(WindowA.ForegroundWindow(form));
            Assert.False(WindowA.IsWindowPartiallyCovered(form.Handle));
         }
      }
   }
}
