/*
 * Hands out shared solid brushes and pens from two caches keyed by colour, creating each on its
 * first request and returning that same object afterwards. The named properties below go through
 * the same two caches.
 */
namespace EvteTo.CustomControls.Util
{
   using System.Collections.Generic;
   using System.Drawing;

   /// <summary>
   /// Brushes and pens shared by all painting code. They are created once per colour and kept
   /// for the life of the process, so callers must not dispose them.
   /// </summary>
   public static class StockResources
   {
      /// <summary>
      /// Each dictionary also serves as the lock for its own cache, so brush and pen requests never
      /// wait on each other.
      /// </summary>
      private static readonly Dictionary<Color, SolidBrush> s_brushes = new Dictionary<Color, SolidBrush>();
      private static readonly Dictionary<Color, Pen> s_pens = new Dictionary<Color, Pen>();

      public static SolidBrush SolidBrush(Color color)
      {
         lock (s_brushes)
         {
            SolidBrush brush;
            // The lookup and the Add share one lock, so two threads asking for the same new colour
            // get one brush; otherwise the second Add would throw on the duplicate key.
            if (!s_brushes.TryGetValue(color, out brush))
            {
               brush = new SolidBrush(color);
               s_brushes.Add(color, brush);
            }
            return brush;
         }
      }

      public static Pen Pen(Color color)
      {
         lock (s_pens)
         {
            Pen pen;
            if (!s_pens.TryGetValue(color, out pen))
            {
               pen = new Pen(color);
               s_pens.Add(color, pen);
            }
            return pen;
         }
      }

      public static SolidBrush A192R123G134B156SolidBrush
      {
         get { return SolidBrush(Color.FromArgb(192, 123, 134, 156)); }
      }

      public static Pen Gray192Pen
      {
         get { return Pen(Color.FromArgb(192, 192, 192)); }
      }

      public static Pen ControlDarkPen
      {
         get { return Pen(SystemColors.ControlDark); }
      }

      public static Pen ControlDarkDarkPen
      {
         get { return Pen(SystemColors.ControlDarkDark); }
      }
   }
}
