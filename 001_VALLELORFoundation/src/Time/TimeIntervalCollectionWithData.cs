using System;
using System.Collections;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Describes sequential collections of intervals.
    /// </summary>
    /// <typeparam name="T">The type of the data associated with each time interval.</typeparam>
    public sealed class TimeIntervalCollection<T> : IList<TimeInterval<T>>, IList, IEquatable<TimeIntervalCollection<T>>, IFreezable
    {
        /// <summary>
        /// Shared and frozen, so any change made through Empty or Infinite throws
        /// ObjectFrozenException.
        /// </summary>
        [CSToJavaShareAmongAllGenericInstantiations]
        private static readonly TimeIntervalCollection<T> s_empty = CreateEmpty();

        [CSToJavaShareAmongAllGenericInstantiations]
        private static readonly TimeIntervalCollection<T> s_infinite = CreateInfinite();
        /// <summary>
        /// Static fields initialize in textual order, so Empty and Infinite are built while this
        /// comparer is still null. Their construction must stay on paths that never search; adding
        /// one interval to an empty collection only appends.
        /// </summary>
        [CSToJavaShareAmongAllGenericInstantiations]
        private static readonly TimeIntervalStartDateComparer s_timeIntervalStartDateComparer = new TimeIntervalStartDateComparer();

        private bool m_readOnly;
        private readonly List<TimeInterval<T>> m_intervals = new List<TimeInterval<T>>();

        /// <summary>
        /// Gets an empty, read-only, TimeIntervalCollection, where <see cref="IsEmpty"/> is <see langword="true"/>.
        /// </summary>
        public static TimeIntervalCollection<T> Empty { get { return s_empty; } }

        /// <summary>
        /// Gets an infinite, read-only, TimeIntervalCollection, where <see cref="IsInfinite"/> is <see langword="true"/>.
        /// </summary>
        public static TimeIntervalCollection<T> Infinite { get { return s_infinite; } }

        /// <summary>
        /// Gets whether this interval collection is empty, or if <see cref="Count"/>
        /// is <c>0</c>.
        /// </summary>
        public bool IsEmpty { get { return m_intervals.Count == 0; } }

        /// <summary>
        /// Gets whether this interval collection's start date is <see cref="JulianDate.MinValue"/>
        /// and its stop date is <see cref="JulianDate.MaxValue"/>.
        /// </summary>
        public bool IsInfinite
        {
            get
            {
                // Exactly one interval covering the full date range; endpoint inclusion is not
                // checked.
                return m_intervals.Count == 1
                       && m_intervals[0].Start <= JulianDate.MinValue
                       && m_intervals[0].Stop >= JulianDate.MaxValue;
            }
        }
 
        /// <summary>
        /// Gets the number of intervals contained in this collection.
        /// </summary>
        public int Count { get { return m_intervals.Count; } }

        /// <summary>
        /// <para>
        /// Gets whether the object is frozen.  If the object is frozen,
        /// its <see cref="Freeze">Freeze</see> method has been called and the object is now read-only
        /// and can no longer be modified.  In general, objects are frozen whenever we believe that freezing
        /// the object improves performance, usually because we are going to expose a reference to that object to
        /// the user and don't want the user to modify the object.
        /// </para>
        /// <para>
        /// If a method modifies a frozen object, an <see cref="ObjectFrozenException"/> is thrown.
        /// </para>
        /// </summary>
        public bool IsFrozen { get { return m_readOnly; } }

        /// <summary>
        /// Gets the interval at the specified <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The zero-based interval index.</param>
        /// <returns>The interval at the specified <paramref name="index"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="index"/> is less than <c>0</c> or greater than or equal to <see cref="Count"/>..
        /// </exception>
        public TimeInterval<T> this[int index] { get { return m_intervals[index]; } }

        /// <summary>
        /// Gets the earliest start in this collection.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This interval collection <see cref="IsEmpty">is empty</see>.
        /// </exception>
        public JulianDate Start
        {
            get
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(CoreLocalization.TimeIntervalsEmpty);
                }
                   
                // The list is sorted by start, so the first interval holds the earliest start.
                return m_intervals[0].Start;
            }
        }

        /// <summary>
        /// Gets the latest stop in this collection.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This interval collection <see cref="IsEmpty">is empty</see>.
        /// </exception>
        public JulianDate Stop
        {
            get
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(CoreLocalization.TimeIntervalsEmpty);
                }
                
                // Intervals do not overlap, so the last one in start order also stops last.
                return m_intervals[m_intervals.Count - 1].Stop;
            }
        }

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalCollection{T}"/> class.
        /// </summary>
        public TimeIntervalCollection()
        {
            m_intervals = new List<TimeInterval<T>>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalCollection{T}"/> class.
        /// </summary>
        /// <param name="collection">The collection of time intervals to add to this new object.</param>
        public TimeIntervalCollection(TimeIntervalCollection<T> collection)
        {
            // Copied as is. The source is already sorted and joined, so no Add pass is needed. A
            // null collection throws ArgumentNullException from the List constructor.
            m_intervals = new List<TimeInterval<T>>(collection);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalCollection{T}"/> class.
        /// </summary>
        /// <param name="collection">The collection of time intervals to add to this new object.</param>
        /// <param name="data">Additional data to associate with the new interval.</param>
        public TimeIntervalCollection(TimeIntervalCollection collection, T data)
        {
            m_intervals = new List<TimeInterval<T>>(collection.Count);
            for (int i = 0; i < collection.Count; ++i)
            {
                // Appended directly rather than through Add, so the source order is kept and no
                // joining takes place.
                m_intervals.Add(collection[i].AddData(data));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalCollection{T}"/> class.
        /// </summary>
        /// <param name="interval">The time interval to add to this object.</param>
        public TimeIntervalCollection(TimeInterval<T> interval) : this()
        {
            // Goes through Add, so an empty interval yields an empty collection.
            Add(interval);
        }

        private TimeIntervalCollection(TimeIntervalCollection<T> collection, TimeStandard timeStandard)
        {
            m_intervals = new List<TimeInterval<T>>(collection.Count);
            foreach (TimeInterval<T> item in collection)
            {
                // Converted intervals are appended directly in source order, without joining.
                m_intervals.Add(item.ToTimeStandard(timeStandard));
            }
        }

        #endregion

        #region Manipulation

        /// <summary>
        /// Adds the events from the specified <paramref name="collection"/>
        /// of time intervals to this object's collection, combining intervals
        /// as necessary using a default data comparer.
        /// </summary>
        /// <param name="collection">The collection of time intervals to add to this collection.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public void Add(TimeIntervalCollection<T> collection)
        {
            Add(collection, TimeInterval<T>.DefaultComparer);
        }

        /// <summary>
        /// Adds the events from the specified <paramref name="collection"/>
        /// of time intervals to this object's collection, combining intervals
        /// as necessary.
        /// </summary>
        /// <param name="collection">The collection of time intervals to add to this collection.</param>
        /// <param name="dataComparer">The equality comparer to use to determine if <see cref="VALLELOR.Foundation.Time.TimeInterval{T}.Data"/> is equal.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="dataComparer"/> is <see langword="null"/>.
        /// </exception>
        public void Add(TimeIntervalCollection<T> collection, IEqualityComparer<T> dataComparer)
        {
            // The frozen check runs first, so a frozen collection throws even for a null or empty
            // argument.
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            // A null collection adds nothing.
            if (collection != null)
            {
                foreach (TimeInterval<T> item in collection)
                {
                    Add(item, dataComparer);
                }
            }
        }

        /// <summary>
        /// Adds the events from the specified <paramref name="collection"/>
        /// of time intervals to this object's collection, combining intervals
        /// as necessary using a default data comparer.
        /// </summary>
        /// <param name="collection">The collection of time intervals to add to this collection.</param>
        /// <param name="data">Additional data to associate with each new interval.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public void Add(TimeIntervalCollection collection, T data)
        {
            Add(collection, data, TimeInterval<T>.DefaultComparer);
        }

        /// <summary>
        /// Adds the events from the specified <paramref name="collection"/>
        /// of time intervals to this object's collection, combining intervals
        /// as necessary.
        /// </summary>
        /// <param name="collection">The collection of time intervals to add to this collection.</param>
        /// <param name="data">Additional data to associate with each new interval.</param>
        /// <param name="dataComparer">The equality comparer to use to determine if <see cref="VALLELOR.Foundation.Time.TimeInterval{T}.Data"/> is equal.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="dataComparer"/> is <see langword="null"/>.
        /// </exception>
        public void Add(TimeIntervalCollection collection, T data, IEqualityComparer<T> dataComparer)
        {
            // Same order as above: the frozen check comes before the null check.
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            if (collection != null)
            {
                foreach (TimeInterval interval in collection)
                {
                    Add(interval.AddData(data), dataComparer);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Adds an item to the end of the <see cref="TimeIntervalCollection{T}"/>
        /// with default data comparer.
        /// </para>
        /// <para>
        /// If <paramref name="item"/> overlaps any existing
        /// intervals in the collection, the two intervals are combined if their
        /// data is identical as described by the specified <see cref="IEqualityComparer{T}"/> method parameter. Otherwise the new interval will partially
        /// overwrite any overlapping portion of the existing interval, and the
        /// existing interval is split into two pieces.
        /// </para>
        /// </summary>
        /// <param name="item">The time interval to add to the end of the <see cref="TimeIntervalCollection{T}"/>.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public void Add(TimeInterval<T> item)
        {
            Add(item, TimeInterval<T>.DefaultComparer);
        }

        /// <summary>
        /// <para>
        /// Adds an item to the end of the <see cref="TimeIntervalCollection{T}"/>.
        /// </para>
        /// <para>
        /// If <paramref name="item"/> overlaps any existing
        /// intervals in the collection, the two intervals are combined if their
        /// data is identical as described by the specified <see cref="IEqualityComparer{T}"/> method parameter. Otherwise the new interval will partially
        /// overwrite any overlapping portion of the existing interval, and the
        /// existing interval is split into two pieces.
        /// </para>
        /// </summary>
        /// <param name="item">The time interval to add to the end of the <see cref="TimeIntervalCollection{T}"/>.</param>
        /// <param name="dataComparer">The equality comparer to use to determine if <see cref="VALLELOR.Foundation.Time.TimeInterval{T}.Data"/> is equal.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public void Add(TimeInterval<T> item, IEqualityComparer<T> dataComparer)
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            // Empty items are ignored, so adding one never changes the collection.
            if (!item.IsEmpty)
            {
                // Empty or last item is wholly before new item?
                if (IsEmpty || item.Start > m_intervals[m_intervals.Count - 1].Stop)
                {
                    // Appending keeps the order without a search. An item starting exactly at the
                    // last stop takes the slower path, so a shared endpoint can be joined or
                    // split.
                    m_intervals.Add(item);
                }
                else
                {
                    // Find where the new item starts.
                    int index = m_intervals.BinarySearch(item, s_timeIntervalStartDateComparer);
                    if (index < 0)
                    {
                        index = ~index;
                    }
                    else if (index > 0 && item.IsStartIncluded && m_intervals[index - 1].IsStartIncluded && m_intervals[index - 1].Start == item.Start)
                    {
                        --index;
                    }
                    else if (index < m_intervals.Count && !item.IsStartIncluded && m_intervals[index].IsStartIncluded && m_intervals[index].Start == item.Start)
                    {
                        ++index;
                    }

                    if (index > 0)
                    {
                        int comparison = m_intervals[index - 1].Stop.CompareTo(item.Start);
                        // The predecessor interacts with the item when it runs past item.Start. It
                        // also does when both meet at the same date and at least one side includes
                        // that date, so the two form one unbroken span.
                        if (comparison > 0 || (comparison == 0 && (m_intervals[index - 1].IsStopIncluded || item.IsStartIncluded)))
                        {
                            // Equal data: the predecessor is removed and folded into item, and the
                            // scan below inserts the joined item in its place. The joined interval
                            // carries item.Data, the new value, even though it only compares equal
                            // to the old one.
                            if (dataComparer.Equals(m_intervals[index - 1].Data, item.Data))
                            {
                                // Join with existing interval with same data
                                if (item.Stop > m_intervals[index - 1].Stop)
                                {
                                    // Item runs further right, so the join spans the predecessor's
                                    // start to item's stop, e.g. [1, 4] joined with [3, 7] gives
                                    // [1, 7].
                                    item = new TimeInterval<T>(m_intervals[index - 1].Start, item.Stop, item.Data, m_intervals[index - 1].IsStartIncluded, item.IsStopIncluded);
                                }
                                else
                                {
                                    // Item lies within the predecessor, so the predecessor's span
                                    // is kept. Its stop becomes included if either interval
                                    // includes that shared stop date.
                                    item = new TimeInterval<T>(
                                        m_intervals[index - 1].Start,
                                        m_intervals[index - 1].Stop,
                                        item.Data,
                                        m_intervals[index - 1].IsStartIncluded,
                                        m_intervals[index - 1].IsStopIncluded ||
                                            (item.Stop.Equals(m_intervals[index - 1].Stop) && item.IsStopIncluded));
                                }

                                m_intervals.RemoveAt(index - 1);
                                // Step back so the joined item is inserted where the removed
                                // predecessor was.
                                --index;
                            }
                            else if (m_intervals[index - 1].Stop.CompareTo(item.Stop) > 0 || (m_intervals[index - 1].Stop.CompareTo(item.Stop) == 0 && m_intervals[index - 1].IsStopIncluded && !item.IsStopIncluded))
                            {
                                // New interval just overwrote the middle portion of an existing interval.
                                m_intervals.Insert(index, new TimeInterval<T>(item.Stop, m_intervals[index - 1].Stop, m_intervals[index - 1].Data, !item.IsStopIncluded, m_intervals[index - 1].IsStopIncluded));
                                // This assignment must come after the Insert above, because that
                                // Insert reads the predecessor's original stop and stop inclusion
                                // to build the right-hand piece. Inclusion is flipped at each cut
                                // so the cut date belongs to exactly one side. Example: existing
                                // [1, 10] A with new [3, 5] B gives [1, 3) A and (5, 10] A, and B
                                // is inserted between them after the scan.
                                m_intervals[index - 1] = new TimeInterval<T>(m_intervals[index - 1].Start, item.Start, m_intervals[index - 1].Data, m_intervals[index - 1].IsStartIncluded, !item.IsStartIncluded);
                            }
                            else
                            {
                                // New interval overwrote the right end of an existing interval.
                                m_intervals[index - 1] = new TimeInterval<T>(m_intervals[index - 1].Start, item.Start, m_intervals[index - 1].Data, m_intervals[index - 1].IsStartIncluded, !item.IsStartIncluded);
                            }
                        }
                    }

                    // Scan forward over every interval the item reaches: those starting before
                    // item.Stop, or starting at it with at least one side including that date. The
                    // list is sorted, so the first interval not reached ends the scan.
                    while (index < m_intervals.Count)
                    {
                        int comparison = item.Stop.CompareTo(m_intervals[index].Start);
                        if (comparison > 0 || (comparison == 0 && (item.IsStopIncluded || m_intervals[index].IsStartIncluded)))
                        {
                            // Equal data: the existing interval is absorbed. The joined item takes
                            // the later of the two stops together with that stop's inclusion flag;
                            // equal stops are included when either interval includes them.
                            // After the removal the next interval shifts down to index, so the
                            // loop continues without advancing.
                            if (dataComparer.Equals(m_intervals[index].Data, item.Data))
                            {
                                // Join with exiting interval with same data.
                                item = new TimeInterval<T>(item.Start, m_intervals[index].Stop > item.Stop ? m_intervals[index].Stop : item.Stop, item.Data, item.IsStartIncluded, m_intervals[index].Stop > item.Stop ? m_intervals[index].IsStopIncluded : item.IsStopIncluded || (m_intervals[index].Stop.Equals(item.Stop) && m_intervals[index].IsStopIncluded));
                                m_intervals.RemoveAt(index);
                                continue;
                            }
                            else
                            {
                                // New interval overwrote the left edge of an existing interval
                                m_intervals[index] = new TimeInterval<T>(item.Stop, m_intervals[index].Stop, m_intervals[index].Data, !item.IsStopIncluded, m_intervals[index].IsStopIncluded);
                                // Differing data: the existing interval keeps only what lies after
                                // item.Stop. A piece left empty is removed, and the scan goes on
                                // because the item may reach further intervals.
                                if (m_intervals[index].IsEmpty)
                                {
                                    m_intervals.RemoveAt(index);
                                    continue;
                                }
                            }
                        }

                        // Reached when the interval at index is not touched, or was trimmed and
                        // kept. Later intervals start later still, so none of them can touch the
                        // item either.
                        break;
                    }

                    // Inserting at index keeps the list sorted by start, with no overlapping
                    // intervals left.
                    m_intervals.Insert(index, item);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Adds an item to the end of the <see cref="TimeIntervalCollection{T}"/>.
        /// </para>
        /// <para>
        /// If <paramref name="item"/> overlaps any existing
        /// intervals in the collection, the intervals are combined using
        /// the specified <paramref name="mergeCallback"/> while the rest of the data is added
        /// end-to-end without combining.
        /// </para>
        /// </summary>
        /// <param name="item">The time interval to add to the end of the <see cref="TimeIntervalCollection{T}"/>.</param>
        /// <param name="mergeCallback">The merge callback to use to combine the data of intervals that overlap.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public void AddMergingData(TimeInterval<T> item, MergeTimeIntervalDataCallback<T> mergeCallback)
        {
            AddMergingData(new TimeIntervalCollection<T>(item), mergeCallback);
        }

        /// <summary>
        /// <para>
        /// Adds an item to the end of the <see cref="TimeIntervalCollection{T}"/>.
        /// </para>
        /// <para>
        /// If <paramref name="items"/> overlaps any existing
        /// intervals in the collection, the intervals are combined using
        /// the specified <paramref name="mergeCallback"/> while the rest of the data is added
        /// end-to-end without combining.
        /// </para>
        /// </summary>
        /// <param name="items">The time intervals to add to the end of the <see cref="TimeIntervalCollection{T}"/>.</param>
        /// <param name="mergeCallback">The merge callback to use to combine the data of intervals that overlap.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public void AddMergingData(TimeIntervalCollection<T> items, MergeTimeIntervalDataCallback<T> mergeCallback)
        {
            // A copy, so the Remove calls below never change items itself.
            TimeIntervalCollection<T> add = new TimeIntervalCollection<T>(items);

            // Subtract out the parts that overlap.  
            // Intersect will apply the merge callback.
            TimeIntervalCollection<T> overlaps = IntersectMergingData(items, EqualityComparer<T>.Default, mergeCallback);
            foreach (TimeInterval<T> interval in overlaps)
            {
                // Adding an overlap replaces or joins this collection's data over that span.
                // Removing it from the copy (Remove ignores data) leaves only the parts of items
                // outside this collection.
                Add(interval);
                add.Remove(interval);
            }

            // Everything else was end-to-end with the new interval.
            Add(add);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="interval"/>.
        /// </summary>
        /// <param name="interval">The interval to intersect with the intervals of this collection.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="interval"/>.</returns>
        public TimeIntervalCollection<T> Intersect(TimeInterval interval)
        {
            TimeIntervalCollection<T> results = new TimeIntervalCollection<T>();
            foreach (TimeInterval<T> item in m_intervals)
            {
                // Add ignores empty results, so intervals lying outside interval leave nothing
                // behind.
                results.Add(item.Intersect(interval));
            }

            return results;
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="intervals">collection</paramref>.
        /// The data of the intervals of this collection is kept.
        /// </summary>
        /// <param name="intervals">The collection of intervals to intersect with the intervals of this collection.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="intervals">collection</paramref>.</returns>
        [CSToJavaUseNullForDefaultGenericTypeValue("T")]
        public TimeIntervalCollection<T> Intersect(TimeIntervalCollection intervals)
        {
            // Each untyped interval gets default(T) as data so both sides have type T, and
            // AcceptLeft decides the data of each overlap. A null argument flows through and
            // returns a copy of this collection.
            TimeIntervalCollection<T> convertedIntervals = intervals == null ? null : intervals.AddData(default(T));
            return IntersectMergingData(convertedIntervals, TimeInterval<T>.DefaultComparer, TimeInterval<T>.AcceptLeft);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="interval">interval</paramref> using
        /// a default data comparer.
        /// </summary>
        /// <param name="interval">The interval to intersect with the intervals of this collection.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="interval"/>.</returns>
        public TimeIntervalCollection<T> Intersect(TimeInterval<T> interval)
        {
            return Intersect(interval, TimeInterval<T>.DefaultComparer);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="interval">interval</paramref>,
        /// using the provided <paramref name="dataComparer">data comparer</paramref> to compare interval data.
        /// </summary>
        /// <param name="interval">The interval to intersect with the intervals of this collection.</param>
        /// <param name="dataComparer">The comparer used to determine if the data of two intervals are equal.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="interval"/>.</returns>
        public TimeIntervalCollection<T> Intersect(TimeInterval<T> interval, IEqualityComparer<T> dataComparer)
        {
            TimeIntervalCollection<T> results = new TimeIntervalCollection<T>(interval);
            return Intersect(results, dataComparer);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="interval">interval</paramref>,
        /// combining the data of overlapping intervals with the provided <paramref name="mergeCallback">merge callback</paramref>.
        /// </summary>
        /// <param name="interval">The interval to intersect with the intervals of this collection.</param>
        /// <param name="mergeCallback">The callback used to combine data of overlapping intervals.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="interval"/>.</returns>
        public TimeIntervalCollection<T> IntersectMergingData(TimeInterval<T> interval, MergeTimeIntervalDataCallback<T> mergeCallback)
        {
            return IntersectMergingData(interval, TimeInterval<T>.DefaultComparer, mergeCallback);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="interval">interval</paramref>,
        /// combining the data of overlapping intervals with the provided <paramref name="mergeCallback">merge callback</paramref>.
        /// </summary>
        /// <param name="interval">The interval to intersect with the intervals of this collection.</param>
        /// <param name="dataComparer">The comparer used to determine if the data of two intervals are equal.</param>
        /// <param name="mergeCallback">The callback used to combine data of overlapping intervals.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="interval"/>.</returns>
        public TimeIntervalCollection<T> IntersectMergingData(TimeInterval<T> interval, IEqualityComparer<T> dataComparer, MergeTimeIntervalDataCallback<T> mergeCallback)
        {
            TimeIntervalCollection<T> results = new TimeIntervalCollection<T>(interval);
            return IntersectMergingData(results, dataComparer, mergeCallback);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="collection"/> using
        /// the default data comparer.
        /// </summary>
        /// <param name="collection">The collection of intervals to intersect with the intervals in this collection.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="collection"/>.</returns>
        public TimeIntervalCollection<T> Intersect(TimeIntervalCollection<T> collection)
        {
            return Intersect(collection, TimeInterval<T>.DefaultComparer);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="collection"/>,
        /// using the provided <paramref name="dataComparer">data comparer</paramref> to compare interval data.
        /// </summary>
        /// <param name="collection">The collection of intervals to intersect with the intervals in this collection.</param>
        /// <param name="dataComparer">The comparer used to determine if the data of two intervals are equal.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="collection"/>.</returns>
        public TimeIntervalCollection<T> Intersect(TimeIntervalCollection<T> collection, IEqualityComparer<T> dataComparer)
        {
            return IntersectMergingData(collection, dataComparer, null);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="collection"/>,
        /// combining the data of overlapping intervals with the provided <paramref name="mergeCallback">merge callback</paramref>.
        /// </summary>
        /// <param name="collection">The collection of intervals to intersect with the intervals in this collection.</param>
        /// <param name="mergeCallback">The callback used to combine data of overlapping intervals.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="collection"/>.</returns>
        public TimeIntervalCollection<T> IntersectMergingData(TimeIntervalCollection<T> collection, MergeTimeIntervalDataCallback<T> mergeCallback)
        {
            return IntersectMergingData(collection, TimeInterval<T>.DefaultComparer, mergeCallback);
        }

        /// <summary>
        /// Finds the intersection of the intervals in this collection with the provided <paramref name="collection"/>.
        /// If the provided <paramref name="mergeCallback">merge callback</paramref> is <see langword="null"/>, overlapping
        /// intervals are intersected using the provided <paramref name="dataComparer">data comparer</paramref>; otherwise
        /// the merge callback is used to combine their data.  Resulting intervals with equal data are joined.
        /// If <paramref name="collection"/> is <see langword="null"/>, a copy of this collection is returned.
        /// </summary>
        /// <param name="collection">The collection of intervals to intersect with the intervals in this collection.</param>
        /// <param name="dataComparer">The comparer used to determine if the data of two intervals are equal.</param>
        /// <param name="mergeCallback">The callback used to combine data of overlapping intervals.</param>
        /// <returns>The intersection of the intervals in this collection with the provided <paramref name="collection"/>.</returns>
        public TimeIntervalCollection<T> IntersectMergingData(TimeIntervalCollection<T> collection, IEqualityComparer<T> dataComparer, MergeTimeIntervalDataCallback<T> mergeCallback)
        {
            TimeIntervalCollection<T> results = new TimeIntervalCollection<T>();
            int leftIndex = 0;
            int rightIndex = 0;
            if (collection == null)
            {
                // A null collection yields a copy of this collection rather than an empty result.
                return new TimeIntervalCollection<T>(this);
            }

            // Both lists are sorted and non-overlapping, so one pass stepping through them
            // together finds every overlapping pair, in time proportional to Count plus
            // collection.Count.
            while (leftIndex < Count && rightIndex < collection.Count)
            {
                // The comparisons are strict, so intervals meeting at a shared date go to the
                // overlap branch. If that date is excluded on either side, the intersection is
                // empty and skipped.
                if (this[leftIndex].Stop < collection[rightIndex].Start)
                {
                    // Next interval is wholly before other collection's.
                    leftIndex++;
                }
                else if (collection[rightIndex].Stop < this[leftIndex].Start)
                {
                    // Next interval of other collection is wholly before our next interval.
                    rightIndex++;
                }
                else
                {
                    // Take the overlap portion of the interval.
                    TimeInterval<T> overlap = (mergeCallback == null) ? this[leftIndex].Intersect(collection[rightIndex], dataComparer) : this[leftIndex].IntersectMergingData(collection[rightIndex], mergeCallback);
                    if (!overlap.IsEmpty)
                    {
                        // Adding through Add joins neighbouring results whose data compare equal
                        // under dataComparer.
                        results.Add(overlap, dataComparer);
                    }

                    // Advance whichever interval ends first; the other may still overlap the next
                    // interval of the opposite list. At an equal stop date, the side that excludes
                    // it while the other includes it counts as ending first.
                    if (this[leftIndex].Stop < collection[rightIndex].Stop || (this[leftIndex].Stop == collection[rightIndex].Stop && !this[leftIndex].IsStopIncluded && collection[rightIndex].IsStopIncluded))
                    {
                        leftIndex++;
                    }
                    else
                    {
                        rightIndex++;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }
            
            m_intervals.Clear();
        }

        /// <summary>
        /// Returns the index in this collection of the provided <paramref name="interval"/>.
        /// </summary>
        /// <param name="interval">The interval to find.</param>
        /// <returns>The index of the provided <paramref name="interval"/>, or a negative number if it is not found.</returns>
        public int IndexOf(TimeInterval<T> interval)
        {
            return m_intervals.IndexOf(interval);
        }

        /// <summary>
        /// Returns the index of the interval containing the provided <paramref name="date"/>.
        /// </summary>
        /// <param name="date">The date to find.</param>
        /// <returns>The index of the interval containing the provided <paramref name="date"/>, or a negative number if none contains it.</returns>
        public int IndexOf(JulianDate date)
        {
            // A point interval lets the start-only comparer search for a single date.
            TimeInterval<T> timeToFind = new TimeInterval<T>(date, date, true, true);
            int index = m_intervals.BinarySearch(timeToFind, s_timeIntervalStartDateComparer);
            if (index >= 0)
            {
                // An exact start match counts only if that start is included.
                if (m_intervals[index].IsStartIncluded)
                {
                    return index;
                }
                if (index > 0)
                {
                    // Otherwise the date can still be the included stop of the previous interval,
                    // as with [1, 5] followed by (5, 8].
                    if (m_intervals[index - 1].Stop.Equals(date) && m_intervals[index - 1].IsStopIncluded)
                    {
                        return index - 1;
                    }
                }
                // A negative result is the complement of the position of the first interval
                // starting at or after date, which Complement relies on.
                return ~index;
            }

            index = ~index;
            // No interval starts at date, so only the one just before the insertion point can
            // contain it.
            if (index > 0 && index - 1 < m_intervals.Count && m_intervals[index - 1].Contains(date))
            {
                return index - 1;
            }

            return ~index;
        }

        /// <summary>
        /// Finds the interval in this collection that contains the provided <paramref name="date"/>.
        /// </summary>
        /// <param name="date">The date to find.</param>
        /// <returns>The interval that contains the provided <paramref name="date"/>, or <see langword="null"/> if none does.</returns>
        public TimeInterval<T> FindIntervalContainingDate(JulianDate date)
        {
            int index = IndexOf(date);
            if (index >= 0)
            {
                return m_intervals[index];
            }
            return null;
        }

        /// <summary>
        /// Checks whether this collection contains the provided <paramref name="date"/> in any of its intervals.
        /// </summary>
        /// <param name="date">The date to find.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="date"/> is contained in any of this collection's intervals,
        /// otherwise <see langword="false"/>.
        /// </returns>
        public bool Contains(JulianDate date)
        {
            return FindIntervalContainingDate(date) != null;
        }

        /// <summary>
        /// Checks whether this interval collection contains the provided <paramref name="item"/>.
        /// Note that this method returns <see langword="true"/> even if the original data is not equal by the source
        /// <see cref="IEqualityComparer{T}"/>, and thus does not match exactly due to collection manipulations given
        /// the same time span.
        /// </summary>
        /// <param name="item">The time interval to find.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="item"/> is contained in any of this collection's intervals,
        /// otherwise <see langword="false"/>.
        /// </returns>
        public bool Contains(TimeInterval<T> item)
        {
            // Find the interval from which a covering run could begin, at or just before
            // item.Start.
            int start = m_intervals.BinarySearch(item, s_timeIntervalStartDateComparer);
            if (start < 0)
            {
                start = ~start;
            }

            // Assume that this collection contains the item unless proven otherwise.
            bool containsItem = true;

            // If the found interval starts after item, or excludes a start the item includes, the
            // run must begin at the predecessor. With no predecessor, nothing can cover item.Start.
            if (start >= m_intervals.Count || m_intervals[start].Start > item.Start || (!m_intervals[start].IsStartIncluded && item.IsStartIncluded))
            {
                if (start == 0)
                {
                    return false;
                }

                --start;
            }

            // Check based on the start of the interval we're checking.
            JulianDate lastStop = m_intervals[start].Start;
            bool lastStopIncluded = true;
            // Walk forward over the intervals that stop before item.Stop. Each must start exactly
            // at the previous stop, with at least one of the two including that date; any gap
            // makes containsItem false. Running off the end of the list means item.Stop is not
            // covered.
            while (containsItem && m_intervals[start].Stop < item.Stop)
            {
                // Check for no gap between intervals.
                if (!lastStop.Equals(m_intervals[start].Start) || (!lastStopIncluded && !m_intervals[start].IsStartIncluded))
                {
                    containsItem = false;
                }

                lastStop = m_intervals[start].Stop;
                lastStopIncluded = m_intervals[start].IsStopIncluded;

                ++start;
                if (start >= m_intervals.Count)
                {
                    containsItem = false;
                }
            }

            if (containsItem)
            {
                // Check for no gap between last interval we're checking of left interval and right interval.
                if (!lastStop.Equals(m_intervals[start].Start) || (!lastStopIncluded && !m_intervals[start].IsStartIncluded))
                {
                    containsItem = false;
                }
            }

            if (containsItem)
            {
                // When the covering interval stops exactly at item.Stop without including it and
                // the item includes it, containment holds only if another interval starts at that
                // same date and includes it. Data never enters any of these checks.
                JulianDate date = m_intervals[start].Stop;
                if (date.Equals(item.Stop) && !m_intervals[start].IsStopIncluded && item.IsStopIncluded)
                {
                    if (start + 1 == m_intervals.Count || !(m_intervals[start + 1].Start.Equals(item.Stop) && m_intervals[start + 1].IsStartIncluded))
                    {
                        containsItem = false;
                    }
                }
            }

            return containsItem;
        }

        /// <summary>
        /// Copies the elements of the interval collection to a <see cref="Array"/>,
        /// starting at a particular index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional <see cref="Array"/> that is the destination of the
        /// elements copied from <see cref="IList{T}"/>.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in <see cref="Array"/> at which copying begins.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="array"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="arrayIndex"/> is less than <c>0</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="arrayIndex"/> is equal to or greater than the length of <paramref name="array"/>.
        /// -or-
        /// The number of elements in the source <see cref="IList{T}"/> is greater than
        /// the available space from <paramref name="arrayIndex"/> to the end of the
        /// destination <paramref name="array"/>.
        /// </exception>
        public void CopyTo(TimeInterval<T>[] array, int arrayIndex)
        {
            m_intervals.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Freezes the object, making it read-only and preventing future modification.
        /// </summary>
        /// <remarks>
        /// In general, objects are frozen whenever we believe that freezing
        /// the object improves performance, usually because we are going to expose a reference to that object to
        /// the user and don't want the user to modify the object.
        /// </remarks>
        public void Freeze()
        {
            // Freezing is one-way, since nothing clears m_readOnly. Reads and enumeration still
            // work afterwards.
            m_readOnly = true;
        }

        /// <summary>
        /// Removes the intervals in the provided <paramref name="collection"/> from this collection.
        /// </summary>
        /// <param name="collection">The interval collection to remove.</param>
        /// <returns>
        /// <see langword="true"/> if anything was removed, otherwise <see langword="false"/>.
        /// </returns>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public bool Remove(TimeIntervalCollection<T> collection)
        {
            bool removedAny = false;
            foreach (TimeInterval<T> item in collection)
            {
                // Remove is evaluated before the ||, so a true removedAny never short-circuits
                // later removals. The frozen check happens inside each Remove, so a frozen
                // collection with an empty argument does not throw.
                removedAny = Remove(item) || removedAny;
            }

            return removedAny;
        }

        /// <summary>
        /// Removes the interval at the provided <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The interval index.</param>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public void RemoveAt(int index)
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            m_intervals.RemoveAt(index);
        }

        /// <summary>
        /// Removes the provided interval from this collection.  For example, 
        /// if the collection holds [1, 6] and we provide [2, 3], we get [1, 2), (3, 6].
        /// Note that brackets containing numbers mean an included endpoint
        /// and parentheses containing numbers mean an excluded endpoint.  By
        /// the same logic, removing [1, 3] from [1, 6] yields (3, 6].  Data is not
        /// considered so regions that come from merged intervals will be 
        /// entirely removed if they overlap at all with the interval being removed.
        /// </summary>
        /// <param name="item">The interval to remove.</param>
        /// <returns>
        /// <see langword="true"/> if anything was removed, otherwise <see langword="false"/>.
        /// </returns>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public bool Remove(TimeInterval<T> item)
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            if (item.IsEmpty)
            {
                return false;
            }

            // i becomes the first interval starting at or after item.Start (among equal starts,
            // whichever the search finds). Only i - 1 can begin before item and still overlap it.
            int i = m_intervals.BinarySearch(item, s_timeIntervalStartDateComparer);
            if (i < 0)
            {
                i = ~i;
            }

            bool result = false;

            if (i > 0)
            {
                // The predecessor overlaps item's start when it runs past item.Start, or when both
                // include that same date.
                if (m_intervals[i - 1].Stop > item.Start || (m_intervals[i - 1].Stop == item.Start && m_intervals[i - 1].IsStopIncluded && item.IsStartIncluded))
                {
                    result = true;
                    // If the predecessor also runs past item.Stop, its right remainder is split
                    // off before the truncation below, since building the remainder needs the
                    // original stop. In the summary example, [1, 6] minus [2, 3] inserts (3, 6]
                    // here and then cuts the predecessor to [1, 2).
                    if (m_intervals[i - 1].Stop > item.Stop || (m_intervals[i - 1].IsStopIncluded && !item.IsStopIncluded && m_intervals[i - 1].Stop == item.Stop))
                    {
                        m_intervals.Insert(i, new TimeInterval<T>(item.Stop, m_intervals[i - 1].Stop, m_intervals[i - 1].Data, !item.IsStopIncluded, m_intervals[i - 1].IsStopIncluded));
                    }

                    m_intervals[i - 1] = new TimeInterval<T>(m_intervals[i - 1].Start, item.Start, m_intervals[i - 1].Data, m_intervals[i - 1].IsStartIncluded, !item.IsStartIncluded);

                    // No need to check after i except for the ending values,
                    // which we will do below.
                }
            }

            // When item excludes its start but the next interval includes that same date, the date
            // survives. It is kept as the point interval [d, d] with that interval's data, and i
            // moves past it.
            if (i < m_intervals.Count && !item.IsStartIncluded && m_intervals[i].IsStartIncluded && item.Start == m_intervals[i].Start)
            {
                // Keep the included start point of the existing interval.
                result = true;
                m_intervals.Insert(i, new TimeInterval<T>(m_intervals[i].Start, m_intervals[i].Start, m_intervals[i].Data, true, true));
                ++i;
            }

            // Intervals stopping before item.Stop lie wholly inside item and are dropped. i stays
            // put as the list shifts down.
            while (i < m_intervals.Count && item.Stop > m_intervals[i].Stop)
            {
                result = true;
                m_intervals.RemoveAt(i);
            }

            if (i < m_intervals.Count)
            {
                // We've come all the way and are now at the last endpoint
                JulianDate date = item.Stop;
                // This interval stops exactly where item stops. If item excludes that date but the
                // interval includes it, the date must survive; otherwise the whole interval is
                // inside item and goes.
                if (date.Equals(m_intervals[i].Stop))
                {
                    result = true;
                    if (!item.IsStopIncluded && m_intervals[i].IsStopIncluded)
                    {
                        // Special-case the < end
                        if (i + 1 < m_intervals.Count && m_intervals[i + 1].Start.Equals(item.Stop) && Equals(m_intervals[i].Data, m_intervals[i + 1].Data))
                        {
                            // Remove the endpoint interval and extend the next one.
                            m_intervals.RemoveAt(i);
                            // The surviving stop date is folded into the next interval when that
                            // interval starts at the same date with equal data: its start is made
                            // included. Data equality here is object.Equals, not a supplied
                            // comparer.
                            m_intervals[i] = new TimeInterval<T>(m_intervals[i].Start, m_intervals[i].Stop, m_intervals[i].Data, true, m_intervals[i].IsStopIncluded);
                        }
                        else
                        {
                            // Otherwise the surviving date is kept on its own as [stop, stop].
                            m_intervals[i] = new TimeInterval<T>(item.Stop, item.Stop, m_intervals[i].Data, true, true);
                        }
                    }
                    else
                    {
                        // Remove the endpoint interval.
                        m_intervals.RemoveAt(i);
                    }
                }
            }

            // Now check that the end of this interval is within the found interval.
            if (i < m_intervals.Count)
            {
                // If item reaches into the interval now at i, its left part is cut off at
                // item.Stop with the inclusion flipped, e.g. [2, 8] minus [1, 3] leaves (3, 8].
                if (item.Stop > m_intervals[i].Start || (item.Stop == m_intervals[i].Start && item.IsStopIncluded && m_intervals[i].IsStartIncluded))
                {
                    // List now overlaps with this interval
                    result = true;
                    m_intervals[i] = new TimeInterval<T>(item.Stop, m_intervals[i].Stop, m_intervals[i].Data, !item.IsStopIncluded, m_intervals[i].IsStopIncluded);
                }
            }

            return result;
        }

        /// <summary>
        /// Removes from this collection the interior of each interval in the specified <paramref name="collection"/>,
        /// leaving the endpoints of those intervals.
        /// </summary>
        /// <param name="collection">The collection of time intervals whose interiors are removed.</param>
        /// <returns>
        /// <see langword="true"/> if anything was removed, otherwise <see langword="false"/>.
        /// </returns>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public bool RemoveLeavingEndpoints(TimeIntervalCollection<T> collection)
        {
            bool removedAny = false;
            foreach (TimeInterval<T> item in collection)
            {
                // Same ordering as in Remove: every item is processed, whatever was removed before
                // it.
                removedAny = RemoveLeavingEndpoints(item) || removedAny;
            }

            return removedAny;
        }

        /// <summary>
        /// Removes from this collection the interior of the specified <paramref name="item"/>,
        /// leaving its endpoints.
        /// </summary>
        /// <param name="item">The time interval whose interior is removed.</param>
        /// <returns>
        /// <see langword="true"/> if anything was removed, otherwise <see langword="false"/>.
        /// </returns>
        /// <exception cref="ObjectFrozenException">
        /// The interval collection is <see cref="IsFrozen">frozen</see>.
        /// </exception>
        public bool RemoveLeavingEndpoints(TimeInterval<T> item)
        {
            // Removing the open interval (start, stop) leaves both endpoint dates wherever they
            // were covered, e.g. [1, 6] minus the interior of [2, 3] gives [1, 2] and [3, 6]. The
            // item's own inclusion flags are ignored.
            TimeInterval<T> modified = new TimeInterval<T>(item.Start, item.Stop, item.Data, false, false);
            return Remove(modified);
        }

        /// <summary>
        /// Gets the complement of all intervals in this interval collection between
        /// the provided dates.  For example, if this collection has the intervals
        /// [1, 3] and (5, 6] and we provide [0, 7], we get [0, 1), (3, 5], (6, 7].
        /// </summary>
        /// <param name="startDate">The start date of the interval being complemented.</param>
        /// <param name="endDate">The stop date of the interval being complemented.</param>
        /// <returns>The complement of the intervals in this collection between the provided dates.</returns>
        [CSToJavaUseNullForDefaultGenericTypeValue("T")]
        public TimeIntervalCollection<T> Complement(JulianDate startDate, JulianDate endDate)
        {
            // The complement intervals carry default(T) as data.
            return Complement(startDate, endDate, default(T));
        }

        /// <summary>
        /// Gets the complement of all intervals in this interval collection between
        /// the provided dates.  For example, if this collection has the intervals
        /// [1, 3] and (5, 6] and we provide [0, 7], we get [0, 1), (3, 5], (6, 7].
        /// </summary>
        /// <param name="startDate">The start date of the interval being complemented.</param>
        /// <param name="endDate">The stop date of the interval being complemented.</param>
        /// <param name="data">The data to use on the complemented intervals.</param>
        /// <returns>The complement of the intervals in this collection between the provided dates.</returns>
        public TimeIntervalCollection<T> Complement(JulianDate startDate, JulianDate endDate, T data)
        {
            TimeIntervalCollection<T> complement = new TimeIntervalCollection<T>();

            bool stopIncluded = true;
            // IndexOf gives either the interval containing startDate or, complemented, the
            // position of the first interval starting at or after it.
            int start = IndexOf(startDate);

            // lastStop and lastStopIncluded describe the left end of the next gap. Its inclusion
            // is the opposite of the neighbouring interval's endpoint, so each date falls either
            // in this collection or in the complement.
            JulianDate lastStop = startDate;

            bool lastStopIncluded;
            bool first;
            if (start < 0)
            {
                start = ~start;
                if (start >= m_intervals.Count)
                {
                    // Contained in no intervals of this collection, so return
                    // the full interval as the complement.
                    return new TimeIntervalCollection<T>(new TimeInterval<T>(startDate, endDate, data));
                }

                // startDate is in no interval, so the first gap begins at startDate itself.
                lastStopIncluded = start == 0 || m_intervals[start - 1].Stop < startDate || (m_intervals[start - 1].Stop.Equals(startDate) && !m_intervals[start - 1].IsStopIncluded);
                first = true;
            }
            else
            {
                // startDate lies inside an interval's span. A gap before it exists only when that
                // interval starts exactly at startDate without including it, which yields the
                // single date [startDate, startDate].
                lastStopIncluded = m_intervals[start].Start.Equals(startDate) && !m_intervals[start].IsStartIncluded;
                first = lastStopIncluded;
            }

            while (start < m_intervals.Count)
            {
                TimeInterval<T> interval = m_intervals[start];
                // first is false only for the interval containing startDate when no gap precedes
                // it.
                if (first)
                {
                    JulianDate nextStart = interval.Start;
                    // The next interval begins at or after endDate, so the gap found so far is the
                    // last one; it is added after the loop.
                    if (nextStart >= endDate)
                    {
                        stopIncluded = !nextStart.Equals(endDate) || !interval.IsStartIncluded;
                        break;
                    }

                    // Gap from the previous stop to this interval's start. With [1, 3] and (5, 6]
                    // over [0, 7], this adds [0, 1) and then (3, 5].
                    complement.Add(new TimeInterval<T>(lastStop, nextStart, data, lastStopIncluded, !interval.IsStartIncluded));
                }

                lastStop = interval.Stop;
                first = true;
                lastStopIncluded = !m_intervals[start].IsStopIncluded;
                // An interval running past endDate leaves nothing more to add.
                if (lastStop > endDate || (!lastStopIncluded && lastStop.Equals(endDate)))
                {
                    return complement;
                }

                ++start;
            }

            // Closing gap up to endDate, e.g. (6, 7] in the summary example.
            complement.Add(new TimeInterval<T>(lastStop, endDate, data, lastStopIncluded, stopIncluded));

            return complement;
        }

        /// <summary>
        /// Converts this collection's <see cref="TimeInterval{T}.Start">interval starts</see> and 
        /// <see cref="TimeInterval{T}.Stop">interval stops</see> to represent the given time standard.
        /// </summary>
        /// <param name="timeStandard">The time standard to which the dates are converted.</param>
        /// <returns>A new collection with the converted dates.</returns>
        public TimeIntervalCollection<T> ToTimeStandard(TimeStandard timeStandard)
        {
            // Returns a new collection and leaves this one unchanged.
            return new TimeIntervalCollection<T>(this, timeStandard);
        }

        /// <summary>
        /// <para>
        /// Converts all of this collection's data using the supplied <paramref name="conversion"/> delegate.
        /// </para>
        /// <code>
        /// TimeIntervalCollection&lt;string&gt; stringCollection = ...
        /// TimeIntervalCollection&lt;int&gt; intCollection = stringCollection.ConvertData(int.Parse);
        /// </code>
        /// <code>
        /// TimeIntervalCollection&lt;int&gt; intCollection = stringCollection.ConvertData(new Converter&lt;string, int&gt;(int.Parse));
        /// </code>
        /// </summary>
        /// <param name="conversion">The conversion delegate used to convert the data.</param>
        /// <typeparam name="D">The type of the resulting data after conversion.</typeparam>
        /// <returns>The new <see cref="TimeIntervalCollection{T}"/> with converted data.</returns>
        public TimeIntervalCollection<D> ConvertData<D>(Converter<T, D> conversion)
        {
            TimeIntervalCollection<D> results = new TimeIntervalCollection<D>();

            foreach (TimeInterval<T> item in m_intervals)
            {
                // Added through Add with the default comparer, so neighbours whose converted data
                // compare equal are joined. The result can hold fewer intervals than this
                // collection.
                results.Add(new TimeInterval<D>(
                     item.Start,
                     item.Stop,
                     conversion(item.Data),
                     item.IsStartIncluded,
                     item.IsStopIncluded));
            }

            return results;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns an <see cref="IEnumerator{T}"/>  that iterates through this collection.
        /// </summary>
        ///
        /// <returns>
        /// An <see cref="IEnumerator{T}"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<TimeInterval<T>> GetEnumerator()
        {
            return m_intervals.GetEnumerator();
        }

        /// <summary>
        /// Gets the sum of the durations of all intervals in this collection.  Ignores whether interval stop/starts
        /// are included.
        /// </summary>
        /// <returns>The sum of the durations of all intervals in this collection.</returns>
        public Duration ToDuration()
        {
            Duration answer = new Duration();
            foreach (TimeInterval<T> item in m_intervals)
            {
                // Endpoint inclusion does not change the sum.
                answer = answer.Add(item.ToDuration());
            }

            return answer;
        }

        /// <summary>
        /// Returns <see langword="true" /> if the <paramref name="other" /> collection is equal to this instance.  Two
        /// collections are equal when all of their intervals are in the same time range
        /// and have the same data.  To avoid excessive floating-point
        /// precision errors, you can use <see cref="EqualsEpsilon(VALLELOR.Foundation.Time.TimeIntervalCollection{T},double)"/>.
        /// </summary>
        /// <param name="other">The collection to compare against.</param>
        /// <returns>
        /// <see langword="true" /> if the <paramref name="other" /> collection is equal to this instance; otherwise, <see langword="false" />.
        /// </returns>
        public bool Equals(TimeIntervalCollection<T> other)
        {
            return EqualsWithComparer(other, TimeInterval<T>.DefaultComparer);
        }

        /// <summary>
        /// Returns <see langword="true" /> if the <paramref name="other" /> collection is equal to this instance, using the provided
        /// equality comparer to compare interval data.  Two collections are equal when all of their intervals are in the same time range
        /// and have the same data.  To avoid excessive floating-point precision errors, you can use 
        /// <see cref="EqualsEpsilon(VALLELOR.Foundation.Time.TimeIntervalCollection{T},double,IEqualityComparer{T})"/>.
        /// </summary>
        /// <param name="other">The collection to compare against.</param>
        /// <param name="dataComparer">The <see cref="IEqualityComparer{T}"/> containing an equality operation for the data type <typeparamref name="T"/>.</param>
        /// <returns>
        /// <see langword="true" /> if the <paramref name="other" /> collection is equal to this instance; otherwise, <see langword="false" />.
        /// </returns>
        public bool Equals(TimeIntervalCollection<T> other, IEqualityComparer<T> dataComparer)
        {
            return EqualsWithComparer(other, dataComparer);
        }

        private bool EqualsWithComparer(TimeIntervalCollection<T> other, IEqualityComparer<T> dataComparer)
        {
            if (other == null)
            {
                return false;
            }

            // Any two empty collections are equal.
            if (IsEmpty && other.IsEmpty)
            {
                return true;
            }

            // Lists are compared position by position, in their stored sorted order.
            if (Count == other.Count)
            {
                for (int index = 0; index < Count; ++index)
                {
                    if (!this[index].Equals(other[index], dataComparer))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            if (Count == 0)
            {
                return 0;
            }

            // XOR of the interval hashes. Equals compares interval by interval, so equal
            // collections hash alike when each interval's hash agrees with its own Equals. An
            // empty collection returns 0, which matches all empty collections being equal.
            int hashCode = m_intervals[0].GetHashCode();
            for (int i = 1; i < Count; ++i)
            {
                hashCode ^= m_intervals[i].GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Object"/>.  This method 
        /// returns <see langword="true" /> if and only if the specified object is a <see cref="TimeIntervalCollection{T}"/>
        /// instance and calling <see cref="Equals(VALLELOR.Foundation.Time.TimeIntervalCollection{T})"/> with it as a parameter would
        /// yield <see langword="true" />.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="Object"/>.</param>
        /// <returns>
        /// <see langword="true"/> if the specified <see cref="Object"/> is equal to the current
        /// <see cref="Object"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            TimeIntervalCollection<T> other = obj as TimeIntervalCollection<T>;
            // other is null when obj is not this exact generic type.
            return !ReferenceEquals(other, null) && Equals(other);
        }

        // Do not add Comparison methods because they do not test for equality between
        // double values, which means that two collections compare false but could yield
        // a Comparison of 0 when using CompareToEpsilon.

        /// <summary>
        /// Returns <see langword="true" /> if two collections have the same intervals and data.
        /// </summary>
        /// <param name="left">The left <see cref="TimeIntervalCollection{T}" /> to compare.</param>
        /// <param name="right">The right <see cref="TimeIntervalCollection{T}" /> to compare.</param>
        /// <returns>
        /// <see langword="true" /> if the collections are equal, otherwise <see langword="false" />.
        /// </returns>
        public static bool operator ==(TimeIntervalCollection<T> left, TimeIntervalCollection<T> right)
        {
            // Two null references are equal; null never equals an instance.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Returns <see langword="true" /> if two collections do not have the same intervals and data.
        /// </summary>
        /// <param name="left">The left <see cref="TimeIntervalCollection{T}" /> to compare.</param>
        /// <param name="right">The right <see cref="TimeIntervalCollection{T}" /> to compare.</param>
        /// <returns>
        /// <see langword="true" /> if the collections are not equal, otherwise <see langword="false" />.
        /// </returns>
        public static bool operator !=(TimeIntervalCollection<T> left, TimeIntervalCollection<T> right)
        {
            // Mirrors operator ==, including the handling of null.
            if (ReferenceEquals(left, null))
            {
                return !ReferenceEquals(right, null);
            }

            return !left.Equals(right);
        }

        /// <summary>
        /// Returns <see langword="true" /> if this instance's collection is equal to the provided
        /// collection within the absolute range <paramref name="epsilon" />.   Two collections are
        /// equal when all of their intervals are in the same time range and have equal data.
        /// The data are checked using the default <see cref="IEqualityComparer{T}"/>.
        /// This method is used when checking the equality of two intervals at the floating-point
        /// precision level.  It will
        /// convert this instance's start/stop times of each interval
        /// to a Julian date with units of days and check if they are within <paramref name="epsilon" />
        /// days of each other.  To test equality in days, you can use this method as follows:
        /// <code>
        /// double epsilon = 1.0 / 86400.0;
        /// bool equalsWithinOneSecond = collection1.EqualsEpsilon(collection2, epsilon);
        /// </code>
        /// </summary>
        /// <param name="other">
        /// The collection to compare.
        /// </param>
        /// <param name="epsilon">
        /// Two collections will be equal if all of their instant dates are
        /// within this value of each other and at least one of their respective
        /// endpoints are included.
        /// </param>
        /// <returns>
        /// <see langword="true" /> if this instance's collection is equal to the provided
        /// collection within the provided <paramref name="epsilon" />.
        /// </returns>
        public bool EqualsEpsilon(TimeIntervalCollection<T> other, double epsilon)
        {
            return EqualsEpsilon(other, epsilon, TimeInterval<T>.DefaultComparer);
        }

        /// <summary>
        /// Returns <see langword="true" /> if this instance's collection is equal to the provided
        /// collection within the absolute range <paramref name="epsilon" />.   Two collections are
        /// equal when all of their intervals are in the same time range and have equal data,
        /// as checked by the provided <see cref="IEqualityComparer{T}"/>.
        /// This method is used when checking the equality of two intervals at the floating-point
        /// precision level.  It will
        /// convert this instance's start/stop times of each start
        /// to a Julian date with units of days and check if they are within <paramref name="epsilon" />
        /// days of each other.  To test equality in days, you can use this method as follows:
        /// <code>
        /// double epsilon = 1.0 / 86400.0;
        /// bool equalsWithinOneSecond = collection1.EqualsEpsilon(collection2, epsilon);
        /// </code>
        /// </summary>
        /// <param name="other">
        /// The collection to compare.
        /// </param>
        /// <param name="epsilon">
        /// Two collections will be equal if all of their instant dates are
        /// within this value of each other and at least one of their respective
        /// endpoints are included.
        /// </param>
        /// <param name="dataComparer">The comparer used to determine data equality.</param>
        /// <returns>
        /// <see langword="true" /> if this instance's collection is equal to the provided
        /// collection within the absolute range <paramref name="epsilon" />.   Two collections are
        /// equal when all of their intervals are in the same time range and have the same data.
        /// </returns>
        public bool EqualsEpsilon(TimeIntervalCollection<T> other, double epsilon, IEqualityComparer<T> dataComparer)
        {
            if (other == null)
            {
                return false;
            }

            if (IsEmpty && other.IsEmpty)
            {
                return true;
            }

            if (Count == other.Count)
            {
                for (int index = 0; index < Count; ++index)
                {
                    if (!this[index].EqualsEpsilon(other[index], epsilon, dataComparer))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a simple time interval collection, ignoring the data in this collection.
        /// </summary>
        /// <returns>A simple time interval collection, ignoring the data in this collection.</returns>
        public TimeIntervalCollection RemoveData()
        {
            TimeIntervalCollection results = new TimeIntervalCollection();
            foreach (TimeInterval<T> item in m_intervals)
            {
                results.Add(item.RemoveData());
            }

            return results;
        }
        #endregion

        #region Explicit implemented methods
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [CSToJavaExclude]
        object ICollection.SyncRoot { get { return ((ICollection) m_intervals).SyncRoot; } }
        [CSToJavaExclude]
        bool IList.IsFixedSize { get { return false; } }
        /// <summary>
        /// A frozen collection reports itself as read-only.
        /// </summary>
        [CSToJavaExclude]
        bool IList.IsReadOnly { get { return IsFrozen; } }
        [CSToJavaExclude]
        bool ICollection.IsSynchronized { get { return false; } }

        [CSToJavaExclude]
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection) m_intervals).CopyTo(array, index);
        }

        [CSToJavaExclude]
        void IList.Remove(object value)
        {
            // Values of any other type are ignored silently.
            TimeInterval<T> item = value as TimeInterval<T>;
            if (item != null)
            {
                Remove(item);
            }
        }

        [CSToJavaExclude]
        void IList.Insert(int index, object value)
        {
            IList<TimeInterval<T>> interfaceImplementation = this;
            interfaceImplementation.Insert(index, (TimeInterval<T>) value);
        }

        [CSToJavaExclude]
        int IList.IndexOf(object value)
        {
            TimeInterval<T> item = value as TimeInterval<T>;
            if (item != null)
            {
                return IndexOf(item);
            }

            // Values that are not a TimeInterval<T> are never found.
            return -1;
        }

        [CSToJavaExclude]
        bool IList.Contains(object value)
        {
            return ((IList) this).IndexOf(value) >= 0;
        }

        [CSToJavaExclude]
        int IList.Add(object value)
        {
            IList<TimeInterval<T>> interfaceImplementation = this;
            // Goes through Insert, which ignores the index and calls Add, so the value is placed
            // by start date and may be joined or split.
            interfaceImplementation.Insert(m_intervals.Count, (TimeInterval<T>) value);
            return Count - 1;
        }

        [CSToJavaExclude]
        bool ICollection<TimeInterval<T>>.IsReadOnly { get { return IsFrozen; } }

        [CSToJavaExclude]
        object IList.this[int index]
        {
            get { return this[index]; }
            // Assigning by index is not supported; all changes go through Add and Remove, which
            // keep the list sorted.
            set { throw new NotSupportedException(); }
        }

        [CSToJavaExclude]
        TimeInterval<T> IList<TimeInterval<T>>.this[int index]
        {
            get { return this[index]; }
            // Same as the untyped indexer: only reads are allowed.
            set { throw new NotSupportedException(); }
        }

        void IList<TimeInterval<T>>.Insert(int index, TimeInterval<T> item)
        {
            // The position argument is ignored, since an interval's place is fixed by its start
            // date.
            Add(item);
        }
        #endregion

        #region Private Methods
        private static TimeIntervalCollection<T> CreateEmpty()
        {
            TimeIntervalCollection<T> result = new TimeIntervalCollection<T>();
            result.Freeze();
            return result;
        }

        private static TimeIntervalCollection<T> CreateInfinite()
        {
            TimeIntervalCollection<T> result = new TimeIntervalCollection<T>(new TimeInterval<T>(JulianDate.MinValue, JulianDate.MaxValue));
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Compares start dates only and ignores inclusion, so intervals sharing a start compare
        /// equal, and a binary search may return any of them. Callers correct the index themselves.
        /// </summary>
        private class TimeIntervalStartDateComparer : IComparer<TimeInterval<T>>
        {
            public int Compare(TimeInterval<T> x, TimeInterval<T> y)
            {
                return x.Start.CompareTo(y.Start);
            }
        }
        #endregion
    }
}
