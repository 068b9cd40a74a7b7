using System;
using System.Collections.Generic;
using System.Drawing;

namespace EvteTo.CustomControls.GridViewEx.Painters
{
   /// <summary>
   /// Paints its parts in the order they were added, each in the area the previous one left.
   /// </summary>
   public class CompositeCellPainter<T> : ICellPainter<T>
   {
      private readonly List<ICellPainter<T>> mPainters = new List<ICellPainter<T>>();

      public void Add(ICellPainter<T> painter)
      {
         mPainters.Add(painter);
      }

      /// <summary>
      /// Adds a painter of another state type; the conversion gives it its state from this one's.
      /// </summary>
      public void Add<U>(ICellPainter<U> painter, Converter<T, U> conversion)
      {
         mPainters.Add(new ConvertingPainter<U>(painter, conversion));
      }

      public Rectangle Paint(Graphics graphics, Rectangle availableArea, T state)
      {
         Rectangle area = availableArea;
         foreach (ICellPainter<T> painter in mPainters)
         {
            area = painter.Paint(graphics, area, state);
         }
         return area;
      }

      /// <summary>
      /// The last part lies innermost, so the size grows from the last painter to the first.
      /// </summary>
      public Size GetPreferedMinimalSize(Graphics graphics, T state, Size internalAreaSize)
      {
         Size size = internalAreaSize;
         for (int i = mPainters.Count - 1; i >= 0; i--)
         {
            size = mPainters[i].GetPreferedMinimalSize(graphics, state, size);
         }
         return size;
      }

      private class ConvertingPainter<U> : ICellPainter<T>
      {
         private readonly ICellPainter<U> mInnerPainter;
         private readonly Converter<T, U> mConversion;

         public ConvertingPainter(ICellPainter<U> innerPainter, Converter<T, U> conversion)
         {
            mInnerPainter = innerPainter;
            mConversion = conversion;
         }

         public Rectangle Paint(Graphics graphics, Rectangle availableArea, T state)
         {
            return mInnerPainter.Paint(graphics, availableArea, mConversion(state));
         }

         public Size GetPreferedMinimalSize(Graphics graphics, T state, Size internalAreaSize)
         {
            return mInnerPainter.GetPreferedMinimalSize(graphics, mConversion(state), internalAreaSize);
         }
      }
   }
}
