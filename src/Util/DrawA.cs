namespace EvteTo.CustomControls.Util
{
   using System;
   using System.Drawing;
   using System.Drawing.Text;
   using System.Windows.Forms;
   using Win32;

   /// <summary>
   /// Text measuring and drawing helpers shared by the controls.
   /// </summary>
   public static class DrawA
   {
      private const int WM_SETREDRAW = 0x000B;
      private const string Ellipsis = "...";

      /// <summary>
      /// Switches the window's redrawing off (0) or on (1).
      /// </summary>
      public static void SetRedraw(IntPtr hWnd, int redraw)
      {
         WinUserCall.SendMessage(hWnd, WM_SETREDRAW, redraw, 0);
      }

      /// <summary>
      /// Width in pixels of the text drawn in the font, measured with the same rendering hint
      /// used to draw it.
      /// </summary>
      public static int GetTextExtent(Graphics g, Font font, string text, bool antiAlias)
      {
         if (String.IsNullOrEmpty(text))
            return 0;

         TextRenderingHint hint = g.TextRenderingHint;
         if (antiAlias)
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
         SizeF size = g.MeasureString(text, font);
         g.TextRenderingHint = hint;
         return (int)Math.Ceiling(size.Width);
      }

      public static int GetTextExtent(Control control, string text, bool antiAlias)
      {
         using (Graphics g = control.CreateGraphics())
         {
            return GetTextExtent(g, control.Font, text, antiAlias);
         }
      }

      /// <summary>
      /// Cuts the text so that, with an ellipsis appended, it fits the width in the control's
      /// font. Text that fits is left as it is.
      /// </summary>
      public static void TrimText(Control control, int width, bool antiAlias, ref string text)
      {
         using (Graphics g = control.CreateGraphics())
         {
            if (GetTextExtent(g, control.Font, text, antiAlias) <= width)
               return;

            int length = text.Length;
            while (length > 0 &&
                   GetTextExtent(g, control.Font, text.Substring(0, length) + Ellipsis, antiAlias) > width)
               length--;

            text = text.Substring(0, length) + Ellipsis;
         }
      }

      /// <summary>
      /// Offset from the top of a row at which an item of the given height is drawn: centred
      /// when centerDraw is set, at the top otherwise.
      /// </summary>
      public static int GetVertOffset(bool centerDraw, int itemHeight, int rectHeight)
      {
         return centerDraw ? (rectHeight - itemHeight) / 2 : 0;
      }

      public static void DisposeImageList(ImageList imageList)
      {
         imageList.Images.Clear();
         imageList.Dispose();
      }

      public static void DrawString(Graphics g, Font font, string text, Rectangle rect, Color color,
                                    bool antiAlias, StringFormat format)
      {
         TextRenderingHint hint = g.TextRenderingHint;
         if (antiAlias)
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
         g.DrawString(text, font, StockResources.SolidBrush(color), rect, format);
         g.TextRenderingHint = hint;
      }

      /// <summary>
      /// Draws the text top to bottom, starting at the rectangle's left edge and at the given
      /// offset from the top of the owner, clipped to the owner's client area.
      /// </summary>
      public static void DrawStringVertical(Control owner, Graphics g, Font font, string text, Rectangle rect,
                                            Color color, bool antiAlias, StringFormat format, int offset)
      {
         using (StringFormat vertical = new StringFormat(format))
         {
            vertical.FormatFlags |= StringFormatFlags.DirectionVertical;
            Rectangle bounds = new Rectangle(rect.Left, offset, rect.Width, owner.ClientSize.Height - offset);
            DrawString(g, font, text, bounds, color, antiAlias, vertical);
         }
      }
   }
}
