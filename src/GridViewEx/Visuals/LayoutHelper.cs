using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Visuals
{
   public interface ILayoutElement
   {
      /// <summary>
      /// Returns minimum required area to display it's Content including padding
      /// </summary>
      /// <returns></returns>
      Size GetPreferredSize(PaintContext context);
   }

   public class PaintContext
   {
      public Graphics Graphics;
      public object State;
      /// <summary>
      /// One StringFormat per context, reused by whatever draws with this context.
      /// </summary>
      public StringFormat SharedStringFormat;

      public PaintContext(Graphics graphics)
      {
         Graphics = graphics;
         SharedStringFormat = new StringFormat();
      }
   }
}
