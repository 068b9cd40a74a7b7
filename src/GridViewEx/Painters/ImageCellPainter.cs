/*
 * ImagePainterAppearance holds the position, and ImageCellPainter reads it on every Paint and size
 * call, so changing a shared appearance later moves the image in later paints. Both methods use
 * TextCellPainter's SplitArea and CombineSize, so images and text share cell space the same way.
 */
using System;
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// The parameters used to render an image: where it goes in the area.
   /// </summary>
   public class ImagePainterAppearance : ICloneable
   {
      private PaintPosition mImagePosition;

      public PaintPosition ImagePosition
      {
         get { return mImagePosition; }
         set { mImagePosition = value; }
      }

      public ImagePainterAppearance()
      {
         mImagePosition = PaintPosition.Left;
      }

      /// <summary>
      /// The new copy is independent, so changing the original's position does not affect a painter
      /// built from the copy.
      /// </summary>
      public object Clone()
      {
         return new ImagePainterAppearance() { ImagePosition = ImagePosition };
      }
   }

   /// <summary>
   /// Paints an image at ImagePosition with a 2 pixel margin, shrunk to fit the area but never
   /// enlarged, and leaves the rest of the area to the next painter.
   /// </summary>
   public class ImageCellPainter : ICellPainter<Image>
   {
      private const int IMAGE_MARGIN = 2;
      private readonly ImagePainterAppearance mAppearance;

      public ImageCellPainter() : this(new ImagePainterAppearance())
      {
      }

      public ImageCellPainter(ImagePainterAppearance appearance)
      {
         mAppearance = appearance;
      }

      public Rectangle Paint(Graphics graphics, Rectangle availableArea, Image state)
      {
         if (state == null)
         {
            return availableArea;
         }

         // Capped at 1, so images are never enlarged; e.g. a 20x20 area and a 32x32 image gives
         // (20-4)/32 = 0.5, so 16x16.
         float scale = Math.Min(1f, Math.Min(
            (availableArea.Width - 2f * IMAGE_MARGIN) / state.Width,
            (availableArea.Height - 2f * IMAGE_MARGIN) / state.Height));
         // Scale is zero or less when the area is at most 4 pixels (the two margins) wide or high;
         // the whole area is returned.
         if (scale <= 0)
         {
            return availableArea;
         }

         Size imageSize = new Size((int)(state.Width * scale), (int)(state.Height * scale));
         Rectangle part;
         Rectangle remaining = TextCellPainter.SplitArea(availableArea,
            imageSize + new Size(2 * IMAGE_MARGIN, 2 * IMAGE_MARGIN), mAppearance.ImagePosition, out part);

         // Centers the image inside its margined part; Left and Right parts span the full height.
         Rectangle imageBounds = new Rectangle(
            part.X + (part.Width - imageSize.Width) / 2,
            part.Y + (part.Height - imageSize.Height) / 2,
            imageSize.Width,
            imageSize.Height);
         graphics.DrawImage(state, imageBounds);
         return remaining;
      }

      public Size GetPreferedMinimalSize(Graphics graphics, Image state, Size internalAreaSize)
      {
         if (state == null)
         {
            return internalAreaSize;
         }
         // Uses the unscaled size; e.g. a 16x16 image at Left beside a 50x20 inner area needs
         // 70x20.
         return TextCellPainter.CombineSize(state.Size + new Size(2 * IMAGE_MARGIN, 2 * IMAGE_MARGIN),
            internalAreaSize, mAppearance.ImagePosition);
      }
   }
}
