using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class PopUpTests
   {
      private class ClickableLink : LinkLabelPopUp
      {
         public void Click()
         {
            OnClick(EventArgs.Empty);
         }
      }

      [Fact]
      public void ClickingTheLinkTogglesTheFloatingPopUp()
      {
         using (ClickableLink link = new ClickableLink())
         {
            Label hosted = new Label();
            hosted.Size = new Size(120, 40);
            link.Text = "Details";
            link.ControlToBePutIntoPopUp = hosted;
            link.PopUpWrapsToControls = true;

            link.Click();
            PopUpControl popUp = (PopUpControl)hosted.Parent;
            Form window = popUp.FindForm();
            Assert.True(hosted.Visible);
            Assert.Equal(new Size(120, 40), popUp.ClientSize);
            Assert.Equal(new Point(Cursor.Position.X, Cursor.Position.Y + 10), window.Location);

            link.Click();
            Assert.False(popUp.Visible);
            Assert.False(window.Visible);

            link.Click();
            Assert.True(window.Visible);
            Assert.Same(popUp, hosted.Parent);
            popUp.Dispose();
         }
      }

      [Fact]
      public void EmptyLinkAreaOpensNothing()
      {
         using (ClickableLink link = new ClickableLink())
         {
            Label hosted = new Label();
            link.Text = "Details";
            link.LinkArea = new LinkArea(0, 0);
            link.ControlToBePutIntoPopUp = hosted;
            link.Click();
            Assert.Null(hosted.Parent);
         }
      }
   }
}
