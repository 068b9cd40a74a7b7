/*
 * A content element that draws its image stretched to ImageSize and places it within the content
 * area by Alignment. It reports that size plus padding as its preferred size.
 */
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Visuals
{
   public class ImageElement : ContentElement
   {
      private Image mImage;
      private Size mImageSize;
      public Image Image
      {
         get { return mImage; }
         set 
         {
            // Compares references, so assigning the same Image object again raises nothing.
            if (mImage == value)
            {
               return;
            }
            mImage = value;
            OnPropertyChanged("Image");
         }
      }

      public Size ImageSize
      {
         get { return mImageSize; }
         set
         {
            if (mImageSize == value)
            {
               return;
            }
            mImageSize = value;
            OnPropertyChanged("ImageSize");
         }
      }

      public ImageElement() : base()
      {
         mImageSize = new Size(16, 16);
      }

      protected internal override void PostPaint(PaintContext context)
      {
         base.PostPaint(context);

         // With no image, or when hidden, nothing is drawn here, though the base post-paint has
         // already run.
         if (mImage == null || !Visible)
         {
            return;
         }

         Rectangle alignedBounds = 
            LayoutHelper.AlignBounds(ContentRectangle , mImageSize , Alignment);

         // DrawImage into a rectangle stretches the image to ImageSize; a 32x32 image shrinks to
         // the default 16x16.
         context.Graphics.DrawImage(Image, alignedBounds);
      }

      public override Size GetPreferredSize(PaintContext context)
      {
         // With no image the element asks for no space, padding included, while a hidden element
         // with an image still asks for its full size.
         if(mImage == null)
         {
            return Size.Empty;
         }
         return LayoutHelper.InflateSize(mImageSize , Padding);
      }
   }
}
