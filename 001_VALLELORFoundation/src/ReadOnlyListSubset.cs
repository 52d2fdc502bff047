using System;
using System.Collections;
using System.Collections.Generic;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A read-only view of the first <see cref="Count"/> items of a list. Items appended to the list later stay
    /// outside the view, which is how a growing collection hands out fixed snapshots without copying.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    internal sealed class ReadOnlyListSubset<T> : IList<T>
    {
        private readonly IList<T> m_list;
        private readonly int m_count;

        /// <summary>
        /// Initializes a view of the first <paramref name="count"/> items of <paramref name="list"/>.
        /// </summary>
        public ReadOnlyListSubset(IList<T> list, int count)
        {
            m_list = list;
            m_count = count;
        }

        /// <inheritdoc />
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= m_count)
                    throw new ArgumentOutOfRangeException("index");
                return m_list[index];
            }
            set { throw new NotSupportedException(); }
        }

        /// <inheritdoc />
        public int Count
        {
            get { return m_count; }
        }

        /// <inheritdoc />
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <inheritdoc />
        public int IndexOf(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < m_count; ++i)
            {
                if (comparer.Equals(m_list[i], item))
                    return i;
            }
            return -1;
        }

        /// <inheritdoc />
        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        /// <inheritdoc />
        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < m_count; ++i)
                array[arrayIndex + i] = m_list[i];
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_count; ++i)
                yield return m_list[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Not supported: the view is read-only.</summary>
        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        /// <summary>Not supported: the view is read-only.</summary>
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>Not supported: the view is read-only.</summary>
        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        /// <summary>Not supported: the view is read-only.</summary>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>Not supported: the view is read-only.</summary>
        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }
    }
}
