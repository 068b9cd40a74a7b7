using System.Drawing;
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
               Assert.Equal(disk.UsedColor.ToArgb(), bmp.GetPixel(cx + 12, cy - 12).ToArgb());
               Assert.Equal(disk.FreeColor.ToArgb(), bmp.GetPixel(cx - 12, cy + 12).ToArgb());
               Assert.Equal(disk.FreeColor.ToArgb(), bmp.GetPixel(cx - 12, cy - 12).ToArgb());
            }
            Assert.Equal(disk.UsedColor, disk.Controls["mUsedLegend"].BackColor);
         }
      }
   }
}
