using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;

using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;


namespace VALLELOR.Foundation
{
    /// <summary>
    /// A collection of <see cref="JulianDate"/> values along with a corresponding collection
    /// of values of arbitrary type <typeparamref name="T"/>.  This class is useful for
    /// creating a data series whose data values are sampled a specific <see cref="JulianDate"/>
    /// times.
    /// </summary>
    /// <typeparam name="T">A value type.</typeparam>
    public class DateMotionCollection<T> : IDateMotionCollection<T>
    {
        #region Fields

        /// <summary>
        /// Every list in motions has the same length as dates; each Add and SetItem writes one
        /// entry to every order.
        /// </summary>
        List<JulianDate> dates;
        Motion<List<T>> motions;
        /// <summary>
        /// This is the last view handed out, or null. While it is set, SetItem copies the lists
        /// before writing, so the view keeps its values. Appends go to the same lists without a
        /// copy.
        /// </summary>
        ImmutableDateMotionCollection<T> immutable;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of entries in this collection.
        /// </summary>
        public int Count
        {
            get { return dates.Count; }
        }

        /// <summary>
        /// Gets the order of the motion.
        /// </summary>
        public int Order
        {
            get { return motions.Order; }
        }

        /// <summary>
        /// Gets the dates for which there are corresponding pieces of motion.
        /// </summary>
        public IList<JulianDate> Dates
        {
            // ReadOnlyCollection wraps the live list instead of copying it. After CopyOnWrite
            // replaces the lists, wrappers returned earlier keep showing the old lists.
            get { return new ReadOnlyCollection<JulianDate>(dates); }
        }

        /// <summary>
        /// Gets a list containing the motions that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<Motion<T>> Motions
        {
            get { return new DateMotionCollectionMotionAdapter<T>(this.motions) ; }
        }

        /// <summary>
        /// Gets a list of values at the specified <paramref name="index"/> and for all dates in <see cref="Dates"/>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>A list of values.</returns>
        public IList<T> this[int index]
        {
            get { return new ReadOnlyCollection<T>(motions[index]); }
        }

        /// <summary>
        /// Gets a list of values that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<T> Values
        {
            get { return new ReadOnlyCollection<T>(motions.Value); }
        }

        /// <summary>
        /// Gets a list of first-derivative values that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<T> FirstDerivatives
        {
            get { return new ReadOnlyCollection<T>(motions[1]); }
        }

