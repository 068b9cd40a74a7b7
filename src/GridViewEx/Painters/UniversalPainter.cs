/*
 * Builds a single shared painter once, in the static constructor, that chooses a painter by the
 * runtime type of the cell state. Strings get text painting and images get image painting.
 * TextWithImage values are split into their image and text parts, each drawn by its own painter.
 */
using EvteTo.CustomControls.GridViewEx.Visuals;
using EvteTo.CustomControls.GridViewEx.Data;
using EvteTo.CustomControls.GridViewEx.Painters;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   public class UniversalPainter
   {
      /// <summary>
      /// Assigned only in the static constructor, so it is ready the first time the class is used.
      /// </summary>
      public static readonly ICellPainter<object> Instance; 
      static UniversalPainter()
      {
         SwitchPainter switcher = new SwitchPainter();

         switcher.AddPainterForType<string>(new TextCellPainter());
         switcher.AddPainterForType<System.Drawing.Image>(new ImageCellPainter());

         CompositeCellPainter<TextWithImage> CompositePainter =
          new CompositeCellPainter<TextWithImage>();

         // Each delegate pulls one part out of the TextWithImage state, so each sub-painter only
         // sees its own type.
         CompositePainter.Add<System.Drawing.Image>(
             new ImageCellPainter(),
             delegate(TextWithImage textWithImage)
             {
                return textWithImage.Image;
             });

         CompositePainter.Add<string>(
             new TextCellPainter(),
             delegate(TextWithImage textWithImage)
             {
                return textWithImage.Text;
             });

         switcher.AddPainterForType<TextWithImage>(CompositePainter);
         Instance = switcher;
      }
   }
}
