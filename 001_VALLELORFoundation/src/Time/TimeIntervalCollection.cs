using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Represents an ordered collection of <see cref="TimeInterval">TimeIntervals</see>.  
    /// </summary>
    /// <remarks>
    /// The set of intervals may be open, closed, or half-open and each interval may have different types.
    /// The intervals may not overlap (at all), however they may be adjacent
    /// when one interval is closed and the next is open or half-open.
    /// Instance of collections can be augmented with data using the <see cref="AddData{T}"/> method.
    /// </remarks>
    public sealed class TimeIntervalCollection : IList<TimeInterval>, System.Collections.IList, IEquatable<TimeIntervalCollection>, IFreezable
    {
        #region Fields

        private readonly List<TimeInterval> m_intervals = new List<TimeInterval>();
        private bool m_readOnly;
        #endregion

        /// <summary>
        /// Returns an empty <see cref="TimeIntervalCollection"/>.
        /// </summary>
        /// <returns>An empty <see cref="TimeIntervalCollection"/>.</returns>
        /// <remarks>
        /// An empty instance is readonly such that <see cref="IsFrozen"/> is true, and
        /// attempting to modify the returned instance will throw an <see cref="ObjectFrozenException"/>.
        /// </remarks>
        public static TimeIntervalCollection Empty
        {
            get
            {
                //sandcastle_begin
                return s_empty;
                //sandcastle_end
            }
        }

        /// <summary>
        /// Returns a <see cref="TimeIntervalCollection"/> that covers all time from <see cref="JulianDate.MinValue"/> to 
        /// <see cref="JulianDate.MaxValue"/>.
        /// </summary>
        /// <returns>A <see cref="TimeIntervalCollection"/> covering all time.</returns>
        /// <remarks>
        /// The returned instance is readonly such that <see cref="IsFrozen"/> is true, and
        /// attempting to modify the returned instance will throw an <see cref="ObjectFrozenException"/>.
        /// </remarks>
        public static TimeIntervalCollection Infinite
        {
            get
            {
                //sandcastle_begin
                return s_infinite;
                //sandcastle_end
            }
        }

        /// <summary>
        /// Returns true if this instance is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return m_intervals.Count == 0;
            }
        }

        /// <summary>
        /// Gets whether this contains all time (from <see cref="JulianDate.MinValue"/> to <see cref="JulianDate.MaxValue"/>).
        /// </summary>
        public bool IsInfinite
        {
            get
            {
                // Uses <= and >= and ignores endpoint inclusion, so a single interval reaching
                // both limits counts even if it is open at either end.
                return m_intervals.Count == 1 && m_intervals[0].Start <= JulianDate.MinValue && m_intervals[0].Stop >= JulianDate.MaxValue;
            }
        }

        /// <summary>
        /// Gets the number of intervals in this collection.
        /// </summary>
        public int Count
        {
            get
            {
                return m_intervals.Count;
            }
        }

        /// <summary>
        /// Gets whether this collection is frozen.
        /// </summary>
        public bool IsFrozen
        {
            get { return m_readOnly; }
        }

        /// <summary>
        /// Returns the interval at the specified zero-based index.
        /// </summary>
        /// <param name="index">The zero-based index to get.</param>
        /// <returns>The interval at the specified index.</returns>
        public TimeInterval this[int index]
        {
            get
            {
                return m_intervals[index];
            }
        }

        /// <summary>
        /// The start of this collection.
        /// </summary>
        public JulianDate Start
        {
            get
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(CoreLocalization.TimeIntervalsEmpty);                    
                }
                // Returns the first start even when that interval excludes it.
                return m_intervals[0].Start;
            }      
        }

        /// <summary>
        /// The end of this collection.
        /// </summary>
        public JulianDate Stop
        {
            get
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException(CoreLocalization.TimeIntervalsEmpty);
                }
                return m_intervals[m_intervals.Count - 1].Stop; 
            }
        }

        #region Interface Implementations

        #region IEnumerable Implementations

        #region Excluded from JavaDoc comments
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection.</returns>
        /// <seealso cref="System.Collections.Generic.IEnumerable{T}"/>
        /// <seealso cref="System.Collections.IEnumerable"/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Excluded from JavaScript API documentation
        /// <summary>
        /// Returns a value indicating whether access to this collection is synchronized 
        /// (thread safe).
        /// </summary>
        [CSToJavaExclude]
        bool System.Collections.ICollection.IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// Copies the entire contents to a one-dimensional array. 
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="index">
        /// The zero-based index in array at which copying begins.
        /// </param>
        /// <seealso cref="System.Collections.ICollection.CopyTo"/>
        [CSToJavaExclude]
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)m_intervals).CopyTo(array, index);
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        [CSToJavaExclude]
        object System.Collections.ICollection.SyncRoot
        {
            get { return ((System.Collections.ICollection)m_intervals).SyncRoot; }
        }
        #endregion

        #endregion

        #region IList Implementations
        #region Excluded from JavaDoc comments
        /// <summary>
        /// Determines whether the IList contains a specific value.
        /// </summary>
        /// <param name="value">The object to locate in the <see cref="IList"/>.</param>
        /// <returns>true if the <see cref="Object"/> is found in the <see cref="IList"/>; 
        /// otherwise, false.</returns>
        /// <seealso cref="System.Collections.IList.Contains"/>
        [CSToJavaExclude]
        bool System.Collections.IList.Contains(object value)
        {
            return ((System.Collections.IList)this).IndexOf(value) >= 0;
        }


        /// <summary>
        /// Adds an item to the collection.  The value must be of type <see cref="TimeInterval"/>.
        /// </summary>
        /// <returns>
        /// The position at which the value has been added.
        /// </returns>
        /// <param name="value">The value to add.</param>
        /// <exception cref="System.InvalidCastException">
        /// Thrown if <paramref name="value"/> is not of type <see cref="TimeInterval"/>.
        /// </exception>
        /// <seealso cref="System.Collections.IList.Add"/>
        [CSToJavaExclude]
        int System.Collections.IList.Add(object value)
        {
            Add((TimeInterval)value);
            return Count - 1;
        }

        /// <summary>
        /// Determines the index of a specific item in the IList.
        /// </summary>
        /// <param name="value">The object to locate in the IList.</param>
        /// <returns>The index of value if found in the list; otherwise, -1.</returns>
        /// <seealso cref="System.Collections.IList.IndexOf"/>
        [CSToJavaExclude]
        int System.Collections.IList.IndexOf(object value)
        {
            TimeInterval timeInterval = value as TimeInterval;
            if (timeInterval != null)
            {
                return IndexOf(timeInterval);
            }
            return -1;
        }


        /// <summary>
        /// Removes the first occurrance of a specific object from the IList.
        /// </summary>
        /// <param name="value">The object to remove from the IList.</param>
        /// <seealso cref="System.Collections.IList.Remove"/>
        [CSToJavaExclude]
        void System.Collections.IList.Remove(object value)
        {
            TimeInterval timeInterval = value as TimeInterval;
            if (timeInterval != null)
            {
                Remove(timeInterval);
            }
        }

        /// <summary>
        /// Inserts an item into the collection.  The item is added to the collection by
        /// performing a union, regardless of the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">The item to insert into the list.</param>
        /// <seealso cref="System.Collections.IList.Insert"/>
        [CSToJavaExclude]
        void System.Collections.IList.Insert(int index, object value)
        {
            ((IList<TimeInterval>)this).Insert(index, (TimeInterval)value);
        }
        #endregion

        #region Excluded from JavaScript API documentation

        /// <summary>
        /// Gets whether this collection is read-only.
        /// </summary>
        [CSToJavaExclude]
        bool System.Collections.IList.IsReadOnly
        {
            get { return IsFrozen; }
        }

        /// <summary>
        /// Gets whether this collection has a fixed size.
        /// </summary>
        [CSToJavaExclude]
        bool System.Collections.IList.IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Gets and sets the value at the specified index.
        /// </summary>
        [CSToJavaExclude]
        object System.Collections.IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion
        #endregion

        #region Rebuilding Lists

        /// <summary>
        /// Constructs an empty TimeIntervalCollection.
        /// </summary>
        public TimeIntervalCollection()
        {
            m_intervals = new List<TimeInterval>();
        }

        /// <summary>
        /// Constructs a clone of the specified collection.
        /// </summary>
        /// <param name="collection">The collection from which to construct.</param>
        public TimeIntervalCollection(TimeIntervalCollection collection)
        {
            //m_intervals can never be null because the TimeIntervalCollection does not allow null intervals
            //and it always has the invariant that it only has non-empty intervals.
            //so we do not need to check if m_intervals is null.            
            m_intervals = new List<TimeInterval>(collection);
        }

        /// <summary>
        /// Constructs a collection containing the specified interval.
        /// </summary>
        /// <param name="interval">The interval to use in constructing this collection.</param>
        public TimeIntervalCollection(TimeInterval interval) : this()
        {
            // Goes through Add, so an empty interval yields an empty collection.
            Add(interval);
        }

      

        /// <summary>
        /// Private constructor where added intervals get converted to the desired
        /// time standard.
        /// </summary>
        /// <param name="collection">The collection to convert.</param>
        /// <param name="timeStandard">The standard to use.</param>
        private TimeIntervalCollection(TimeIntervalCollection collection, TimeStandard timeStandard)
        {
            //m_intervals can never be null because the TimeIntervalCollection does not allow null intervals
            //and it always has the invariant that it only has non-empty intervals.
            //so we do not need to check if m_intervals is null.         
            m_intervals = new List<TimeInterval>(collection.Count);
            // Intervals are converted one by one and stored directly, bypassing Add, so nothing is
            // merged or re-sorted. The result is not frozen even when the source is.
            foreach (TimeInterval interval in collection)
            {
                m_intervals.Add(interval.ToTimeStandard(timeStandard));
            }
        }

        /// <summary>
        /// Adds the specified collection to this collection by performing a union on the contents of the two collections.
        /// </summary>
        /// <param name="collection">The TimeIntervalCollection to add.</param>
        /// <exception cref="ObjectFrozenException">Thrown if this object is frozen.</exception>
        public void Add(TimeIntervalCollection collection)
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }
            // The frozen check runs first, so a frozen target throws even for null or empty input;
            // null is otherwise ignored.
            if (collection != null)
            {
                foreach (TimeInterval interval in collection)
                {
                    Add(interval);
                }
            }
        }

        /// <summary>
        /// Adds the specified interval to this collection by performing a union on the existing intervals and the added interval.
        /// </summary>
        /// <param name="item">The time interval to add.</param>
        /// <exception cref="ObjectFrozenException">Thrown if this object is frozen.</exception>
        public void Add(TimeInterval item)
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            if (!item.IsEmpty)
            {
                // Fast path: an item that starts strictly after the last stop is appended without
                // a search. An item that starts exactly at the last stop takes the slow path, so
                // touching endpoints can merge. This branch is also what lets Empty and Infinite
                // be built before the comparer exists.
                if (IsEmpty || item.Start > m_intervals[m_intervals.Count - 1].Stop)
                {
                    m_intervals.Add(item);                    
                }
                else
                {
                    // The comparer looks only at Start. A hit means some stored interval starts at
                    // item.Start, not that it equals item. A miss gives the complement of the
                    // first index whose start is later.
                    int pos = m_intervals.BinarySearch(item, s_timeIntervalStartDateComparer);
                    if (pos < 0)
                    {
                        pos = ~pos;
                    }
                    else if (pos > 0 && item.IsStartIncluded && m_intervals[pos - 1].IsStartIncluded
                        && m_intervals[pos - 1].Start == item.Start)
                    {                        
                        // Two stored intervals can share a start when a point [t, t] is followed
                        // by one starting at t, and BinarySearch may return either. When the item
                        // and the earlier entry both include t, step back so the earlier one is
                        // the position used for merging.
                        --pos;
                    }

                    //handle when item interval is (1, 2] and the collection contains [1, 2)
                    else if (pos < m_intervals.Count && !item.IsStartIncluded && m_intervals[pos].IsStartIncluded
                        && m_intervals[pos].Start == item.Start)
                    {
                        // Example: adding (1, 2] when [1, 2) is stored. Stepping past [1, 2) makes
                        // it the previous interval, so the overlap check below merges the two into
                        // [1, 2].
                        ++pos;
                    }

                    //check if try to add overlap with previous interval(s)
                    if ( pos > 0 )
                    {
                        JulianDate temp = m_intervals[pos - 1].Stop;
                        int compare = temp.CompareTo(item.Start);
                        // The previous interval absorbs the item when it stops after item.Start,
                        // or stops exactly there with either side including that date. If both
                        // exclude the shared date, that date is in neither interval, so they stay
                        // separate: [0, 1) and (1, 2] remain two intervals.
                        if (compare > 0 || (compare == 0 && (m_intervals[pos - 1].IsStopIncluded || item.IsStartIncluded)))
                        {
                            //all old endings greater than new beginning   
                            if (item.Stop > m_intervals[pos - 1].Stop)
                            {
                                item = new TimeInterval(m_intervals[pos - 1].Start, item.Stop, m_intervals[pos - 1].IsStartIncluded, item.IsStopIncluded);
                            }
                            else
                            {
                                // The item ends inside the previous interval, so the previous
                                // extent wins. Its stop also becomes included when the item ends
                                // at the same date and includes it.
                                item = new TimeInterval(m_intervals[pos - 1].Start, m_intervals[pos - 1].Stop, m_intervals[pos - 1].IsStartIncluded, m_intervals[pos - 1].IsStopIncluded || (item.Stop.Equals(m_intervals[pos - 1].Stop) && item.IsStopIncluded));
                            }
                            // The merged interval replaces the previous one and is reinserted
                            // after the loop below, so pos steps back with it.
                            m_intervals.RemoveAt(pos - 1);
                            --pos;                            
                        }
                    }                                                                                 

                    //check if try to add overlap with next interval(s)
                    while (pos < m_intervals.Count)
                    {
                        int compare = item.Stop.CompareTo(m_intervals[pos].Start);
                        // Stop once the next interval starts after item.Stop, or starts exactly
                        // there with both the item's stop and the next start excluded. Otherwise
                        // the next interval is absorbed, keeping the later stop. Example: adding
                        // [2, 6] to [1, 3], [5, 8] first folds [1, 3] into [1, 6], then absorbs
                        // [5, 8], leaving [1, 8].
                        if(compare <= 0 && (compare != 0 || (!item.IsStopIncluded && !m_intervals[pos].IsStartIncluded)))
                        {
                            break;
                        }

                        item = new TimeInterval(item.Start, m_intervals[pos].Stop > item.Stop ? m_intervals[pos].Stop : item.Stop, item.IsStartIncluded, m_intervals[pos].Stop > item.Stop ? m_intervals[pos].IsStopIncluded : item.IsStopIncluded || (m_intervals[pos].Stop.Equals(item.Stop) && m_intervals[pos].IsStopIncluded));
                        m_intervals.RemoveAt(pos);
                    }

                    //add new interval
                    m_intervals.Insert(pos, item);
                }
            }
        }

        /// <summary>
        /// Finds the intersection between this collection and the given interval.
        /// </summary>
        /// <param name="interval">The time interval to use.</param>
        /// <returns>The intersected collection.</returns>
        /// <seealso cref="Intersect(TimeIntervalCollection)"/>
        public TimeIntervalCollection Intersect(TimeInterval interval)
        {
            TimeIntervalCollection temp = new TimeIntervalCollection(interval);
            return Intersect(temp);
        }

        /// <summary>
        /// Performs an intersection operation between this collection and the specified collection.
        /// </summary>
        /// <param name="collection">The collection to intersect with.</param>
        /// <returns>The collection of intervals in this collection that are also contained in the specified collection.</returns>
        public TimeIntervalCollection Intersect(TimeIntervalCollection collection)
        {
            TimeIntervalCollection results = new TimeIntervalCollection();
            int thisPos = 0;
            int otherPos = 0;

            //check to make sure the collection is not null
            if (collection == null)
            {
                // A null argument yields an unfrozen copy of this collection, not an empty result.
                return new TimeIntervalCollection(this);
            }

            //for each interval in this collection    
            while (thisPos < Count && otherPos < collection.Count)
            {
                //if the this interval is prior to the supplied interval, continue
                if (this[thisPos].Stop < collection[otherPos].Start)
                {
                    ++thisPos;
                }
                //if the supplied interval is prior to the this interval, continue
                else if (collection[otherPos].Stop.CompareTo(this[thisPos].Start) < 0)
                {
                    ++otherPos;
                }
                else
                {
                    // Intervals that touch at one date reach here. If either excludes that date
                    // the pairwise intersection is empty and is dropped; results.Add merges the
                    // rest.
                    TimeInterval interval = this[thisPos].Intersect(collection[otherPos]);
                    if (!interval.IsEmpty)
                    {
                        //add resulting interval
                        results.Add(interval);
                    }

                    //find the interval that terminates first
                    if (this[thisPos].Stop < collection[otherPos].Stop ||
                        (this[thisPos].Stop == collection[otherPos].Stop &&
                        !this[thisPos].IsStopIncluded && collection[otherPos].IsStopIncluded))
                    {
                        // Advance whichever interval ends first; the other may still overlap the
                        // next interval from the opposite side. On equal stops, either choice
                        // works, because each side's next interval cannot overlap before that
                        // date.
                        ++thisPos;
                    }
                    else
                    {
                        ++otherPos;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Clears all items in the collection.
        /// </summary>
        /// <exception cref="ObjectFrozenException">Thrown if this object is frozen.</exception>
        public void Clear()
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }
            m_intervals.Clear();
        }


        /// <summary>
        /// Finds the index of the specified interval in this collection.  The collection of
        /// intervals is searched for an entry that is equal to (matches all fields) with the
        /// supplied interval.
        /// </summary>
        /// <param name="interval">The interval to find the index for.</param>
        /// <returns>The index of the supplied interval or -1 if the specified interval
        /// cannot be found.</returns>
        public int IndexOf(TimeInterval interval)
        {
            return m_intervals.IndexOf(interval);
        }

        /// <summary>
        /// Finds the index of the time interval that contains the specified date value.
        /// </summary>
        /// <param name="date">The date to find the interval which contains it.</param>
        /// <returns>The index of the interval which contains the specified date value.  If the 
        /// date value is not found in this collection, the bitwise complement of the next index of an interval
        /// with a later start time (that is, '~' in C# or Not(Item) in VB.Net) is returned.</returns>
        public int IndexOf(JulianDate date)
        {
            //sandcastle_begin
            TimeInterval interval = new TimeInterval(date, date, true, true);
            // The probe is a point interval so the start-only comparer can be used. Example with
            // [1, 2) and (2, 3] stored: date 2 hits index 1, whose start excludes 2, and index 0
            // excludes its stop, so the result is ~1 = -2. Date 2.5 misses with insertion point 2
            // and returns 1. Date 0 returns ~0 = -1.
            int index = m_intervals.BinarySearch(interval, s_timeIntervalStartDateComparer);

            //if we found an interval starting at the date
            if (index >= 0)
            {
                if (m_intervals[index].IsStartIncluded)
                {
                    return index;
                }
                else
                {
                    if (index > 0)
                    {
                        // A date excluded by the hit interval's start can still be covered by the
                        // interval before it, when that one ends at the date inclusive (including
                        // a stored point [t, t]).
                        if (m_intervals[index-1].Stop.Equals(date) && m_intervals[index-1].IsStopIncluded)
                        {
                            return index-1;
                        }
                    }
                    return ~index;
                }
            }
            //find the index where this date would be inserted
            index = ~index;

            //if the previous index contains the date
            if (index > 0)
            {
                // A miss means the date falls after the start of index - 1, so only that interval
                // can still contain it.
                if (index - 1 < m_intervals.Count && m_intervals[index - 1].Contains(date))
                {
                    return index - 1;
                }
            }

            //return the complement of the index
            return ~index;
            //sandcastle_end
        }

        /// <summary>
        /// Finds the time interval in this collection that contains the specified Julian date.  This method
        /// will return null if the date is not in this collection.
        /// </summary>
        /// <param name="date">The date to find the interval which contains it.</param>
        /// <returns>The first interval in this collection that contains the supplied date.  If the specified
        /// date is not contained in any interval, null is returned.</returns>
        public TimeInterval FindIntervalContainingDate(JulianDate date)
        {
            int index = IndexOf(date);
            if (index >= 0)
            {
                return m_intervals[index];
            }
            return null;
        }

        /// <summary>
        /// Determines whether this collection contains the specified date.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>Whether this collection contains the specified date.</returns>
        public bool Contains(JulianDate date)
        {
            //sandcastle_begin
            return (FindIntervalContainingDate(date) != null);
            //sandcastle_end
        }

        /// <summary>
        /// Determines whether this collection contains the specified time interval (that is, if the specified interval is contained within one 
        /// or more of the intervals in this collection).
        /// </summary>
        /// <param name="item">The interval to search for in this collection.</param>
        /// <returns>Whether the collection contains the specified time interval.</returns>
        public bool Contains(TimeInterval item)
        {
            //sandcastle_begin

            if (m_intervals.Count == 0)
            {
                return false;
            }

            int position = m_intervals.BinarySearch(item, s_timeIntervalStartDateComparer);

			if (position < 0)
			{
				position = ~position;
			}

	        bool isContained = true;

			// Step back when the hit does not cover item.Start from its own start; the interval
			// before it is then the only candidate. With nothing before it the item cannot be
			// covered.
			if (position >= m_intervals.Count || m_intervals[position].Start > item.Start || (!m_intervals[position].IsStartIncluded && item.IsStartIncluded))
	        {    
				if (position == 0)
				{
					isContained = false;
				}
				else
				{
					--position;
				}	        
	        }

	        JulianDate last = m_intervals[position].Start;
            bool endInclusive = true;

        	// Walk forward until an interval reaches item.Stop. Each next interval must begin
        	// exactly where the last one stopped, with at least one side including that date; any
        	// other junction leaves a gap inside the item. Running past the last interval also
        	// means the item is not contained.
        	while (isContained && m_intervals[position].Stop < item.Stop)
            {
                if (!last.Equals(m_intervals[position].Start) || (!endInclusive && !m_intervals[position].IsStartIncluded))
                {
                    //not endpoint, possible gap
                    isContained = false;
                }					    

                last = m_intervals[position].Stop;
                endInclusive = m_intervals[position].IsStopIncluded;

                ++position;

                if (position >= m_intervals.Count)
                {
                    isContained = false;
                }
            }
        
            if (isContained)
        	{
                // Check the junction into the interval that reaches item.Stop, which the loop does
                // not test.
                if (!last.Equals(m_intervals[position].Start) || (!endInclusive && !m_intervals[position].IsStartIncluded))
		        {
			        //not endpoint, possible gap
			        isContained = false;
		        }			    
	        }

	        if (isContained)
	        {	
                var end = m_intervals[position].Stop;
		        // A final stop equal to item.Stop but excluded counts, when the item includes it, only
		        // when another stored interval starts exactly at that date and includes it.
		        if (end.Equals(item.Stop) && !m_intervals[position].IsStopIncluded && item.IsStopIncluded)
		        {
                    //if there is not the next interval or the next interval does not start at the right time, then it is not contained
			        if (position + 1 == m_intervals.Count || !(m_intervals[position + 1].Start.Equals(item.Stop) && m_intervals[position + 1].IsStartIncluded))
			        {
				        return false;
			        }
		        }
	        }

            return isContained;
            //sandcastle_end
        }

        /// <summary>
        /// Copies the intervals of this collection into the specified array.
        /// </summary>
        /// <param name="array">The TimeInterval array into which to copy the intervals.</param>
        /// <param name="arrayIndex">The index into the array at which to copy the intervals.</param>
        public void CopyTo(TimeInterval[] array, int arrayIndex)
        {
            //sandcastle_begin
            m_intervals.CopyTo(array, arrayIndex);
            //sandcastle_end
        }


        /// <summary>
        /// Freezes this object so that it cannot be modified.
        /// </summary>
        public void Freeze()
        {
            // Freezing is one-way; nothing in this class clears m_readOnly.
            m_readOnly = true;
        }

        /// <summary>
        /// Removes the specified collection from this collection by performing a set difference.  The result
        /// of this operation is that the supplied collection will be removed (set difference) from this collection.
        /// </summary>
        /// <param name="collection">The collection to remove.</param>
        /// <returns>True if any part of the collection was successfully removed, otherwise false.</returns>
        /// <exception cref="ObjectFrozenException">Thrown if this object is frozen.</exception>
        public bool Remove(TimeIntervalCollection collection)
        {
            bool removed = false;
            // A null collection throws NullReferenceException in this foreach, whereas Add ignores
            // null.
            foreach (TimeInterval interval in collection)
            {
                // Written so that Remove runs for every interval; removed = removed ||
                // Remove(interval) would stop calling it after the first success.
                removed = Remove(interval) ? true : removed;
            }
            return removed;
        }

        /// <summary>
        /// Removes the time interval at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index to remove.</param>
        /// <exception cref="ObjectFrozenException">Thrown if this object is frozen.</exception>
        public void RemoveAt(int index)
        {
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }
            m_intervals.RemoveAt(index);
        }

        /// <summary>
        /// Removes the specified time interval from this collection, performing a set difference.
        /// </summary>
        /// <param name="item">The interval to remove.</param>
        /// <returns>True if any part of the interval was successfully removed, otherwise false.</returns>
        /// <exception cref="ObjectFrozenException">Thrown if this object is frozen.</exception>
        public bool Remove(TimeInterval item)
        {         
            if (IsFrozen)
            {
                throw new ObjectFrozenException(this);
            }

            // Empty intervals remove nothing and report false; the frozen check still runs before
            // this.
            if (item.IsEmpty)
            {
                return false;
            }

            int pos = m_intervals.BinarySearch(item, s_timeIntervalStartDateComparer);

            if (pos < 0)
            {                    
                pos = ~pos;
            } 
            bool modified = false;


            if (pos > 0 )
            {
                // The interval before pos starts before item.Start. It is cut when it reaches past
                // item.Start, or meets it with both sides including that date.
                if (m_intervals[pos - 1].Stop > item.Start ||
                    (m_intervals[pos - 1].Stop == item.Start && m_intervals[pos - 1].IsStopIncluded && item.IsStartIncluded))
                {
                    // If it also reaches past item.Stop it is split: the tail after item.Stop is
                    // inserted first, then the head is trimmed to end at item.Start. Inclusion is
                    // inverted at each cut, so removing [3, 5] from [0, 10] leaves [0, 3) and (5,
                    // 10].
                    modified = true;
                    //if this interval starts before, but ends after the supplied interval
                    if (m_intervals[pos - 1].Stop > item.Stop ||
                        (m_intervals[pos - 1].IsStopIncluded && !item.IsStopIncluded && m_intervals[pos - 1].Stop == item.Stop))
                    {
                        //ending interval is the exact same as supplied interval
                        m_intervals.Insert(pos, new TimeInterval(item.Stop, m_intervals[pos - 1].Stop, !item.IsStopIncluded, m_intervals[pos - 1].IsStopIncluded));
                    }

                    //interval starts before this interval but does not end after it
                    m_intervals[pos - 1] = new TimeInterval(m_intervals[pos - 1].Start, item.Start, m_intervals[pos - 1].IsStartIncluded, !item.IsStartIncluded);
                }
            }

            if (pos < m_intervals.Count)
            {
                //if exact match and starting not included
                if ( !item.IsStartIncluded && m_intervals[pos].IsStartIncluded && item.Start == m_intervals[pos].Start )
                {                  
                    modified = true;
                    // An item that starts at an included stored start but excludes that date
                    // leaves the date behind as the point [t, t]. pos moves past the point so the
                    // cuts below act on the original interval. Example: removing (1, 3) from [1,
                    // 5] leaves [1, 1] and [3, 5].
                    m_intervals.Insert(pos, new TimeInterval(m_intervals[pos].Start, m_intervals[pos].Start, true, true));
                    ++pos;
                }
            }

            // Every interval from pos on starts at or after item.Start, so one that also ends
            // before item.Stop is removed whole.
            while (pos < m_intervals.Count && item.Stop > m_intervals[pos].Stop)
            {
                modified = true;
                m_intervals.RemoveAt(pos);
            }
            
            if (pos < m_intervals.Count )
            {                  
                if (item.Stop == m_intervals[pos].Stop )
                {
                    modified = true;
                    // At an equal stop, the single date survives when the item excludes it and the
                    // stored interval includes it. If the next interval starts at that date, it
                    // takes the date by becoming start-inclusive rather than storing a separate
                    // [t, t]. Otherwise the interval shrinks to [t, t].
                    if ( !item.IsStopIncluded && m_intervals[pos].IsStopIncluded )
                    {
                        //range contains a point interval
                        if ( pos + 1 < m_intervals.Count )
                        {                              
                            if (m_intervals[pos + 1].Start == item.Stop)
                            {
                                m_intervals.RemoveAt(pos);
                                m_intervals[pos] = new TimeInterval(m_intervals[pos].Start, m_intervals[pos].Stop, true, m_intervals[pos].IsStopIncluded);
                                return modified;
                            }
                        }

                        m_intervals[pos] = new TimeInterval(item.Stop, item.Stop, true, true);
                    }
                    else
                    {
                        m_intervals.RemoveAt(pos);
                    }


                }
            }

            if (pos < m_intervals.Count )
            {
                // An interval that starts before item.Stop, or at it with both sides including it,
                // loses its head. Its new start takes the inverse of the item's stop inclusion.
                if (item.Stop > m_intervals[pos].Start || (item.IsStopIncluded && m_intervals[pos].IsStartIncluded && item.Stop == m_intervals[pos].Start ))
                {
                    modified = true;
                    m_intervals[pos] = new TimeInterval(item.Stop, m_intervals[pos].Stop, !item.IsStopIncluded, m_intervals[pos].IsStopIncluded);
                }
            }

            return modified;
        }

        /// <summary>
        /// Removes a specified collection from this collection, performing a set difference.  Note that
        /// removing an interval from an interval could split the interval.
        /// </summary>
        /// <param name="collection">The collection to remove. </param>
        /// <returns>True if any part of the collection was successfully removed, otherwise false.</returns>
        public bool RemoveLeavingEndpoints(TimeIntervalCollection collection)
        {
            //sandcastle_begin
            bool removed = false;
            foreach (TimeInterval interval in collection)
            {
                // Same accumulation as Remove(TimeIntervalCollection): every interval is processed
                // and any success is kept.
                removed = RemoveLeavingEndpoints(interval) ? true : removed;
            }
            return removed;
            //sandcastle_end
        }

        /// <summary>
        /// Removes a specified time interval from this collection, performing a set difference.   Note that
        /// removing an interval from an interval could split the interval.
        /// </summary>
        /// <param name="item">The interval to subtract. </param>
        /// <returns>True if any part of the interval was successfully removed, otherwise false.</returns>
        public bool RemoveLeavingEndpoints(TimeInterval item)
        {
            //sandcastle_begin
            TimeInterval modified = new TimeInterval(item.Start, item.Stop, false, false);
            // Removing the open version keeps both endpoints. Example: taking [3, 5] from [0, 10]
            // this way leaves [0, 3] and [5, 10].
            return Remove(modified);
            //sandcastle_end
        }

        /// <summary>
        /// Returns a new interval which will be the complement of this collection within the supplied dates.
        /// </summary>
        /// <param name="startDate">The start date to get the complement within.</param>
        /// <param name="endDate">The stop date to get the complement within.</param>
        /// <returns>A new collection which will be the complement of this collection within the supplied dates.</returns>
        public TimeIntervalCollection Complement(JulianDate startDate, JulianDate endDate)
        {
            //sandcastle_begin
            TimeIntervalCollection complement = new TimeIntervalCollection();
            // stopIncluded becomes the inclusion of endDate in the final gap. Example: with [2, 4]
            // stored, Complement(0, 10) gives [0, 2) and (4, 10].
            bool stopIncluded = true;
            // A non-negative index means startDate lies inside that interval; otherwise ~index is
            // the first interval starting after it.
            int index = IndexOf(startDate);
            JulianDate previous = startDate;
            bool startInclusive;
            bool previousInclusive;
            TimeInterval interval;
            if (index < 0)
            {
                index = ~index;
                
                //if we are past the end of this collection
                if (index >= m_intervals.Count)
                {
                    // Nothing is stored at or after startDate, so the whole span is the
                    // complement.
                    return new TimeIntervalCollection(new TimeInterval(startDate, endDate));
                }
                if (index == 0 || m_intervals[index - 1].Stop < startDate ||
                    (m_intervals[index - 1].Stop.Equals(startDate) && !m_intervals[index - 1].IsStopIncluded))
                {
                    startInclusive = true;
                }
                else
                {
                    startInclusive = false;
                }
                previousInclusive = true;
            }
            else
            {
                startInclusive = m_intervals[index].Start.Equals(startDate) && !m_intervals[index].IsStartIncluded;
                // When startDate lies inside an interval, no gap precedes it; the first pass only
                // records where that interval stops.
                previousInclusive = startInclusive;
            }            

            //for rest of collection
            while (index < m_intervals.Count)
            {
                ////interval to evaluate
                interval = m_intervals[index];
                JulianDate temp;

                //if this interval starts after the designated ending interval, quit
                if (previousInclusive)
                {
                    // Each gap runs from the previous stop to this start, with inclusion inverted
                    // from its neighbours. Add drops it if it comes out empty.
                    temp = interval.Start;
                    if (temp >= endDate)
                    {
                        stopIncluded = !(temp.Equals(endDate) && interval.IsStartIncluded);
                        break;
                    }

                    //if there is a gap, add it                        
                    complement.Add(new TimeInterval(previous, temp, startInclusive, !interval.IsStartIncluded));
                }

                //shift to past the end of this interval            
                previous = interval.Stop;
                // From here on every interval gets a gap before it.
                previousInclusive = true;
                startInclusive = !m_intervals[index].IsStopIncluded;

                //if this interval ended after the desired ending interval, quit
                if (previous > endDate || (!startInclusive && previous.Equals(endDate)))
                {
                    // Once an interval covers endDate, nothing of the span remains beyond it.
                    return complement;
                }
                
                ++index;
            }

            //add final interval            
            complement.Add(new TimeInterval(previous, endDate, startInclusive, stopIncluded));
            return complement;
            //sandcastle_end
        }

        /// <summary>
        /// Returns this object converted to the specified time standard.
        /// </summary>
        /// <returns>
        /// This object converted to the specified time standard.
        /// </returns>
        /// <param name="timeStandard">The time standard.</param>
        public TimeIntervalCollection ToTimeStandard(TimeStandard timeStandard)
        {
            //sandcastle_begin
            return new TimeIntervalCollection(this, timeStandard);
            //sandcastle_end
        }

        /// <summary>
        /// Gets an enumerator for this object.
        /// </summary>
        /// <returns>
        /// The newly constructed enumerator.
        /// </returns>
        public IEnumerator<TimeInterval> GetEnumerator()
        {
            return m_intervals.GetEnumerator();
        }
        #endregion  

        #region Duration

        /// <summary>
        /// Adds the durations of all the intervals in this collection together and returns resultant duration.
        /// </summary>
        /// <returns>The sum of the durations of all the intervals in this collection.</returns>
        public Duration ToDuration()
        {           
            Duration total = new Duration();
            foreach (TimeInterval interval in m_intervals)
            {
                // An empty collection returns the default-constructed Duration.
                total = total.Add(interval.ToDuration());
            }
            return total;
        }

        #endregion

        #region Equality

        /// <summary>
        /// Determines whether the specified <see cref="TimeIntervalCollection"/> is
        /// equ/identical/equivalent to this instance.
        /// </summary>
        /// <param name="other">The other intervals to compare.</param>
        /// <returns>true if the objects are equal</returns>
        /// <seealso cref="System.IEquatable{T}.Equals(T)"/>
        public bool Equals(TimeIntervalCollection other)
        {
            // Equal sets compare equal element by element because Add keeps intervals sorted,
            // merged and non-empty.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (IsEmpty && other.IsEmpty)
            {
                return true;
            }
            
            if (Count == other.Count)
            {
                for(int i = 0; i < Count; ++i)
                {
                    if (!this[i].Equals(other[i]))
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
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        /// <seealso cref="System.Object.GetHashCode"/>
        public override int GetHashCode()
        {
            if (Count > 0)
            {
                // XOR of interval hashes; collections that are Equals hold the same intervals and
                // so get the same value. An empty collection hashes to 0.
                int hashCode = m_intervals[0].GetHashCode();
                for (int i = 1; i < Count; ++i)
                {
                    hashCode = hashCode ^ m_intervals[i].GetHashCode();
                }
                return hashCode;
            }
            return 0;
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The other intervals to compare.</param>
        /// <returns>true if the objects are equal</returns>
        /// <seealso cref="System.Object.Equals(System.Object)"/>
        public override bool Equals(object obj)
        {
            TimeIntervalCollection other = obj as TimeIntervalCollection;

            return ((!object.ReferenceEquals(other, null)) && Equals(other));
        }




        /// <summary>
        /// Determines whether the specified <see cref="TimeIntervalCollection"/> is
        /// is equal to this instance.
        /// </summary>
        /// <param name="left">The first date to compare.</param>
        /// <param name="right">The second date to compare.</param>
        /// <returns>
        /// true if the left is equal to right; otherwise, false.
        /// </returns>
        /// <remarks>
        /// If left is null and right is not null then
        /// left is not equal to right. If left is null
        /// and right is null, then they are equal.
        /// </remarks>
        public static bool operator ==(TimeIntervalCollection left, TimeIntervalCollection right)
        {
            if (object.ReferenceEquals(left, null))
            {
                return object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TimeIntervalCollection"/> is
        /// is different from this instance.
        /// </summary>
        /// <param name="left">The first date to compare.</param>
        /// <param name="right">The second date to compare.</param>
        /// <returns>
        /// true if the left is not equal to right; otherwise, false.
        /// </returns>
        /// <remarks>
        /// If left is null and right is not null then
        /// left is not equal to right. If left is null
        /// and right is null, then they are equal.
        /// </remarks>
        public static bool operator !=(TimeIntervalCollection left, TimeIntervalCollection right)
        {
            if (object.ReferenceEquals(left, null))
            {
                return !object.ReferenceEquals(right, null);
            }
            return !left.Equals(right);
        }


        /// <summary>
        /// Determines whether the specified <see cref="TimeIntervalCollection"/> is
        /// equal/identical/equivalent to this instance to within a small tolerance.
        /// </summary>
        /// <param name="other">The other intervals to compare.</param>
        /// <param name="epsilon">The epsilon to use for comparison with others.</param>
        /// <returns>true if the objects are equal.</returns>        
        public bool EqualsEpsilon(TimeIntervalCollection other, double epsilon)
        {
            // Goes through the overloaded ==, which is true here only when other is null.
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
                for (int i = 0; i < Count; ++i)
                {
                    if (!this[i].EqualsEpsilon(other[i], epsilon))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        #endregion

        #region AddData

        /// <summary>
        /// Adds arbitrary data to each <see cref="TimeInterval">time interval</see> in this collection and returns a new 
        /// <see cref="TimeIntervalCollection{T}"/> containing this data with the exact same time intervals as this collection.
        /// </summary>
        /// <typeparam name="T">The type of the data being added. </typeparam>
        /// <param name="data">The data to be added to each time interval in this collection. </param>
        /// <returns>A copy of this time interval collection containing the supplied data.</returns>
        public TimeIntervalCollection<T> AddData<T>(T data)
        {
            return new TimeIntervalCollection<T>(this, data);
        }
        #endregion  

        #region IList<TimeInterval> Members

        /// <summary>
        /// IList.Insert implementation
        /// </summary>
        /// <param name="index">insertion index</param>
        /// <param name="item">time interval to insert</param>
        void IList<TimeInterval>.Insert(int index, TimeInterval item)
        {
            // The index is ignored; the item lands wherever Add places it to keep the order.
            Add(item);
        }

        /// <summary>
        /// Gets or sets the value at the specified index.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// This is always thrown when the value is set.
        /// </exception>
        [CSToJavaExclude]
        TimeInterval IList<TimeInterval>.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }

        }
        #endregion
        #region ICollection<TimeInterval> Members

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        [CSToJavaExclude]
        bool ICollection<TimeInterval>.IsReadOnly
        {
            get { return IsFrozen; }
        }
        #endregion

        #endregion

        #region Private Members

        /// <summary>
        /// Used when searching for a date, because the date is converted into a TimeInterval before being stored
        /// we need a comparer that only performs the comparision between start dates.
        /// </summary>
        private class TimeIntervalStartDateComparer : IComparer<TimeInterval>
        {
            /// <summary>
            /// Performs a comparison of two objects of the same type and returns a value indicating whether one 
            /// object is less than, equal to, or greater than the other.
            /// </summary>
            /// <param name="x">The first object to compare.</param>
            /// <param name="y">The second object to compare.</param>
            /// <returns>
            /// A signed integer that indicates the relative values of x and y, as shown in the following table.Value Meaning 
            /// Less than zero x is less than y.
            /// Zero x equals y.
            /// Greater than zero x is greater than y.
            /// </returns>
            public int Compare(TimeInterval x, TimeInterval y)
            {
                // Only starts are compared, so on a hit BinarySearch may return any interval
                // sharing that start; callers re-check inclusion flags.
                return x.Start.CompareTo(y.Start);
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so these two instances are built while
        /// s_timeIntervalStartDateComparer is still null. This works only because adding to an
        /// empty collection takes the append branch and never searches. If construction ever
        /// reached BinarySearch here, List&lt;T&gt; would get a null comparer and use the default
        /// comparer instead of comparing starts.
        /// </summary>
        private static readonly TimeIntervalCollection s_empty = CreateEmpty();
        private static readonly TimeIntervalCollection s_infinite = CreateInfinite();

        private static readonly TimeIntervalStartDateComparer s_timeIntervalStartDateComparer =
            new TimeIntervalStartDateComparer();

        #endregion

        private static TimeIntervalCollection CreateEmpty()
        {
            TimeIntervalCollection retVal = new TimeIntervalCollection();
            retVal.Freeze();
            return retVal;
        }

        private static TimeIntervalCollection CreateInfinite()
        {
            TimeIntervalCollection retVal = new TimeIntervalCollection(new TimeInterval(JulianDate.MinValue, JulianDate.MaxValue));
            retVal.Freeze();
            return retVal;
        }
    }
}
