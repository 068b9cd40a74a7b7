/*
 * Draws into bitmaps and finds pixels to check where UniversalPainter and a header cell put images
 * and text. FirstX scans columns from the left and returns the first x holding a matching pixel.
 * RedX looks for the pure red of the Red squares, and TextX for any dark pixel, which on the light
 * header is text. ProbeHeaderCell calls the protected Paint of GridViewExHeaderCell as a header
 * cell (row -1), so the column's image and text positions can be read off the result.
 */
using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.Columns;
using EvteTo.CustomControls.GridViewEx.Painters;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class GridViewExPainterTests
   {
      private static Bitmap Red(int size)
      {
         Bitmap bitmap = new Bitmap(size, size);
         using (Graphics g = Graphics.FromImage(bitmap))
            g.Clear(Color.Red);
         return bitmap;
      }

      /// <summary>The x of the first red pixel on the middle line, or -1.</summary>
      private static int RedX(Bitmap bitmap)
      {
         return FirstX(bitmap, c => c.ToArgb() == Color.Red.ToArgb());
      }

      /// <summary>The x of the first pixel of the text, dark on the light header.</summary>
      private static int TextX(Bitmap bitmap)
      {
         return FirstX(bitmap, c => c.R + c.G + c.B < 250);
      }

      private static int FirstX(Bitmap bitmap, System.Predicate<Color> match)
      {
         // Only rows 2 to Height-3 are tested, so marks in the outer two rows at the top and
         // bottom never count as matches.
         for (int x = 0; x < bitmap.Width; x++)
            for (int y = 2; y < bitmap.Height - 2; y++)
               if (match(bitmap.GetPixel(x, y)))
                  return x;
         return -1;
      }

      [Fact]
      public void UniversalPainterPaintsTextImagesAndBoth()
      {
         Bitmap bitmap = new Bitmap(100, 20);
         Rectangle area = new Rectangle(0, 0, 100, 20);
         using (Graphics g = Graphics.FromImage(bitmap))
         {
            Rectangle afterImage = UniversalPainter.Instance.Paint(g, area, Red(8));
            // An 8-pixel image drawn at x = 2 leaves the space from 12 on: 2 + 8 + a 2-pixel gap =
            // 12, and 100 - 12 = 88 wide.
            Assert.Equal(new Rectangle(12, 0, 88, 20), afterImage);
            Assert.Equal(2, RedX(bitmap));

            Rectangle afterText = UniversalPainter.Instance.Paint(g, area, "text");
            Rectangle afterBoth = UniversalPainter.Instance.Paint(g, area, new TextWithImage() { Image = Red(8), Text = "text" });
            Assert.True(afterText.X > 2);
            // With an image, the text starts the same 12 pixels further right than without one.
            Assert.Equal(afterText.X + 12, afterBoth.X);

            // For an int value the painter hands back the area unchanged.
            Assert.Equal(area, UniversalPainter.Instance.Paint(g, area, 5));
         }
      }

      private class ProbeHeaderCell : GridViewExHeaderCell
      {
         public Bitmap Render(string text)
         {
            Bitmap bitmap = new Bitmap(120, 20);
            Rectangle bounds = new Rectangle(0, 0, 120, 20);
            using (Graphics g = Graphics.FromImage(bitmap))
               Paint(g, bounds, bounds, -1, DataGridViewElementStates.None, text, text, "", new DataGridViewCellStyle(),
                  new DataGridViewAdvancedBorderStyle(), DataGridViewPaintParts.All);
            return bitmap;
         }
      }

      [Fact]
      public void HeaderCellPaintsTheImageWhereTheColumnSays()
      {
         TextColumn column = new TextColumn("Name");
         ProbeHeaderCell cell = new ProbeHeaderCell();
         column.HeaderCell = cell;
         column.HeaderImage = Red(8);
         using (new TestGrid(GroupRows.Plain("a"), column))
         {
            Assert.InRange(RedX(cell.Render("Name")), 0, 10);
            Assert.InRange(TextX(cell.Render("Name")), 10, 20);
            column.HeaderTextPosition = PaintPosition.Right;
            Assert.InRange(TextX(cell.Render("Name")), 60, 120);
            column.HeaderImagePosition = PaintPosition.Right;
            Assert.InRange(RedX(cell.Render("Name")), 100, 120);

            cell.SortGlyphDirection = SortOrder.Ascending;
            // A sort glyph takes room at the right edge and pushes the right-placed image left,
            // into 90 to 105.
            Assert.InRange(RedX(cell.Render("Name")), 90, 105);

            column.HeaderImagePosition = PaintPosition.LeftWithoutText;
            // LeftWithoutText draws the image only when the header text is empty.
            Assert.Equal(-1, RedX(cell.Render("Name")));
            Assert.InRange(RedX(cell.Render("")), 0, 10);
         }
      }
   }
}