        /// <summary>
        /// Gets a list of second-derivative values that correspond to the dates in <see cref="Dates"/>.
        /// </summary>
        public IList<T> SecondDerivatives
        {
            get { return new ReadOnlyCollection<T>(motions[2]); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DateMotionCollection{T}"/> class.
        /// </summary>
        public DateMotionCollection()
        {
            dates = new List<JulianDate>();
            // The collection starts at order 0. The first Add of another order rebuilds motions,
            // since the collection is still empty.
            motions = new Motion<List<T>>(new List<T>[] { new List<T>() });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateMotionCollection{T}"/> class of a given <paramref name="size"/> and <paramref name="order"/>.
        /// </summary>
        /// <param name="size">The size of collection.</param>
        /// <param name="order">The order of the motion.</param>
        [CSToJavaUseNullForDefaultGenericTypeValue("T")]
        public DateMotionCollection(int size, int order)
        {
            // The entries are filled with default values so SetItem can write by index. Once size
            // is above 0, the order is fixed. Example: size 3 and order 1 give 3 default dates and
            // two lists of 3 defaults.
            dates = new List<JulianDate>(size);
            int i;
            for (i = 0; i < size; i++)
            {
                dates.Add(default(JulianDate));
            }

            List<T>[] motionArray = new List<T>[order + 1];
            for (i = 0; i <= order; ++i)
            {
                motionArray[i] = new List<T>(size);
                for (int j = 0; j < size; ++j)
                {
                    motionArray[i].Add(default(T));
                }
            }

            motions = new Motion<List<T>>(motionArray);
        }

        #endregion

        #region Modify Collection

        /// <summary>
        /// Adds the specified <paramref name="date"/> and <paramref name="value"/> to the end of the collection.
        /// If <see cref="Order"/> is greater than zero, then the first derivative
        /// of the motion, along with any allowed higher-order motions, are assumed to be zero.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="value">The value.</param>
        public void Add(JulianDate date, T value)
        {
            // This succeeds only when Order is 0 or the collection is empty; otherwise
            // EnsureMotionOrder throws.
            EnsureMotionOrder(0, false);
            dates.Add(date);
            motions.Value.Add(value);
        }

        /// <summary>
        /// Adds the specified <paramref name="date"/>, <paramref name="value"/>, and <paramref name="firstDerivative"/> to the 
        /// end of the collection.  If <see cref="Order"/> is greater than one, then any allowed higher-order 
        /// motions are assumed to be zero.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="value">The value.</param>
        /// <param name="firstDerivative">The first derivative.</param>
        public void Add(JulianDate date, T value, T firstDerivative)
        {
            EnsureMotionOrder(1, false);
            dates.Add(date);
            motions.Value.Add(value);
            motions[1].Add(firstDerivative);
        }

        /// <summary>
        /// Adds the specified <paramref name="date"/>, <paramref name="value"/>, <paramref name="firstDerivative"/>, 
        /// and <paramref name="secondDerivative"/> to the end of the collection.  <see cref="Order"/> must be exactly two.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="value">The value.</param>
        /// <param name="firstDerivative">The first derivative.</param>
        /// <param name="secondDerivative">The second derivative.</param>
        public void Add(JulianDate date, T value, T firstDerivative, T secondDerivative)
        {
            EnsureMotionOrder(2, false);
            dates.Add(date);
            motions.Value.Add(value);
            motions[1].Add(firstDerivative);
            motions[2].Add(secondDerivative);
        }

        /// <summary>
        /// Adds the specified <paramref name="date"/> and <paramref name="values"/> to the end of the collection.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="values">An array the same length as <see cref="Order"/> of all the motions whose first item is
        /// the the actual value.</param>
        public void Add(JulianDate date, params T[] values)
        {
            // values.Length - 1 is the requested order, e.g. 3 values request order 2.
            EnsureMotionOrder(values.Length - 1, false);
            dates.Add(date);
            for (int i = 0; i < values.Length; ++i)
            {
                motions[i].Add(values[i]);
            }
        }

        /// <summary>
        /// Adds the specified <paramref name="date"/> and <paramref name="motion"/> to the end of the collection.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="motion">The motion, at the specified <paramref name="date"/>.</param>
        public void Add(JulianDate date, Motion<T> motion)
        {
            // A motion of higher order is accepted, but only orders 0..Order are stored. Example:
            // with Order 1, an order-2 motion stores the value and first derivative and drops the
            // second. A lower order throws unless the collection is empty.
            EnsureMotionOrder(motion.Order, true);

            dates.Add(date);
            for (int i = 0; i <= motions.Order; ++i)
            {
                motions[i].Add(motion[i]);
            }
        }

        /// <summary>
        /// Replaces the item in the collection at the specified <paramref name="index"/> to the specified <paramref name="date"/> and <paramref name="value"/>.
        /// If <see cref="Order"/> is greater than zero, then the first derivative
        /// of the motion, along with any allowed higher-order motions, are assumed to be zero.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="date">The date.</param>
        /// <param name="value">The value.</param>
        public void SetItem(int index, JulianDate date, T value)
        {
            // CopyOnWrite runs before any write, so a view already handed out keeps its values.
            CopyOnWrite();
            EnsureMotionOrder(0, false);
            dates[index] = date;
            motions.Value[index] = value;
        }

        /// <summary>
        /// Replaces the item in the collection at the specified <paramref name="index"/> to the specified.
        /// <paramref name="date"/>, <paramref name="value"/>, and <paramref name="firstDerivative"/>.  
        /// If <see cref="Order"/> is greater than one, then any allowed higher-order
        /// motions are assumed to be zero.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="date">The date.</param>
        /// <param name="value">The value.</param>
        /// <param name="firstDerivative">The first derivative.</param>
        public void SetItem(int index, JulianDate date, T value, T firstDerivative)
        {
            CopyOnWrite();
            EnsureMotionOrder(1, false);
            dates[index] = date;
            motions.Value[index] = value;
            motions[1][index] = firstDerivative;
        }

        /// <summary>
        /// Replaces the item in the collection at the specified <paramref name="index"/> to the 
        /// specified <paramref name="date"/>, <paramref name="value"/>, <paramref name="firstDerivative"/>,  and <paramref name="secondDerivative"/> .
        /// <see cref="Order"/> must be exactly two.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="date">The date.</param>
        /// <param name="value">The value.</param>
        /// <param name="firstDerivative">The first derivative.</param>
        /// <param name="secondDerivative">The second derivative.</param>
        public void SetItem(int index, JulianDate date, T value, T firstDerivative, T secondDerivative)
        {
            CopyOnWrite();
            EnsureMotionOrder(2, false);
            dates[index] = date;
            motions.Value[index] = value;
            motions[1][index] = firstDerivative;
            motions[2][index] = secondDerivative;
        }

        /// <summary>
        ///  Replaces the item in the collection at the specified <paramref name="index"/> with
        /// the specified <paramref name="date"/> and array of <paramref name="values"/>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="date">The date.</param>
        /// <param name="values">An array the same length as <see cref="Order"/> of all the motions whose first item is
        /// the the actual value.</param>
        public void SetItem(int index, JulianDate date, params T[] values)
        {
            CopyOnWrite();
            EnsureMotionOrder(values.Length - 1, false);
            dates[index] = date;
            for (int i = 0; i < values.Length; ++i)
            {
                motions[i][index] = values[i];
            }
        }

        /// <summary>
        /// Replaces the item in the collection at the specified <paramref name="index"/> with the specified <paramref name="date"/> and <paramref name="motion"/>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="date">The date.</param>
        /// <param name="motion">The motion.</param>
        public void SetItem(int index, JulianDate date, Motion<T> motion)
        {
            CopyOnWrite();
            EnsureMotionOrder(motion.Order, true);

            dates[index] = date;
            for (int i = 0; i <= motions.Order; ++i)
            {
                motions[i][index] = motion[i];
            }
        }

        /// <summary>
        /// The same order always passes, and an empty collection adopts the requested order. A
        /// higher order passes only with allowHigherOrder set, and a lower order always throws.
        /// Example: Order 1 with entries and allowHigherOrder set: order 2 passes, order 0 throws.
        /// </summary>
        void EnsureMotionOrder(int order, bool allowHigherOrder)
        {
            if (motions.Order == order)
            {
                return;
            }

            // With no entries, nothing is lost by replacing the lists at the new order.
            if (dates.Count == 0)
            {
                List<T>[] newMotion = new List<T>[order + 1];
                for (int i = 0; i <= order; ++i)
                {
                    newMotion[i] = new List<T>();
                }
                
                this.motions = new Motion<List<T>>(newMotion);
                this.immutable = null;
                return;
            }

            if (allowHigherOrder && order > motions.Order)
            {
                return;
            }

            throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, CoreLocalization.MotionCollectionIncorrectOrder, motions.Order, order));
        }

        /// <summary>
        /// Adds the contents of another collection to the end of this one.
        /// </summary>
        /// <param name="collection">The collection to append.</param>
        public void AddRange(DateMotionCollection<T> collection)
        {
            // The appended collection must have at least this order, and its extra orders are
            // dropped. If this collection is empty, EnsureMotionOrder first adopts the other's
            // order. Example: empty at order 0 plus an order-2 collection copies all three lists.
            if (collection.Order < Order)
            {
                throw new ArgumentException(CoreLocalization.AddRangeCollectionOrderTooLow, "collection");
            }

            EnsureMotionOrder(collection.Order, true);

            // No CopyOnWrite here, since appending leaves existing entries unchanged.
            this.dates.AddRange(collection.dates);
            for (int i = 0; i <= Order; ++i)
            {
                this.motions[i].AddRange(collection[i]);
            }
        }

        /// <summary>
        /// Returns an immutable snapshot of this collection that can be queried without
        /// locking.  Any additional modifications to this instance will also modify the
        /// returned <see cref="ImmutableDateMotionCollection{T}"/>.
        /// </summary>
        /// <returns>The immutable snapshot.</returns>
        public VALLELOR.Foundation.ImmutableDateMotionCollection<T> CreateImmutableView()
        {
            // The view is reused only while Count is unchanged. Any Add changes Count, and SetItem
            // clears immutable, so either leads to a new view on the next call.
            if (immutable != null && immutable.Count == this.Count)
            {
                return this.immutable;
            }

            // The live lists are passed in. CopyOnWrite is what keeps later SetItem calls from
            // changing this view.
            this.immutable = new ImmutableDateMotionCollection<T>(this.dates, this.motions);
            return this.immutable;
        }

        void CopyOnWrite()
        {
            // Copies are made only while a view is out. Clearing immutable afterward lets later
            // SetItem calls write in place until the next CreateImmutableView.
            if (immutable != null)
            {
                this.dates = new List<JulianDate>(this.dates);

                List<T>[] newMotions = new List<T>[motions.Order + 1];
                for (int i = 0; i <= motions.Order; ++i)
                {
                    newMotions[i] = new List<T>(this.motions[i]);
                }

                this.motions = new Motion<List<T>>(newMotions);
                this.immutable = null;
            }
        }

        #endregion
    }
}
