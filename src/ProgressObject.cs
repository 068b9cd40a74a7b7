namespace EvteTo.CustomControls
{
   using System;
   using System.ComponentModel;
   using System.Drawing;
   using System.Drawing.Text;
   using EvteTo.CustomControls.Util;

   /// <summary>
   /// Represents the cell of a progress column: a bar filled to Level percent with the percentage
   /// on it, or, while Level is negative, the text TextList[0] instead of the bar.
   /// </summary>
   [
   DesignTimeVisible(false),
   ToolboxItem(false)
   ]
   public class ProgressObject : ObjectEx
   {
      private int m_level = -1;

      /// <summary>
      /// Initializes a new instance of the ProgressObject class.
      /// </summary>
      public ProgressObject()
      {
      }

      /// <summary>
      /// Gets or sets the progress in percent; a negative level shows TextList[0].
      /// </summary>
      public int Level
      {
         get { return m_level; }
         set { m_level = value; }
      }

      public override void DoDraw(Graphics g, ItemInfo itemInfo, SubitemInfo subitemInfo)
      {
         if (Visible == false || subitemInfo.m_font == null)
            return;

         Font font = subitemInfo.m_font;
         Rectangle rect = Bounds;
         int height = Math.Min(font.Height + 2, rect.Height);
         int yOffset = DrawA.GetVertOffset(subitemInfo.m_centerDraw, height, rect.Height);
         Rectangle rcBar = new Rectangle(rect.Left + m_offsetText + 4, rect.Top + yOffset, GetTextWidth(), height);

         if (rcBar.Width <= 0)
            return;

         if (subitemInfo.m_antiAliasedText)
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

         Color foreColor = (ForeColor.IsEmpty ? SystemColors.WindowText : ForeColor);
         StringFormat format = new StringFormat();
         format.FormatFlags = StringFormatFlags.NoWrap;
         format.Trimming = StringTrimming.EllipsisCharacter;
         format.LineAlignment = StringAlignment.Center;

         if (m_level < 0)
         {
            string text = GetAt(0);
            format.Alignment = subitemInfo.m_stringAlignment;
            if (String.IsNullOrEmpty(text) == false)
               g.DrawString(text, font, StockResources.SolidBrush(foreColor), rcBar, format);
            return;
         }

         // The fill stops at the full bar when the level is above 100.
         int width = (Math.Min(m_level, 100) * (rcBar.Width - 1)) / 100;
         g.FillRectangle(StockResources.SolidBrush(SystemColors.Window), rcBar);
         if (width > 0)
            g.FillRectangle(StockResources.SolidBrush(SystemColors.Highlight), rcBar.Left, rcBar.Top, width, rcBar.Height);
         g.DrawRectangle(StockResources.ControlDarkPen, rcBar.Left, rcBar.Top, rcBar.Width - 1, rcBar.Height - 1);

         format.Alignment = StringAlignment.Center;
         g.DrawString(m_level.ToString() + "%", font, StockResources.SolidBrush(foreColor), rcBar, format);
      }
   }
}
