using System.Drawing;
using System.Windows.Forms;
using EvteTo.CustomControls.Util;

namespace EvteTo.CustomControls {
   /// <summary>
   /// This class is a meter object.  This is a sub-object that represents a bar or meter that can be shown in a colunm.
   /// </summary>
   public class MeterObject : ObjectEx {
      int m_width = 0;     // Width of meter
      int m_level = -1;    // Current meter level 0 <= m_level <= m_totalRange
      int m_totalRange = 100;  // Total range of meter

      /// <summary>
      /// Public constructor
      /// </summary>
      public MeterObject() {
      }

      /// <summary>
      /// Width of meter
      /// </summary>
      public int Width {
         set {
            m_width = value;
         }
         get {
            return m_width;
         }
      }

      /// <summary>
      /// Total range of meter
      /// </summary>
      public int TotalRange {
         set {
            m_totalRange = value;
         }
         get {
            return m_totalRange;
         }
      }

      /// <summary>
      /// Current meter level 0 &lt;= m_level &lt;= m_totalRange
      /// </summary>
      public int Level {
         set {
            m_level = value;
         }
         get {
            return m_level;
         }
      }

      /// <summary>
      /// This method draws a meter object.
      /// </summary>
      /// <param name="g">g is the graphics object to draw into.</param>
      /// <param name="itemInfo">Item Information</param>
      /// <param name="subitemInfo">SubItem Information</param>
      public override void DoDraw(Graphics g, ItemInfo itemInfo, SubitemInfo subitemInfo) {
         // A negative level, including the default -1, draws nothing.
         if (m_level < 0) {
            return;
         }
         Rectangle rect = Bounds;
         Brush textColor = StockResources.SolidBrush(ForeColor);

         StringFormat rightFormat = new StringFormat();
         rightFormat.Alignment = StringAlignment.Far;
         rightFormat.FormatFlags = StringFormatFlags.NoWrap;

         if (subitemInfo.m_antiAliasedText) g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

         // Five digits are measured so the number column has the same width whatever the level,
         // which keeps bars aligned across rows.
         SizeF size = g.MeasureString("99999", subitemInfo.m_font, new PointF(0,0), rightFormat);


         int yOffset = DrawA.GetVertOffset(subitemInfo.m_centerDraw, (int)size.Height, rect.Height);

         Rectangle textRect;

         textRect = new Rectangle(rect.Left+4, rect.Top + yOffset, (int)size.Width+1, (int)size.Height);
         g.DrawString(m_level.ToString(), subitemInfo.m_font, textColor, textRect, rightFormat);
         rightFormat.Dispose();

         int right = rect.Left+(int)size.Width+4;

         rect = new Rectangle(right, rect.Top, rect.Right-right, rect.Height);

         // The bar needs exactly two images: image 0 is drawn whole as the empty bar, and image 1
         // is drawn partly over it as the fill.
         if (subitemInfo.m_imageList != null && subitemInfo.m_imageList.Images.Count == 2) {

            yOffset = DrawA.GetVertOffset(subitemInfo.m_centerDraw, subitemInfo.m_imageList.ImageSize.Height, rect.Height);
            g.DrawImage(subitemInfo.m_imageList.Images[0], rect.Left+4, rect.Top + yOffset,
                          subitemInfo.m_imageList.ImageSize.Width, subitemInfo.m_imageList.ImageSize.Height);

            if (m_level > 0) {
               Image img = subitemInfo.m_imageList.Images[1];
               int width = (m_level*subitemInfo.m_imageList.ImageSize.Width);
               // Rounds up, so any positive level shows at least one pixel. For example, level 1,
               // range 100 and image width 50 give (50 + 99) / 100 = 1.
               width = (width+m_totalRange-1)/m_totalRange;
               // Keeps the fill inside the bar when the level is above the total range.
               if (width > subitemInfo.m_imageList.ImageSize.Width) width = subitemInfo.m_imageList.ImageSize.Width;
               Rectangle rect2 = new Rectangle(rect.Left+4, rect.Top + yOffset,
                                                width, subitemInfo.m_imageList.ImageSize.Height);
               g.DrawImage(img, rect2, 0, 0, rect2.Width,
                              subitemInfo.m_imageList.ImageSize.Height, GraphicsUnit.Pixel);
            }
         }
      }
   }
}
