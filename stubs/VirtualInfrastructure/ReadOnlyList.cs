// Stand-in for VirtualInfrastructure.Utils, another assembly of the maker's that is not available
// here: a read-only view over a list, with the members this library uses.
using System.Collections;
using System.Collections.Generic;

namespace VirtualInfrastructure.Utils
{
   public class ReadOnlyList<T> : IEnumerable<T>
   {
      private readonly IList<T> m_list;

      public ReadOnlyList(IList<T> list)
      {
         m_list = list;
      }

      public int Count
      {
         get { return m_list.Count; }
      }

      public T this[int index]
      {
         get { return m_list[index]; }
      }

      public IEnumerator<T> GetEnumerator()
      {
         return m_list.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
