/*
 * Draws a one-pixel border in a fixed colour around a cell area, but only when the point passed as
 * state lies inside that area; measuring adds nothing to the inner size.
 */
using System;
using System.Drawing;
using EvteTo.CustomControls.GridViewEx.Visuals;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   public class TextWithImageBorderPainter : ICellPainter<Point>
   {

      private static Pen BorderPen = new Pen(Color.FromArgb(0xb0, 0xc4, 0xde));
      public Rectangle Paint(Graphics graphics, Rectangle availableArea, Point state)
      {
         // Rectangle.Contains treats Right and Bottom as outside, so a point on the far edge draws
         // no border.
         if (availableArea.Contains(state))
         {
            // DrawRectangle with a one-pixel pen covers Width+1 by Height+1 pixels, so a 50x20
            // area becomes a 49x19 rectangle whose edges fall on the area's last pixels.
            Rectangle borderBounds = new Rectangle(
               availableArea.X,
               availableArea.Y,
               availableArea.Width - 1,
               availableArea.Height - 1);

            graphics.DrawRectangle(BorderPen, borderBounds);
         }

         // The whole area is returned whether or not the border was drawn.
         return availableArea;
      }

      public Size GetPreferedMinimalSize(Graphics graphics, Point state, Size internalAreaSize)
      {
         return internalAreaSize;
      }
   }
}
