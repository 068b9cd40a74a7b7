/*
 * Adapts a painter for one type T so it accepts any object as state. A state of type T is cast and
 * passed through. Any other state, null included, is replaced by default(T) before the inner
 * painter paints or measures.
 */
using System.Drawing;
using EvteTo.CustomControls.GridViewEx.Painters;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// The implementation of ICellPainter() that do the runtime type cheking
   /// </summary>
   public class TypeCastingPainter<T> : ICellPainter<object>
   {
      /// <summary>
      /// Receives every call; it is set once in the constructor.
      /// </summary>
      private ICellPainter<T> mInnerPainter;

      public TypeCastingPainter(ICellPainter<T> innerPainter)
      {
         mInnerPainter = innerPainter;
      }

      #region ICellPainter<object> Members

      public System.Drawing.Rectangle Paint(Graphics graphics, Rectangle availableArea, object state)
      {
         if (state == null)
         {
            // For a reference type T, default(T) is null; for a value type such as int it is 0, so
            // the inner painter must accept that value.
            return mInnerPainter.Paint(graphics, availableArea, default(T));
         }
         else if(state is T)
         {
            return mInnerPainter.Paint(graphics , availableArea, (T)state);
         }

         // A state of the wrong type raises no error: a string given to a painter of Image paints
         // exactly as a null state would.
         return mInnerPainter.Paint(graphics , availableArea,default(T));
      }

      public Size GetPreferedMinimalSize(Graphics graphics, object state, Size internalAreaSize)
      {
         if (state == null)
         {
            return mInnerPainter.GetPreferedMinimalSize(graphics , default(T) , internalAreaSize);
         }
         else if (state is T)
         {
            return mInnerPainter.GetPreferedMinimalSize(graphics, (T)state, internalAreaSize);
         }

         return mInnerPainter.GetPreferedMinimalSize(graphics , default(T) , internalAreaSize);
      }

      #endregion
   }
}
