using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// Paints one part of a cell for a state value.
   /// </summary>
   public interface ICellPainter<T>
   {
      /// <summary>
      /// Paints in the available area and returns the area left for the next painter.
      /// </summary>
      Rectangle Paint(Graphics graphics, Rectangle availableArea, T state);

      /// <summary>
      /// Returns the smallest size that holds this painter's part around an internal area of the
      /// given size.
      /// </summary>
      Size GetPreferedMinimalSize(Graphics graphics, T state, Size internalAreaSize);
   }

   /// <summary>
   /// Where a painter puts its part in the available area. The WithoutText positions place an
   /// image like Left and Right, but a header paints it only when the header has no text.
   /// </summary>
   public enum PaintPosition
   {
      Left,
      Right,
      Top,
      Bottom,
      LeftWithoutText,
      RightWithoutText
   }

   /// <summary>
   /// A cell value made of an image and a text.
   /// </summary>
   public class TextWithImage
   {
      private Image mImage;
      private string mText;

      public Image Image
      {
         get { return mImage; }
         set { mImage = value; }
      }

      public string Text
      {
         get { return mText; }
         set { mText = value; }
      }
   }
}
