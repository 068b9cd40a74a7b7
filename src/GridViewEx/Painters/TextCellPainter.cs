using System;
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// Paints a string as its TextPainterAppearance says: the text takes its measured size (or the
   /// fixed MinimumSize) at TextPosition and leaves the rest of the area to the next painter.
   /// </summary>
   public class TextCellPainter : ICellPainter<string>
   {
      private readonly TextPainterAppearance mAppearance;

      public TextCellPainter() : this(new TextPainterAppearance())
      {
      }

      public TextCellPainter(TextPainterAppearance appearance)
      {
         mAppearance = appearance;
      }

      public Rectangle Paint(Graphics graphics, Rectangle availableArea, string state)
      {
         if (string.IsNullOrEmpty(state))
         {
            return availableArea;
         }

         using (StringFormat format = CreateFormat())
         {
            Rectangle part;
            Rectangle remaining = SplitArea(availableArea, GetTextSize(graphics, state, format), mAppearance.TextPosition, out part);
            Rectangle textBounds = new Rectangle(
               part.X + mAppearance.TextPadding.Left,
               part.Y + mAppearance.TextPadding.Top,
               part.Width - mAppearance.TextPadding.Horizontal,
               part.Height - mAppearance.TextPadding.Vertical);

            if (textBounds.Width > 0 && textBounds.Height > 0)
            {
               graphics.DrawString(state, mAppearance.TextFont, mAppearance.TextBrush, textBounds, format);
            }
            return remaining;
         }
      }

      public Size GetPreferedMinimalSize(Graphics graphics, string state, Size internalAreaSize)
      {
         if (string.IsNullOrEmpty(state))
         {
            return internalAreaSize;
         }
         using (StringFormat format = CreateFormat())
         {
            return CombineSize(GetTextSize(graphics, state, format), internalAreaSize, mAppearance.TextPosition);
         }
      }

      /// <summary>
      /// The text's size measured with the format it is drawn with, or the fixed MinimumSize.
      /// </summary>
      private Size GetTextSize(Graphics graphics, string text, StringFormat format)
      {
         if (mAppearance.SizingMode == TextPainterSizingMode.Fixed)
         {
            return mAppearance.MinimumSize;
         }

         Size size = Size.Ceiling(graphics.MeasureString(text, mAppearance.TextFont, PointF.Empty, format)) + mAppearance.TextPadding.Size;
         return new Size(Math.Max(size.Width, mAppearance.MinimumSize.Width), Math.Max(size.Height, mAppearance.MinimumSize.Height));
      }

      private StringFormat CreateFormat()
      {
         StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
         format.Alignment = mAppearance.HorizontalAlignment;
         format.LineAlignment = mAppearance.VerticalAlignment;
         format.Trimming = StringTrimming.EllipsisCharacter;
         return format;
      }

      /// <summary>
      /// Cuts a part of the given size (at most the whole area) from the area's side named by the
      /// position and returns what is left; Left and Right parts take the full height, Top and
      /// Bottom parts the full width.
      /// </summary>
      internal static Rectangle SplitArea(Rectangle area, Size partSize, PaintPosition position, out Rectangle part)
      {
         int width = Math.Max(0, Math.Min(partSize.Width, area.Width));
         int height = Math.Max(0, Math.Min(partSize.Height, area.Height));

         switch (position)
         {
            case PaintPosition.Right:
            case PaintPosition.RightWithoutText:
               part = new Rectangle(area.Right - width, area.Y, width, area.Height);
               return new Rectangle(area.X, area.Y, area.Width - width, area.Height);
            case PaintPosition.Top:
               part = new Rectangle(area.X, area.Y, area.Width, height);
               return new Rectangle(area.X, area.Y + height, area.Width, area.Height - height);
            case PaintPosition.Bottom:
               part = new Rectangle(area.X, area.Bottom - height, area.Width, height);
               return new Rectangle(area.X, area.Y, area.Width, area.Height - height);
            default:
               part = new Rectangle(area.X, area.Y, width, area.Height);
               return new Rectangle(area.X + width, area.Y, area.Width - width, area.Height);
         }
      }

      /// <summary>
      /// The size of a part placed beside (Left, Right) or above/below (Top, Bottom) an inner area.
      /// </summary>
      internal static Size CombineSize(Size partSize, Size internalAreaSize, PaintPosition position)
      {
         if (position == PaintPosition.Top || position == PaintPosition.Bottom)
         {
            return new Size(Math.Max(partSize.Width, internalAreaSize.Width), partSize.Height + internalAreaSize.Height);
         }
         return new Size(partSize.Width + internalAreaSize.Width, Math.Max(partSize.Height, internalAreaSize.Height));
      }
   }
}
