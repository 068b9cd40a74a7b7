using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// Draws a raised one-pixel 3D border and leaves the area inside it.
   /// </summary>
   public class Border3DCellPainter<T> : ICellPainter<T>
   {
      public Rectangle Paint(Graphics graphics, Rectangle availableArea, T state)
      {
         if (availableArea.Width <= 0 || availableArea.Height <= 0)
         {
            return availableArea;
         }
         ControlPaint.DrawBorder3D(graphics, availableArea, Border3DStyle.RaisedInner);
         return Rectangle.Inflate(availableArea, -1, -1);
      }

      public Size GetPreferedMinimalSize(Graphics graphics, T state, Size internalAreaSize)
      {
         return internalAreaSize + new Size(2, 2);
      }
   }

   /// <summary>
   /// Fills the area with a vertical gradient from the light to the plain control colour; the
   /// whole area stays available for what is painted over it.
   /// </summary>
   public class GradientBackgroundCellPainter<T> : ICellPainter<T>
   {
      public Rectangle Paint(Graphics graphics, Rectangle availableArea, T state)
      {
         if (availableArea.Width > 0 && availableArea.Height > 0)
         {
            using (LinearGradientBrush brush = new LinearGradientBrush(availableArea,
               SystemColors.ControlLightLight, SystemColors.Control, LinearGradientMode.Vertical))
            {
               graphics.FillRectangle(brush, availableArea);
            }
         }
         return availableArea;
      }

      public Size GetPreferedMinimalSize(Graphics graphics, T state, Size internalAreaSize)
      {
         return internalAreaSize;
      }
   }
}
