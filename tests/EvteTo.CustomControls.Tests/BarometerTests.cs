using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class BarometerTests
   {
      /// <summary>Sends arrow keys and paints the way WinForms does.</summary>
      private class TestBarometer : Barometer
      {
         public void Press(Keys key)
         {
            // 0x100 is the Windows key-down message. Reading Handle creates the window, so Press
            // works on a barometer that was never shown.
            Message msg = Message.Create(Handle, 0x100, (System.IntPtr)(int)key, System.IntPtr.Zero);
            ProcessCmdKey(ref msg, key);
         }

         public void PaintOn(Graphics g)
         {
            // The paint covers the whole client area, as a full repaint would.
            OnPaint(new PaintEventArgs(g, ClientRectangle));
         }
      }

      [Fact]
      public void KeysAndEventsChangeTheValueWithinItsRules()
      {
         using (var b = new TestBarometer())
         {
            b.Minimum = 10;
            b.Maximum = 100;
            b.Increment = 10;
            b.Value = 50;
            b.Ticks.Add(20, "20");
            b.Ticks.Add(80, "80");
            b.Markers.Add(30, Color.Red);
            b.RedMaximum = 90;
            var changed = new List<ulong>();
            var bad = new List<string>();
            // This records the value after each accepted change. Rejected or cancelled sets add
            // nothing, and the set to 50 happens before the handler is attached.
            b.ValueChanged += (s, e) => changed.Add(b.Value);
            // Each rejected set is reported as the property name and the offered value.
            b.BadPropertySet += a => bad.Add(a.prop + "=" + a.val);

            b.Press(Keys.Up);      // 60, then on to the next tick
            Assert.Equal(80UL, b.Value);
            b.Press(Keys.Down);    // 70, then down to the highest tick below
            Assert.Equal(20UL, b.Value);
            b.Press(Keys.Left);    // no tick below 10: Minimum
            Assert.Equal(10UL, b.Value);

            b.Value = 55;          // not a multiple of Increment
            b.Value = 100;         // beyond the red maximum
            b.Maximum = 10;        // no range left
            // The rejections arrive in order, and none of them moves Value from the Minimum that
            // Left reached.
            Assert.Equal(new[] { "Value=55", "Value=100", "Maximum=10" }, bad);
            Assert.Equal(10UL, b.Value);

            // A ValueChanging handler may swap in another value, so 40 is stored instead of 60.
            Barometer.ValueChangingHandler replace = a => a.newValue = 40;
            b.ValueChanging += replace;
            b.Value = 60;
            Assert.Equal(40UL, b.Value);
            b.ValueChanging -= replace;
            // Cancelling keeps the old value and raises no ValueChanged.
            b.ValueChanging += a => a.cancel = true;
            b.Value = 70;
            Assert.Equal(40UL, b.Value);
            Assert.Equal(new ulong[] { 80, 20, 10, 40 }, changed);
         }
      }

      [Fact]
      public void DownAtZeroStaysAtZero()
      {
         using (var b = new TestBarometer())
         {
            b.Minimum = 0;
            b.Maximum = 100;
            b.Increment = 10;
            b.Value = 0;
            b.Ticks.Add(50, "50");
            b.Ticks.Add(100, "100");
            // Value is unsigned, so 0 minus Increment would wrap around. The result must stay at
            // 0.
            b.Press(Keys.Down);
            Assert.Equal(0UL, b.Value);
         }
      }

      [Fact]
      public void OtherCommandKeysReachTheFormsMenu()
      {
         using (var form = new Form())
         {
            var b = new TestBarometer();
            var save = new ToolStripMenuItem("Save") { ShortcutKeys = Keys.Control | Keys.S };
            int saved = 0;
            save.Click += (s, e) => saved++;
            var menu = new MenuStrip();
            menu.Items.Add(new ToolStripMenuItem("File", null, save));
            form.Controls.AddRange(new Control[] { b, menu });
            form.MainMenuStrip = menu;
            form.Show();
            // Ctrl+S is not one of the barometer's keys, so ProcessCmdKey must pass it on to the
            // form, where the menu shortcut fires once.
            b.Press(Keys.Control | Keys.S);
            Assert.Equal(1, saved);
         }
      }

      [Fact]
      public void HorizontalUpperGrayBandReachesTheEnd()
      {
         using (var b = new TestBarometer())
         using (var bmp = new Bitmap(400, 60))
         using (Graphics g = Graphics.FromImage(bmp))
         {
            b.Size = bmp.Size;
            b.Markers.Clear();
            // Markers and uniform ticks are removed so that only band colours lie on the sampled
            // row.
            b.UniformTicks = 0;
            b.Maximum = 1000;
            b.GrayMaximum = 100;
            b.PaintOn(g);
            // The band starts near x 40; both points lie inside it.
            Assert.Equal(bmp.GetPixel(60, 30), bmp.GetPixel(380, 30));
            // x 20 lies before the band, so its colour must differ.
            Assert.NotEqual(bmp.GetPixel(20, 30), bmp.GetPixel(380, 30));
         }
      }
   }
}
