namespace EvteTo.CustomControls
{
   using System;
   using System.ComponentModel;
   using System.Drawing;
   using System.Drawing.Text;
   using EvteTo.CustomControls.Util;

   /// <summary>
   /// Represents a text cell: its text, a link part after it (LinkLabelText), links inside the
   /// text (Links), and the word-wrapped lines that FormatText builds.
   /// </summary>
   [
   DesignTimeVisible(false),
   ToolboxItem(false)
   ]
   public class TextObject : LinkObject
   {
      /// <summary>
      /// Initializes a new instance of the TextObject class.
      /// </summary>
      public TextObject()
      {
      }

      /// <summary>
      /// A wrapped line shows the hover state of the object it was cloned from.
      /// </summary>
      private bool IsMouseOver()
      {
         if (TextWrap == true && ParentObject != null)
            return ParentObject.MouseOver;

         return MouseOver;
      }

      /// <summary>
      /// The underlined font when the column's link behaviour underlines links now; null when
      /// links draw in the cell's own font.
      /// </summary>
      private Font CreateUnderlinedFont(Font font, SubitemInfo subitemInfo)
      {
         if (subitemInfo.m_linkBehavior == LinkBehavior.AlwaysUnderline ||
             (subitemInfo.m_linkBehavior == LinkBehavior.HoverUnderline && IsMouseOver() == true))
            return new Font(font, font.Style | FontStyle.Underline);

         return null;
      }

      /// <summary>
      /// Draws the text, or the wrapped lines when there are any. A wrapped line of an object with
      /// link label text is all link; otherwise the link label text follows the text (or stands
      /// at the right with Far alignment) and its bounds are kept through SetLinkBounds. The
      /// bounds of each LinkEx are measured inside the text and kept on the link.
      /// </summary>
      public override void DoDraw(Graphics g, ItemInfo itemInfo, SubitemInfo subitemInfo)
      {
         if (LinkedFormattedObjectsCount > 0)
         {
            DrawFormattedObjects(g, itemInfo, subitemInfo);
            return;
         }

         if (Visible == false || subitemInfo.m_font == null)
            return;

         string text = GetAt(m_multiLineIndex != -1 ? m_multiLineIndex : 0);
         if (text == null)
            text = String.Empty;

         Font font = subitemInfo.m_font;
         Rectangle rc = Bounds;
         int yOffset = DrawA.GetVertOffset(subitemInfo.m_centerDraw, font.Height, rc.Height);
         Rectangle rcText = new Rectangle(rc.Left + m_offsetText + 4, rc.Top + yOffset, GetTextWidth(), Math.Min(font.Height, rc.Height));

         if (rcText.Width <= 0)
            return;

         if (subitemInfo.m_antiAliasedText)
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

         StringFormat format = new StringFormat();
         format.Alignment = subitemInfo.m_stringAlignment;
         format.FormatFlags = StringFormatFlags.NoWrap;
         format.Trimming = StringTrimming.EllipsisCharacter;

         Color foreColor = (ForeColor.IsEmpty ? SystemColors.WindowText : ForeColor);
         Color linkColor = (subitemInfo.m_linkColor.IsEmpty ? Color.Blue : subitemInfo.m_linkColor);
         if (Disabled == true)
            foreColor = linkColor = SystemColors.GrayText;

         using (Font underlined = CreateUnderlinedFont(font, subitemInfo))
         {
            Font linkFont = underlined ?? font;

            if (TextWrap == true && ParentObject != null && LinkLabelTextLength() > 0)
            {
               g.DrawString(text, linkFont, StockResources.SolidBrush(linkColor), rcText, format);
               return;
            }

            if (LinkLabelText.Length > 0)
            {
               int linkWidth = Math.Min(DrawA.GetTextExtent(g, font, LinkLabelText, subitemInfo.m_antiAliasedText), rcText.Width);
               Rectangle rcLink;

               if (format.Alignment == StringAlignment.Far)
               {
                  rcLink = new Rectangle(rcText.Right - linkWidth, rcText.Top, linkWidth, rcText.Height);
                  rcText.Width = Math.Max(0, rcText.Width - linkWidth - (int)ColumnGap.cx);
               }
               else
               {
                  int textWidth = 0;
                  if (text.Length > 0)
                     textWidth = DrawA.GetTextExtent(g, font, text, subitemInfo.m_antiAliasedText) + (int)ColumnGap.cx;

                  textWidth = Math.Min(textWidth, rcText.Width - linkWidth);
                  rcLink = new Rectangle(rcText.Left + textWidth, rcText.Top, linkWidth, rcText.Height);
                  rcText.Width = textWidth;
               }

               SetLinkBounds(rcLink, linkWidth, format);

               StringFormat linkFormat = new StringFormat(format);
               linkFormat.Alignment = StringAlignment.Near;
               g.DrawString(LinkLabelText, linkFont, StockResources.SolidBrush(linkColor), rcLink, linkFormat);
            }

            if (text.Length == 0 || rcText.Width <= 0)
               return;

            if (LinksCount() == 0)
            {
               g.DrawString(text, font, StockResources.SolidBrush(foreColor), rcText, format);
               return;
            }

            // Each link's bounds are measured in place; the text is drawn once outside the links
            // and once, in the link font and colour, inside them.
            CharacterRange[] ranges = new CharacterRange[LinksCount()];
            for (int i = 0; i < ranges.Length; i++)
               ranges[i] = new CharacterRange(Links[i].Start, Links[i].Length);

            format.SetMeasurableCharacterRanges(ranges);
            Region[] regions = g.MeasureCharacterRanges(text, font, rcText, format);

            Region clip = g.Clip;
            Region linkRegion = new Region(Rectangle.Empty);

            for (int i = 0; i < regions.Length; i++)
            {
               LinkEx link = Links[i];
               link.Bounds = Rectangle.Round(regions[i].GetBounds(g));
               link.Width = link.Bounds.Width;
               link.Text = text.Substring(link.Start, link.Length);
               linkRegion.Union(link.Bounds);
            }

            g.SetClip(linkRegion, System.Drawing.Drawing2D.CombineMode.Exclude);
            g.DrawString(text, font, StockResources.SolidBrush(foreColor), rcText, format);

            g.Clip = clip;
            g.SetClip(linkRegion, System.Drawing.Drawing2D.CombineMode.Intersect);
            g.DrawString(text, linkFont, StockResources.SolidBrush(linkColor), rcText, format);

            g.Clip = clip;
            linkRegion.Dispose();
         }
      }
   }
}
