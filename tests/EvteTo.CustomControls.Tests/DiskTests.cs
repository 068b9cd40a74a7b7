using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class DiskTests
   {
      private static string LabelText(Control control, string name)
      {
         return control.Controls[name].Text;
      }

      [Fact]
      public void DiskCapacityDrawsThePieWithLabelsAndLegend()
      {
         using (DiskCapacity disk = new DiskCapacity())
         {
            disk.Units = "GB";
            disk.MaxCapacity = 100;
            // These are values close to a third, so the labels show rounding to two decimals.
            disk.UsedCapacity = 33.333332f;
            disk.FreeCapacity = 66.666668f;
            Assert.Equal("100.00 GB", LabelText(disk, "mMaxCapacityLabel"));
            Assert.Equal("33.33 GB", LabelText(disk, "mUsedCapacityLabel"));
            Assert.Equal("66.67 GB", LabelText(disk, "mFreeCapacityLabel"));
            Assert.Equal("Used:", LabelText(disk, "staticUsed"));

            disk.UsedCapacity = 25;
            using (Bitmap bmp = new Bitmap(disk.Width, disk.Height))
            {
               disk.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
               // The circle is right-aligned; the used quarter is its upper right.
               int cx = disk.Width - 5 - 55 / 2, cy = 5 + 55 / 2;
               // Points 12 pixels off the centre on each diagonal lie well inside the 27-pixel
               // radius (55 / 2 in integer division).
               Assert.Equal(disk.UsedColor.ToArgb(), bmp.GetPixel(cx + 12, cy - 12).ToArgb());
               Assert.Equal(disk.FreeColor.ToArgb(), bmp.GetPixel(cx - 12, cy + 12).ToArgb());
               Assert.Equal(disk.FreeColor.ToArgb(), bmp.GetPixel(cx - 12, cy - 12).ToArgb());
            }
            Assert.Equal(disk.UsedColor, disk.Controls["mUsedLegend"].BackColor);
         }
      }

      /// <summary>
      /// TB is 2^40, beyond int range, hence long.
      /// </summary>
      private const long MB = 1024 * 1024, GB = 1024 * MB, TB = 1024 * GB;

      [Fact]
      public void DiskCapControlGivesBytesFromNumberAndUnit()
      {
         using (DiskCapControl disk = new DiskCapControl())
         {
            NumericUpdownEx number = (NumericUpdownEx)disk.Controls["nudex"];
            ComboBox unit = (ComboBox)disk.Controls["cmb"];
            int changes = 0;
            disk.ValueChanged += delegate { changes++; };
            // A new control starts at 4 GB.
            Assert.Equal(4 * GB, disk.Value);

            // Index 0 is MB and index 1 is GB, as the texts below show. Changing the unit raises
            // ValueChanged once.
            unit.SelectedIndex = 0;
            Assert.Equal(1, changes);
            number.Text = "512";
            Assert.Equal(512 * MB, disk.Value);
            Assert.Equal("512 MB", disk.ValueString);
            Assert.Equal(2, changes);
            unit.SelectedIndex = 1;
            Assert.Equal("512 GB", disk.ValueString);   // read before Value

            // 1.5 TB selects TB as the unit and 1.5 as the number.
            disk.Value = 3 * TB / 2;
            Assert.Equal("TB", unit.Text);
            Assert.Equal(1.5m, number.Value);
            Assert.Equal("1.5 TB", disk.ValueString);
         }
      }

      [Fact]
      public void TypedValueOutOfRangeIsPulledIntoRange()
      {
         using (DiskCapControl disk = new DiskCapControl())
         {
            NumericUpdownEx number = (NumericUpdownEx)disk.Controls["nudex"];
            // The unit stays GB, so typing 20 goes beyond this 8 GB maximum.
            disk.Maximum = 8 * GB;
            string typed = null;
            int corrected = 0;
            // The inner box reports the text as it was typed, before correction.
            number.ValueAutocorrected += delegate(object sender, StringEventArgs e) { typed = e.String; };
            disk.ValueAutocorrected += delegate { corrected++; };

            // The 20 is clamped to 8, and each of the two correction events fires once.
            number.Text = "20";
            Assert.Equal(8 * GB, disk.Value);
            Assert.Equal("20", typed);
            Assert.Equal(1, corrected);
            Assert.Equal(8m, number.Value);
         }
      }

      [Fact]
      public void TypedValueOutOfRangeIsReportedWhenTheBoxIsLeft()
      {
         using (Form form = new Form())
         {
            DiskCapControl disk = new DiskCapControl();
            TextBox elsewhere = new TextBox();
            form.Controls.AddRange(new Control[] { disk, elsewhere });
            form.Show();
            disk.Maximum = 500 * GB;
            int corrected = 0;
            disk.ValueAutocorrected += delegate { corrected++; };
            NumericUpdownEx number = (NumericUpdownEx)disk.Controls["nudex"];
            number.Focus();
            // Setting the inner TextBox text does not commit it. Leaving the box does, which
            // clamps 800 to 500 and reports one correction.
            number.Controls.OfType<TextBox>().Single().Text = "800";   // typed
            elsewhere.Focus();
            Assert.Equal(1, corrected);
            Assert.Equal(500 * GB, disk.Value);
         }
      }

      [Fact]
      public void NumberBoxShowsTheWidestValueWhole()
      {
         using (DiskCapControl disk = new DiskCapControl())
         {
            NumericUpdownEx number = (NumericUpdownEx)disk.Controls["nudex"];
            Control unit = disk.Controls["cmb"];
            // The spin buttons are the one child that is not the TextBox.
            Control spin = number.Controls.Cast<Control>().Single(c => !(c is TextBox));
            disk.Value = 1023 * GB;    // four digits and eight decimals: "1023.00000000"
            // The widest text must end before the spin buttons, and both the box and the unit list
            // must fit inside the control.
            Assert.True(TextRenderer.MeasureText(number.Text, number.Font, Size.Empty, TextFormatFlags.NoPadding).Width < spin.Left);
            Assert.True(number.Right <= unit.Left && unit.Right <= disk.Width);
         }
      }

      [Fact]
      public void RangeRules()
      {
         using (DiskCapControl disk = new DiskCapControl())
         {
            // 5000 GB is beyond the default range, so both setters throw.
            Assert.ThrowsAny<System.Exception>(() => disk.Value = 5000 * GB);
            Assert.ThrowsAny<System.Exception>(() => disk.Minimum = 5000 * GB);
            // Raising Minimum above the value pulls the value up with it.
            disk.Minimum = 10 * GB;
            Assert.Equal(10 * GB, disk.Value);
         }
      }
   }
}
