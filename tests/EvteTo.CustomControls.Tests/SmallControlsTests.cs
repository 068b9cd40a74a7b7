/*
 * Checks the small stand-alone controls by what they draw and raise, not by their internal state.
 * Most tests render a control into a bitmap with Paint, or draw straight into one, and then sample
 * single pixels at chosen coordinates. Protected mouse handlers and a private field are reached
 * through reflection, so no real input or window is needed. The menu test clears its bitmap to
 * white before each draw so that Inked can tell drawn areas from empty ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using EvteTo.CustomControls.Localization;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class SmallControlsTests
   {
      /// <summary>
      /// Renders the control off-screen at its current size, and the caller disposes the bitmap; a
      /// zero width or height makes the Bitmap constructor throw.
      /// </summary>
      private static Bitmap Paint(Control control)
      {
         var bmp = new Bitmap(control.Width, control.Height);
         control.DrawToBitmap(bmp, new Rectangle(Point.Empty, control.Size));
         return bmp;
      }

      [Fact]
      public void DockLabelHeightFollowsWrappedText()
      {
         using (var form = new Form { ClientSize = new Size(150, 300) })
         {
            var label = new DockLabel { Dock = DockStyle.Top, Text = "word" };
            form.Controls.Add(label);
            form.Show();
            // Read after Show, so this is the laid-out height of a single line at the 150-pixel
            // width.
            int oneLine = label.Height;
            label.Text = string.Join(" ", new string('w', 8), "many words that wrap over several lines", "at this width");
            // Forces the docked label to be measured again at once instead of waiting for a queued
            // layout.
            form.PerformLayout();
            Assert.True(label.Height > 2 * oneLine, label.Height + " vs " + oneLine);
            // At 1000 pixels the same long text fits on one line, so the height must shrink back
            // to exactly the one-line height.
            form.ClientSize = new Size(1000, 300);
            form.PerformLayout();
            Assert.Equal(oneLine, label.Height);
            // The layout narrowing it again measures at the narrower width.
            Assert.True(label.GetPreferredSize(new Size(150, 0)).Height > 2 * oneLine);
         }
      }

      [Fact]
      public void MeterFillsInProportionWithThresholdColours()
      {
         // With a value of 85 on a 100-pixel meter, x=75 must still be filled and x=95 not, so the
         // filled part ends between them.
         using (var meter = new MeterControl { Size = new Size(100, 10), Value = 85 })
         {
            meter.Color1 = Color.Red;
            meter.Color2 = Color.Lime;
            meter.Color3 = Color.Blue;
            using (Bitmap bmp = Paint(meter))
            {
               // x=35 shows Color1 and x=75 shows Color2, so the fill is drawn as coloured bands
               // by position and not in a single colour.
               Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(35, 5).ToArgb());
               Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(75, 5).ToArgb());
               // The unfilled rest of the meter shows this default grey.
               Assert.Equal(Color.FromArgb(210, 210, 210).ToArgb(), bmp.GetPixel(95, 5).ToArgb());
            }
            // The composed images follow later property changes and the new size.
            meter.Color1 = Color.Yellow;
            // At 200 pixels wide the same value fills to about 170, so x=165 is still filled and
            // x=195 is not.
            meter.Size = new Size(200, 10);
            using (Bitmap bmp = Paint(meter))
            {
               Assert.Equal(Color.Yellow.ToArgb(), bmp.GetPixel(35, 5).ToArgb());
               Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(165, 5).ToArgb());
               Assert.Equal(Color.FromArgb(210, 210, 210).ToArgb(), bmp.GetPixel(195, 5).ToArgb());
            }
         }
      }

      /// <summary>
      /// Images the caller supplies must stay in use when a colour or the size changes afterwards,
      /// so the meter draws them and not its own colour bands.
      /// </summary>
      [Fact]
      public void MeterKeepsTheCallersImagesThroughColourAndSizeChanges()
      {
         using (var meter = new MeterControl { Size = new Size(100, 10), Value = 50 })
         using (var back = new Bitmap(200, 10))
         using (var fore = new Bitmap(200, 10))
         {
            // Each image is one solid colour, so any sampled pixel shows which of the two images
            // was drawn there.
            using (Graphics g = Graphics.FromImage(back)) g.Clear(Color.Magenta);
            using (Graphics g = Graphics.FromImage(fore)) g.Clear(Color.Orange);
            meter.MeterBackgroundImage = back;
            meter.MeterForegroundImage = fore;
            meter.Color1 = Color.Red;
            meter.Size = new Size(200, 10);
            // At a value of 50 on 200 pixels, x=50 lies in the filled part and shows the
            // foreground image, while x=150 lies past it and shows the background image.
            using (Bitmap bmp = Paint(meter))
            {
               Assert.Equal(Color.Orange.ToArgb(), bmp.GetPixel(50, 5).ToArgb());
               Assert.Equal(Color.Magenta.ToArgb(), bmp.GetPixel(150, 5).ToArgb());
            }
         }
      }

      [Fact]
      public void ScrollTabBtnArrowsScrollLeftPlusOneRightMinusOne()
      {
         using (var form = new Form())
         {
            var btn = new ScrollTabBtn();
            // The button needs its owning form and the image set before it can take mouse input.
            btn.Init(form, Resource.GetImages());
            var scrolls = new List<int>();
            // ScrollTab hands over an int step, so List.Add can serve as the handler and keeps the
            // steps in order.
            btn.ScrollTab += scrolls.Add;
            // OnMouseDown is protected; invoking Control's method still reaches the button's
            // override through virtual dispatch.
            MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            down.Invoke(btn, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0) });
            // The first press is 2 pixels from the left edge and this one 2 pixels from the right
            // edge, which must give +1 and then -1.
            down.Invoke(btn, new object[] { new MouseEventArgs(MouseButtons.Left, 1, btn.Width - 2, 2, 0) });
            Assert.Equal(new[] { 1, -1 }, scrolls);
         }
      }

      [Fact]
      public void LabelExCutsLongTextAndShowsItAsTooltip()
      {
         using (var label = new LabelEx { Width = 60, Text = "A text much too long for the label" })
         {
            // The tooltip is private, so reflection reads the field to check its text and whether
            // it is active.
            var tip = (ToolTipEx)typeof(LabelEx).GetField("m_tooltip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(label);
            Assert.Equal(label.Text, tip.GetToolTip(label));
            Assert.True(tip.Active);

            // Once the whole text fits, the tooltip must turn itself off without any other call.
            label.Width = 1000;
            Assert.False(tip.Active);
         }
      }

      [Fact]
      public void LinkLabelExTakesTheCallersColoursAndBehaviour()
      {
         using (var link = new LinkLabelEx())
         {
            // Reading through a LinkLabel-typed reference checks what the base control itself
            // reports, not only the derived class's members.
            LinkLabel plain = link;
            Assert.Equal(LinkLabelEx.DEFAULT_COLOR, plain.LinkColor);
            Assert.Equal(System.Windows.Forms.LinkBehavior.NeverUnderline, plain.LinkBehavior);
            link.LinkColor = Color.Green;
            link.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            Assert.Equal(Color.Green, plain.LinkColor);
            Assert.Equal(System.Windows.Forms.LinkBehavior.HoverUnderline, plain.LinkBehavior);
         }
      }

      [Fact]
      public void ContextMenuExDrawsImageTextAndShortcutAtTheRightEdge()
      {
         var menu = new ContextMenuEx();
         // The strip is 160 pixels wide, ten 16-pixel cells: blue fills cell 0 and red fills the
         // cell at x=128, cell 8.
         var strip = new Bitmap(160, 16);
         using (Graphics g = Graphics.FromImage(strip))
         {
            g.FillRectangle(Brushes.Blue, 0, 0, 16, 16);
            g.FillRectangle(Brushes.Red, 128, 0, 16, 16);
         }
         menu.SetImageList(strip, 10, Color.Magenta);
         var item = new MenuItemEx("Open", null) { m_imageIndex = 0, ShortcutText = "Ctrl+O" };
         menu.MenuItems.Add(item);
         // Called after the item is added to the menu, before any drawing.
         item.PostInit();

         using (var bmp = new Bitmap(400, 32))
         using (Graphics g = Graphics.FromImage(bmp))
         {
            g.Clear(Color.White);
            // The item starts at x=100, so a 16-pixel image covers x=100 to 116, and (108,8) is
            // its centre.
            var bounds = new Rectangle(100, 0, 200, 16);
            menu.OnDrawItem(item, new DrawItemEventArgsEx(g, SystemInformation.MenuFont, bounds, 0,
                                                         DrawItemState.None, Color.Black, Color.White));
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(108, 8).ToArgb());
            Assert.True(Inked(bmp, 120, 150), "item text");
            // The bounds end at x=300, so a shortcut drawn against the right edge falls between
            // 250 and 300.
            Assert.True(Inked(bmp, 250, 300), "shortcut near the right edge");
            Assert.False(Inked(bmp, 170, 250), "nothing between text and shortcut");

            // A checked item without an image of its own shows the check image, index 8.
            g.Clear(Color.White);
            // This item sets no image index; passing Checked state must make it draw cell 8, the
            // red one.
            menu.OnDrawItem(new MenuItemEx("Wrap", null), new DrawItemEventArgsEx(g, SystemInformation.MenuFont, bounds, 1,
                                                         DrawItemState.Checked, Color.Black, Color.White));
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(108, 8).ToArgb());

            // An item twice the image height shows the image scaled to 32x32.
            g.Clear(Color.White);
            // With a 32-pixel height, (120,28) lies outside a 16-pixel image at x=100 but inside
            // one scaled to 32 pixels, so blue there proves the scaling.
            menu.OnDrawItem(item, new DrawItemEventArgsEx(g, SystemInformation.MenuFont, new Rectangle(100, 0, 200, 32), 0,
                                                         DrawItemState.None, Color.Black, Color.White));
            Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(120, 28).ToArgb());
         }
      }

      /// <summary>
      /// Scans every row of the columns from up to but not including to, and returns true at the
      /// first pixel that is not white.
      /// </summary>
      private static bool Inked(Bitmap bmp, int from, int to)
      {
         for (int x = from; x < to; x++)
            for (int y = 0; y < bmp.Height; y++)
               if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                  return true;
         return false;
      }
   }
}
