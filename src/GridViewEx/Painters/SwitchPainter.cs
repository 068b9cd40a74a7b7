using System;
using System.Collections.Generic;
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// Hands the state to the painter added for its runtime type, or for its nearest base type
   /// (a Bitmap goes to the Image painter). A state with no painter leaves the area unpainted.
   /// </summary>
   public class SwitchPainter : ICellPainter<object>
   {
      private readonly Dictionary<Type, ICellPainter<object>> mPainters = new Dictionary<Type, ICellPainter<object>>();

      public void AddPainterForType<T>(ICellPainter<T> painter)
      {
         mPainters[typeof(T)] = new TypeCastingPainter<T>(painter);
      }

      public Rectangle Paint(Graphics graphics, Rectangle availableArea, object state)
      {
         ICellPainter<object> painter = FindPainter(state);
         return painter == null ? availableArea : painter.Paint(graphics, availableArea, state);
      }

      public Size GetPreferedMinimalSize(Graphics graphics, object state, Size internalAreaSize)
      {
         ICellPainter<object> painter = FindPainter(state);
         return painter == null ? internalAreaSize : painter.GetPreferedMinimalSize(graphics, state, internalAreaSize);
      }

      private ICellPainter<object> FindPainter(object state)
      {
         ICellPainter<object> painter;
         for (Type type = state == null ? null : state.GetType(); type != null; type = type.BaseType)
         {
            if (mPainters.TryGetValue(type, out painter))
            {
               return painter;
            }
         }
         return null;
      }
   }
}
