using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.GridViewEx.Painters;

namespace EvteTo.CustomControls.GridViewEx.Columns
{
   /// <summary>
   /// A column header cell that holds an image beside its text.
   /// </summary>
   public class GridViewExHeaderCellBase : DataGridViewColumnHeaderCell
   {
      private Image mImage;

      public Image Image
      {
         get { return mImage; }
         set
         {
            mImage = value;
            if (DataGridView != null)
            {
               DataGridView.InvalidateCell(this);
            }
         }
      }
   }

   /// <summary>
   /// Paints a column header in the raised, gradient look of the grid's remaining header: the sort
   /// glyph at the right, then the image and the text where the column's HeaderImagePosition,
   /// HeaderTextPosition and appearances put them. An image at LeftWithoutText or
   /// RightWithoutText shows only while the header has no text.
   /// </summary>
   public class GridViewExHeaderCell : GridViewExHeaderCellBase
   {
      private const int SORT_GLYPH_WIDTH = 14;
      private static readonly ICellPainter<int> BackgroundPainter = GridViewEx.CreateDefaultRemainingHeaderPainter();
      private static readonly TextPainterAppearance DefaultTextAppearance = new TextPainterAppearance();
      private static readonly ImagePainterAppearance DefaultImageAppearance = new ImagePainterAppearance();

      protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
         DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
         DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
      {
         Rectangle area = BackgroundPainter.Paint(graphics, cellBounds, 0);

         if (SortGlyphDirection != SortOrder.None && area.Width > SORT_GLYPH_WIDTH)
         {
            DrawSortGlyph(graphics, new Rectangle(area.Right - SORT_GLYPH_WIDTH, area.Y, SORT_GLYPH_WIDTH, area.Height));
            area.Width -= SORT_GLYPH_WIDTH;
         }

         GridViewExColumnBase column = OwningColumn as GridViewExColumnBase;
         TextPainterAppearance textAppearance = column != null ? column.HeaderTextAppearance : DefaultTextAppearance;
         ImagePainterAppearance imageAppearance = column != null ? column.HeaderImageAppearance : DefaultImageAppearance;
         string text = formattedValue as string;

         bool withoutText = imageAppearance.ImagePosition == PaintPosition.LeftWithoutText
            || imageAppearance.ImagePosition == PaintPosition.RightWithoutText;
         if (!withoutText || string.IsNullOrEmpty(text))
         {
            area = new ImageCellPainter(imageAppearance).Paint(graphics, area, Image);
         }
         new TextCellPainter(textAppearance).Paint(graphics, area, text);
      }

      /// <summary>
      /// A small triangle centred in the area: pointing up for ascending, down for descending.
      /// </summary>
      private void DrawSortGlyph(Graphics graphics, Rectangle area)
      {
         int x = area.X + area.Width / 2;
         int y = area.Y + area.Height / 2;
         Point[] points = SortGlyphDirection == SortOrder.Ascending
            ? new Point[] { new Point(x - 4, y + 2), new Point(x + 4, y + 2), new Point(x, y - 2) }
            : new Point[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 2) };
         graphics.FillPolygon(SystemBrushes.ControlDark, points);
      }
   }
}
