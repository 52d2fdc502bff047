using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A collection of <see cref="JulianDate"/> values along with a corresponding motion history whose values are of
    /// type <typeparamref name="T"/> and whose derivatives are of type <typeparamref name="TDerivative"/>
    /// (such as a rotation with its angular velocity).
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    /// <typeparam name="TDerivative">The type of the derivatives.</typeparam>
    public class DateMotionCollection<T, TDerivative>
    {
        // Every list in motions has the same length as dates.
        private List<JulianDate> m_dates;
        private Motion<List<T>, List<TDerivative>> m_motions;
        // The last view handed out, or null; while set, SetItem copies the lists before writing.
        private ImmutableDateMotionCollection<T, TDerivative> m_immutable;

        /// <summary>
        /// Initializes an empty collection of order 0; the first Add fixes the order.
        /// </summary>
        public DateMotionCollection()
        {
            m_dates = new List<JulianDate>();
            m_motions = CreateMotions(0, 0);
        }

        /// <summary>
        /// Initializes a collection of <paramref name="size"/> default entries of the given <paramref name="order"/>,
        /// to be filled with <see cref="SetItem(int,JulianDate,Motion{T,TDerivative})"/>.
        /// </summary>
        public DateMotionCollection(int size, int order)
        {
            m_dates = new List<JulianDate>(size);
            for (int i = 0; i < size; ++i)
            {
                m_dates.Add(default(JulianDate));
            }
            m_motions = CreateMotions(order, size);
        }

        /// <summary>Gets the number of entries in this collection.</summary>
        public int Count
        {
            get { return m_dates.Count; }
        }

        /// <summary>Gets the order of the motion.</summary>
        public int Order
        {
            get { return m_motions.Order; }
        }

        /// <summary>Gets the dates for which there are corresponding pieces of motion.</summary>
        public IList<JulianDate> Dates
        {
            get { return new ReadOnlyCollection<JulianDate>(m_dates); }
        }

        /// <summary>Gets a list containing the motions that correspond to the dates in <see cref="Dates"/>.</summary>
        public IList<Motion<T, TDerivative>> Motions
        {
            get { return new DateMotionCollectionMotionAdapter<T, TDerivative>(m_motions); }
        }

        /// <summary>Gets the values that correspond to the dates in <see cref="Dates"/>.</summary>
        public IList<T> Values
        {
            get { return new ReadOnlyCollection<T>(m_motions.Value); }
        }

        /// <summary>Adds a date and value; <see cref="Order"/> must be 0 unless the collection is empty.</summary>
        public void Add(JulianDate date, T value)
        {
            EnsureMotionOrder(0, false);
            m_dates.Add(date);
            m_motions.Value.Add(value);
        }

        /// <summary>Adds a date, value and first derivative; <see cref="Order"/> must be 1 unless the collection is empty.</summary>
        public void Add(JulianDate date, T value, TDerivative firstDerivative)
        {
            EnsureMotionOrder(1, false);
            m_dates.Add(date);
            m_motions.Value.Add(value);
            m_motions[1].Add(firstDerivative);
        }

        /// <summary>Replaces the entry at <paramref name="index"/> with a date and motion.</summary>
        public void SetItem(int index, JulianDate date, Motion<T, TDerivative> motion)
        {
            CopyOnWrite();
            EnsureMotionOrder(motion.Order, true);
            m_dates[index] = date;
            m_motions.Value[index] = motion.Value;
            for (int i = 1; i <= m_motions.Order; ++i)
            {
                m_motions[i][index] = motion[i];
            }
        }

        /// <summary>
        /// Returns an immutable snapshot of this collection that can be queried without locking. Entries added
        /// later do not show in it.
        /// </summary>
        public ImmutableDateMotionCollection<T, TDerivative> CreateImmutableView()
        {
            if (m_immutable == null || m_immutable.Count != Count)
            {
                m_immutable = new ImmutableDateMotionCollection<T, TDerivative>(m_dates, m_motions);
            }
            return m_immutable;
        }

        /// <summary>
        /// The same order always passes and an empty collection adopts the requested order; a higher order
        /// passes only with <paramref name="allowHigherOrder"/>, and a lower one throws.
        /// </summary>
        private void EnsureMotionOrder(int order, bool allowHigherOrder)
        {
            if (m_motions.Order == order)
                return;
            if (m_dates.Count == 0)
            {
                m_motions = CreateMotions(order, 0);
                m_immutable = null;
                return;
            }
            if (allowHigherOrder && order > m_motions.Order)
                return;
            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, CoreLocalization.MotionCollectionIncorrectOrder, m_motions.Order, order));
        }

        /// <summary>
        /// Copies the lists while a view is out, so that the view keeps its values.
        /// </summary>
        private void CopyOnWrite()
        {
            if (m_immutable == null)
                return;
            m_dates = new List<JulianDate>(m_dates);
            List<TDerivative>[] derivatives = new List<TDerivative>[m_motions.Order];
            for (int i = 1; i <= m_motions.Order; ++i)
            {
                derivatives[i - 1] = new List<TDerivative>(m_motions[i]);
            }
            m_motions = new Motion<List<T>, List<TDerivative>>(new List<T>(m_motions.Value), derivatives);
            m_immutable = null;
        }

        /// <summary>
        /// Creates the lists of an order, each holding <paramref name="size"/> default items.
        /// </summary>
        private static Motion<List<T>, List<TDerivative>> CreateMotions(int order, int size)
        {
            List<T> values = new List<T>(size);
            for (int j = 0; j < size; ++j)
            {
                values.Add(default(T));
            }
            List<TDerivative>[] derivatives = new List<TDerivative>[order];
            for (int i = 0; i < order; ++i)
            {
                derivatives[i] = new List<TDerivative>(size);
                for (int j = 0; j < size; ++j)
                {
                    derivatives[i].Add(default(TDerivative));
                }
            }
            return new Motion<List<T>, List<TDerivative>>(values, derivatives);
        }
    }
}
