using System.Collections;
using System.Collections.Generic;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A list that may grow while it is being enumerated: items added during an enumeration are
    /// enumerated too (for example, findings added while earlier findings are raised).
    /// </summary>
    internal sealed class DynamicallyGrowingList<T> : IEnumerable<T>
    {
        private readonly List<T> m_items = new List<T>();

        /// <summary>Adds an item at the end.</summary>
        public void Add(T item)
        {
            m_items.Add(item);
        }

        /// <summary>Removes all items.</summary>
        public void Clear()
        {
            m_items.Clear();
        }

        /// <summary>
        /// Enumerates the items by index, so items added meanwhile are reached and clearing the
        /// list ends the enumeration.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_items.Count; ++i)
            {
                yield return m_items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
