using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Visuals
{
   public interface ILayoutElement
   {
      /// <summary>
      /// Returns minimum required area to display it's Content including padding
      /// </summary>
      /// <returns></returns>
      Size GetPreferredSize(PaintContext context);
   }

   public class PaintContext
   {
      public Graphics Graphics;
      public object State;
      /// <summary>
      /// One StringFormat per context, reused by whatever draws with this context.
      /// </summary>
      public StringFormat SharedStringFormat;

      public PaintContext(Graphics graphics)
      {
         Graphics = graphics;
         SharedStringFormat = new StringFormat();
      }
   }

   public static class LayoutHelper
   {
      /// <summary>
      /// Places a rectangle of the given size in the area as the alignment says; the size is kept
      /// even where it is larger than the area.
      /// </summary>
      public static Rectangle AlignBounds(Rectangle area, Size size, ContentAlignment alignment)
      {
         int x = area.X;
         int y = area.Y;

         if ((alignment & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
         {
            x += (area.Width - size.Width) / 2;
         }
         else if ((alignment & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
         {
            x = area.Right - size.Width;
         }

         if ((alignment & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0)
         {
            y += (area.Height - size.Height) / 2;
         }
         else if ((alignment & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
         {
            y = area.Bottom - size.Height;
         }

         return new Rectangle(new Point(x, y), size);
      }

      /// <summary>
      /// The size grown by the padding on every side.
      /// </summary>
      public static Size InflateSize(Size size, Padding padding)
      {
         return size + padding.Size;
      }
   }
}
