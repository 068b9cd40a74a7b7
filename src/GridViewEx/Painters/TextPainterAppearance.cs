using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// Determine sizing mode
   /// </summary>
   public enum TextPainterSizingMode
   {
      /// <summary>
      /// The size of the painter is determined by the size of the content 
      /// </summary>
      Content,

      /// <summary>
      /// The size of the painter is set to the minimum size property
      /// </summary>
      Fixed
   }

   /// <summary>
   /// This calss groups all the parameters used to 
   /// render a string value , like font , alignment ,...
   /// </summary>
   public class TextPainterAppearance : ICloneable
   {
      private PaintPosition mTextPosition;
      private TextPainterSizingMode mSizingMode;
      private Size mMinimumSize;
      private StringAlignment mHorizontalAlignment;
      private StringAlignment mVerticalAlignment;
      private Font mTextFont;
      private SolidBrush mTextBrush;
      private Padding mTextPadding;

      public PaintPosition TextPosition
      {
         get { return mTextPosition; }
         set { mTextPosition = value; }
      }

      public TextPainterSizingMode SizingMode
      {
         get { return mSizingMode; }
         set { mSizingMode = value; }
      }

      public Size MinimumSize
      {
         get { return mMinimumSize; }
         set { mMinimumSize = value; }
      }
      public StringAlignment HorizontalAlignment
      {
         get { return mHorizontalAlignment; }
         set { mHorizontalAlignment = value; }
      }
      public StringAlignment VerticalAlignment
      {
         get { return mVerticalAlignment; }
         set { mVerticalAlignment = value; }
      }
      public Font TextFont
      {
         get { return mTextFont; }
         set { mTextFont = value; }
      }
      public SolidBrush TextBrush
      {
         get { return mTextBrush; }
         set { mTextBrush = value; }
      }
      public Padding TextPadding
      {
         get { return mTextPadding; }
         set { mTextPadding = value; }
      }

      /// <summary>
      /// Defaults: text on the left, sized by content, no minimum size, near horizontally and
      /// centred vertically, 8-point Arial in black, with 2 pixels of left padding.
      /// </summary>
      public TextPainterAppearance()
      {
         mTextPosition = PaintPosition.Left;
         mSizingMode = TextPainterSizingMode.Content;
         mMinimumSize = Size.Empty;
         mHorizontalAlignment = StringAlignment.Near;
         mVerticalAlignment = StringAlignment.Center;
         // Every instance makes a new Font and SolidBrush that this class disposes only in Clone,
         // where the copies replace them.
         mTextFont = new Font("Arial", 8);
         mTextBrush = new SolidBrush(Color.Black);
         // Padding(2,0,0,0) means left 2, top 0, right 0, bottom 0.
         mTextPadding = new Padding(2,0,0,0);
      }

      #region ICloneable Members

      public object Clone()
      {
         // Clone gives the copy its own brush and font, so disposing or changing them on one
         // appearance leaves the other intact; the value-type members are copied as they stand.
         TextPainterAppearance clone = new TextPainterAppearance() 
         {
            HorizontalAlignment=HorizontalAlignment ,
            MinimumSize=MinimumSize,
            SizingMode=SizingMode ,
            TextPadding=TextPadding ,
            TextPosition=TextPosition , 
            VerticalAlignment=VerticalAlignment
         };
         clone.mTextBrush.Dispose();
         clone.mTextFont.Dispose();
         clone.TextBrush = (SolidBrush)TextBrush.Clone();
         clone.TextFont = (Font)TextFont.Clone();
         return clone;
      }

      #endregion
   }
}
