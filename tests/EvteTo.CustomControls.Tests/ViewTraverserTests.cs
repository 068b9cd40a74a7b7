/*
 * Checks the order in which ViewTraverser visits the items of several views, using a fake strategy
 * made of string arrays. Each expected value has the form "V", a view index, a colon and an item,
 * which matches Strategy.ToString followed by the item. So the active view index must point at
 * each view while that view's items are being read.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace EvteTo.CustomControls.Tests
{
   public class ViewTraverserTests
   {
      private class Strategy : IViewTraverseStrategy
      {
         private readonly string[][] m_views;

         public Strategy(int active, params string[][] views)
         {
            ActiveViewIndex = active;
            m_views = views;
         }

         public int ViewCount { get { return m_views.Length; } }

         public int ActiveViewIndex { get; set; }

         /// <summary>
         /// Indexes the arrays with ActiveViewIndex, so that index must be within range whenever
         /// this method is called.
         /// </summary>
         public IEnumerator GetActiveViewTraverser()
         {
            return m_views[ActiveViewIndex].GetEnumerator();
         }

         public override string ToString()
         {
            return "V" + ActiveViewIndex;
         }
      }

      /// <summary>
      /// Collects Current after each successful MoveNext until the traverser reports the end.
      /// </summary>
      private static List<object> Walk(ViewTraverser t)
      {
         var seen = new List<object>();
         while (t.MoveNext())
         {
            seen.Add(t.Current);
         }
         return seen;
      }

      [Fact]
      public void WalksTheViewsRoundRobinSkippingEmptyOnes()
      {
         var s = new Strategy(1, new[] { "z" }, new[] { "x", "y" }, new string[0], new[] { "w" });
         // Starting at view 1 gives x and y, then skips the empty view 2, reads view 3, wraps
         // round to view 0, and stops before view 1 would come round again.
         Assert.Equal(new object[] { "V1:x", "V1:y", "V3:w", "V0:z" }, Walk(new ViewTraverser(s)));
      }

      [Fact]
      public void WithoutActiveViewStartsAtTheFirstView()
      {
         var s = new Strategy(-1, new[] { "a" }, new[] { "b" });
         Assert.Equal(new object[] { "V0:a", "V1:b" }, Walk(new ViewTraverser(s)));
      }

      [Fact]
      public void RepeatingWalkOverEmptyViewsEndsWithNothing()
      {
         var s = new Strategy(0, new string[0], new string[0]);
         // With only empty views and the extra constructor argument of -1, the walk must still
         // end, and without yielding anything.
         Assert.Empty(Walk(new ViewTraverser(s, -1)));
      }
   }
}
