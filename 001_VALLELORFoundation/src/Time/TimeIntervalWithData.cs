using System;
using System.Collections.Generic;
using System.Globalization;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// This is a simple class which models a closed or half-open interval from one <see cref="JulianDate"/> to 
    /// another.  When comparing these objects for order or equality, closed intervals are considered 
    /// less than half-open intervals of the same magnitude.
    /// </summary>
    /// <typeparam name="T">The generic data type token that holds some information associated with the time interval.</typeparam>
    public sealed class TimeInterval<T> : IEquatable<TimeInterval<T>>
    {
        private readonly JulianDate m_start;
        private readonly JulianDate m_stop;
        private readonly TimeIntervalCharacteristics m_characteristics;
        private readonly T m_data;

        /// <summary>
        /// The default equality comparer used for the data of the intervals.
        /// </summary>
        [CSToJavaShareAmongAllGenericInstantiations]
        public static readonly IEqualityComparer<T> DefaultComparer =
            EqualityComparer<T>.Default;

        /// <summary>
        /// Created once per closed type, so AcceptLeft returns the same delegate instance on every
        /// call.
        /// </summary>
        [CSToJavaShareAmongAllGenericInstantiations]
        private static readonly MergeTimeIntervalDataCallback<T> s_acceptLeft = CreateAcceptLeft();

        /// <summary>
        /// Returns its first argument. IntersectMergingData passes this interval's data first, so
        /// "left" means the instance the method is called on.
        /// </summary>
        private static MergeTimeIntervalDataCallback<T> CreateAcceptLeft()
        {
            return delegate(T x, T y)
            {
                return x;
            };
        }

        [CSToJavaShareAmongAllGenericInstantiations]
        private static readonly MergeTimeIntervalDataCallback<T> s_acceptRight = CreateAcceptRight();

        /// <summary>
        /// Returns its second argument, which IntersectMergingData fills with the other interval's
        /// data.
        /// </summary>
        private static MergeTimeIntervalDataCallback<T> CreateAcceptRight()
        {
            return delegate(T x, T y)
            {
                return y;
            };
        }

        /// <summary>
        /// Gets the start of the interval.
        /// </summary>
        /// <value>
        /// The start of the interval.
        /// </value>
        public JulianDate Start
        {
            get { return m_start; }
        }

        /// <summary>
        /// Gets the stop of the interval.
        /// </summary>
        /// <value>
        /// The stop of the interval.
        /// </value>
        public JulianDate Stop
        {
            get { return m_stop; }
        }

        /// <summary>
        /// Gets a value indicating whether the start of the interval is included.
        /// </summary>
        /// <value>
        /// True if the start of the interval is included; otherwise, false.
        /// </value>
        public bool IsStartIncluded
        {
            get { return (m_characteristics & TimeIntervalCharacteristics.StartExcluded) == 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the end of the interval is included.
        /// </summary>
        /// <value>
        /// True if the end of the interval is included; otherwise, false.
        /// </value>
        public bool IsStopIncluded
        {
            get { return (m_characteristics & TimeIntervalCharacteristics.StopExcluded) == 0; }
        }

        /// <summary>
        /// Gets the data associated with this <see cref="TimeInterval{T}"/>.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public T Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// Gets a value indicating whether this interval represents an empty interval.
        /// </summary>
        /// <value>
        /// True if this interval represents an empty interval; otherwise, false.
        /// </value>
        public bool IsEmpty
        {
            get { return (m_characteristics & TimeIntervalCharacteristics.Empty) != 0; }
        }

        /// <summary>
        /// Gets a merge callback to use when intersecting, where the data
        /// for the new interval should always come from the left interval.
        /// </summary>
        /// <value>
        /// A <see cref="MergeTimeIntervalDataCallback{T}"/> instance.
        /// </value>
        public static MergeTimeIntervalDataCallback<T> AcceptLeft
        {
            get { return s_acceptLeft; }
        }

        /// <summary>
        /// Gets a merge callback to use when intersecting, where the data
        /// for the new interval should always come from the right interval.
        /// </summary>
        /// <value>
        /// A <see cref="MergeTimeIntervalDataCallback{T}"/> instance.
        /// </value>
        public static MergeTimeIntervalDataCallback<T> AcceptRight
        {
            get { return s_acceptRight; }
        }

        [CSToJavaShareAmongAllGenericInstantiations]
        private static readonly TimeInterval<T> s_empty = CreateEmpty();

        [CSToJavaUseNullForDefaultGenericTypeValue("T")]
        private static TimeInterval<T> CreateEmpty()
        {
            // Both ends excluded at zero length, so the constructor marks it empty; its data is
            // default(T). Empty intervals are equal regardless of data, so it equals every empty
            // interval.
            return new TimeInterval<T>(new JulianDate(0.0), new JulianDate(0.0), default(T), false, false);
        }

        /// <summary>
        /// Gets a <see cref="TimeInterval"/> that represents an empty, zero-length interval.  
        /// This is returned when a function's arguments are <c>null</c>, or when the intersection of two intervals is empty because the input intervals 
        /// do not overlap.
        /// </summary>
        /// <value>
        /// A <see cref="TimeInterval{T}"/> that represents an empty, zero-length interval.
        /// </value>
        public static TimeInterval<T> Empty
        {
            get { return s_empty; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval{T}"/> class whose has start and stop 
        /// dates that are both included.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        [CSToJavaUseNullForDefaultGenericTypeValue("T")]
        public TimeInterval(JulianDate start, JulianDate stop)
            : this(start, stop, default(T), true, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval{T}"/> class whose has start and stop 
        /// dates that are both included.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        /// <param name="data">The data.</param>
        public TimeInterval(JulianDate start, JulianDate stop, T data)
            : this(start, stop, data, true, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval{T}"/> class without any associated data.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        /// <param name="isStartIncluded">if set to true, the start of the interval is included.</param>
        /// <param name="isStopIncluded">if set to true, the end of the interval is included.</param>
        [CSToJavaUseNullForDefaultGenericTypeValue("T")]
        public TimeInterval(JulianDate start, JulianDate stop, bool isStartIncluded, bool isStopIncluded)
            : this(start, stop, default(T), isStartIncluded, isStopIncluded)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval{T}"/> class.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        /// <param name="data">Information associated with this interval.</param>
        /// <param name="isStartIncluded">if set to true, the start of the interval is included.</param>
        /// <param name="isStopIncluded">if set to true, the end of the interval is included.</param>
        public TimeInterval(JulianDate start, JulianDate stop, T data, bool isStartIncluded, bool isStopIncluded)
        {
            m_start = start;
            m_stop = stop;

            // Start from Closed and add exclusion bits. The emptiness test below compares against
            // Closed, so it must run after both bits are set.
            m_characteristics = TimeIntervalCharacteristics.Closed;

            if (!isStartIncluded)
            {
                m_characteristics |= TimeIntervalCharacteristics.StartExcluded;
            }

            if (!isStopIncluded)
            {
                m_characteristics |= TimeIntervalCharacteristics.StopExcluded;
            }

            // Data is stored as given, null included, and plays no part in the emptiness test.
            m_data = data;

            int comparison = stop.CompareTo(start);

            // The TimeInterval is empty for a few reasons
            //     1. End is smaller than the start of the interval
            //     2. The interval is half-open and contains zero length.
            if ((comparison < 0) || ((comparison == 0) && (m_characteristics != TimeIntervalCharacteristics.Closed)))
            {
                // The Empty bit is added alongside the others, so an empty interval keeps its
                // dates, flags and data.
                m_characteristics |= TimeIntervalCharacteristics.Empty; //Use a flag for fast empty testing.
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval{T}"/> class.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        /// <param name="characteristics">The characteristics.</param>
        /// <param name="data">The data.</param>
        private TimeInterval(JulianDate start, JulianDate stop, TimeIntervalCharacteristics characteristics, T data)
        {
            // Copies the characteristics verbatim, including the Empty bit, without re-deriving
            // them; ToTimeStandard and ChangeData rely on this to carry the flags unchanged.
            m_start = start;
            m_stop = stop;
            m_characteristics = characteristics;
            m_data = data;
        }

        /// <summary>
        /// Returns the duration of this time interval
        /// </summary>
        /// <returns>The duration from start to stop of the interval.</returns>
        public Duration ToDuration()
        {
            // IsEmpty is not consulted, so an empty interval still reports stop minus start.
            return m_stop - m_start;
        }

        /// <summary>
        /// Converts this TimeInterval to a new time standard.
        /// </summary>
        /// <param name="timeStandard">The new time standard for the returned TimeInterval.</param>
        /// <returns>A new <see cref="TimeInterval{T}"/> that is identical to this interval, but is represented in the specified <paramref name="timeStandard"/>.</returns>
        public TimeInterval<T> ToTimeStandard(TimeStandard timeStandard)
        {
            // Standards are matched by reference. The instance is immutable, so returning it
            // unchanged serves in place of a copy.
            if (ReferenceEquals(m_start.Standard, timeStandard) && ReferenceEquals(m_stop.Standard, timeStandard))
            {
                return this;
            }

            return new TimeInterval<T>(m_start.ToTimeStandard(timeStandard), m_stop.ToTimeStandard(timeStandard), m_characteristics, m_data);
        }

        /// <summary>
        /// Returns the <see cref="TimeInterval"/> that represents the intersection of the specified <paramref name="other"/> 
        /// interval.  It returns <see cref="Empty"/> if the specified interval is <c>null</c>,
        /// or if there is no intersection.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval"/> to intersect with this interval.</param>
        /// <returns>The intersection of this <see cref="TimeInterval"/> with <paramref name="other"/>.</returns>
        public TimeInterval<T> Intersect(TimeInterval<T> other)
        {
            // With DefaultComparer, intervals whose data differs never intersect.
            return Intersect(other, DefaultComparer);
        }

        /// <summary>
        /// Returns the <see cref="TimeInterval{T}"/> that represents the intersection of the specified <paramref name="other"/> 
        /// interval.  It returns <see cref="Empty"/> if the specified interval is null,
        /// if there is no intersection or if the data elements do not match.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <param name="dataComparer">Comparer that determines if data elements of the intervals match.</param>
        /// <returns>The intersection of this <see cref="TimeInterval{T}"/> with <paramref name="other"/>.</returns>
        public TimeInterval<T> Intersect(TimeInterval<T> other, IEqualityComparer<T> dataComparer)
        {
            // Differing data makes the result empty even when the times overlap. Once other is
            // non-null, a null dataComparer throws NullReferenceException here.
            if (other == null || !dataComparer.Equals(m_data, other.m_data))
            {
                return Empty;
            }

            // The null callback keeps this interval's data. Under a custom comparer the two data
            // values may be equal yet distinct, and this instance's value wins.
            return IntersectMergingData(other, null);
        }

        /// <summary>
        /// Returns the <see cref="TimeInterval{T}"/> that represents the intersection of the specified <paramref name="other"/> 
        /// interval.  It returns <see cref="Empty"/> if the specified interval is <c>null</c>,
        /// or if there is no intersection.
        /// </summary>
        /// <param name="other">The interval to intersect with this interval.</param>
        /// <returns>The intersection of this <see cref="TimeInterval{T}"/> with <paramref name="other"/>.</returns>
        [CSToJavaUseNullForDefaultGenericTypeValue("T")]
        public TimeInterval<T> Intersect(TimeInterval other)
        {
            if (other == null)
            {
                return Empty;
            }

            // The plain interval gets default(T) data. The null callback below keeps this
            // interval's data, so that default never reaches the result.
            TimeInterval<T> otherIntervalWithData = other.AddData(default(T));

            return IntersectMergingData(otherIntervalWithData, null);
        }

        /// <summary>
        /// Returns the <see cref="TimeInterval{T}"/> that represents the intersection of the specified <paramref name="other"/> 
        /// interval.  It returns <see cref="Empty"/> if the specified interval is <c>null</c>
        /// or if there is no intersection.
        /// </summary>
        /// <param name="other">The interval to intersect with this interval.</param>
        /// <param name="mergeCallback">
        /// A callback used to resolve the data items of the two intervals to a single data element
        /// of the resulting interval.  Pass <c>null</c> to use the data element of this <see cref="TimeInterval"/>
        /// </param>
        /// <returns>The intersection of this <see cref="TimeInterval{T}"/> with <paramref name="other"/>.</returns>
        public TimeInterval<T> IntersectMergingData(TimeInterval<T> other, MergeTimeIntervalDataCallback<T> mergeCallback)
        {
            if (other == null)
            {
                return Empty;
            }

            JulianDate otherStart = other.m_start;
            JulianDate otherStop = other.m_stop;

            // First case:    <--    new    -->
            //             <--  other  -->
            bool isStart;
            bool isEnd;
            T data;
            // Taken when other starts inside this interval; the result begins at otherStart.
            // IsEmpty of either operand is not tested, so an empty result comes only from the
            // constructor's checks.
            if (otherStart >= m_start && m_stop >= otherStart)
            {
                // When the starts differ only other's flag counts; when they coincide both must
                // include it. Example: [0, 10] with (5, 15] gives an excluded start at 5.
                isStart = (otherStart != m_start && other.IsStartIncluded) || (IsStartIncluded && other.IsStartIncluded);
                isEnd = IsStopIncluded && other.IsStopIncluded;
                // The callback runs once the times overlap, before the end flags are known, so it
                // is also called for touching intervals whose result turns out empty. This
                // interval's data is always the first argument.
                data = ((mergeCallback != null) ? mergeCallback(m_data, other.m_data) : m_data);
                if (m_stop >= otherStop)
                {
                    // If otherStop is strictly before m_stop only other's flag matters; if the
                    // stops coincide both must include it.
                    isEnd |= (otherStop != m_stop && other.IsStopIncluded);
                    // Touching at an excluded endpoint collapses here: [0, 5] with (5, 10] yields
                    // (5, 5], marked empty by the constructor yet still carrying the merged data.
                    return new TimeInterval<T>(otherStart, otherStop, data, isStart, isEnd);
                }
                else
                {
                    // m_stop is earlier than otherStop, so the result ends at m_stop and this
                    // interval's flag alone decides.
                    isEnd |= IsStopIncluded;
                    return new TimeInterval<T>(otherStart, m_stop, data, isStart, isEnd);
                }
            }

            // Second case:   <--    new    -->
            //                         <--  other  -->
            if (otherStart <= m_start && m_start <= otherStop)
            {
                // When the starts differ only this interval's flag counts; when they coincide both
                // must include the start.
                isStart = (!otherStart.Equals(m_start) && IsStartIncluded) || (IsStartIncluded && other.IsStartIncluded);
                isEnd = IsStopIncluded && other.IsStopIncluded;
                // Same argument order as the first case: this interval's data first, other's
                // second.
                data = ((mergeCallback != null) ? mergeCallback(m_data, other.m_data) : m_data);
                if (m_stop >= otherStop)
                {
                    isEnd |= (!otherStop.Equals(m_stop) && other.IsStopIncluded);
                    return new TimeInterval<T>(m_start, otherStop, data, isStart, isEnd);
                }
                else
                {
                    // other ends after this interval, so the result spans exactly this interval's
                    // dates.
                    isEnd |= IsStopIncluded;
                    return new TimeInterval<T>(m_start, m_stop, data, isStart, isEnd);
                }
            }

            // No intersection
            return Empty;
        }

        /// <summary>
        /// Adds a specified <paramref name="other"/> time interval to this time interval to produce a 
        /// <see cref="TimeIntervalCollection{T}"/>.  This function returns a <see cref="TimeIntervalCollection{T}"/>
        /// with this interval as the only element, if <paramref name="other"/> is null.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval{T}"/> to add.</param>
        /// <returns>A <see cref="TimeIntervalCollection{T}"/> that represents the union of this interval with <paramref name="other"/>.</returns>
        public TimeIntervalCollection<T> Add(TimeInterval<T> other)
        {
            // A collection initializer calls the collection's Add for each element, so any merging
            // of overlapping intervals or data follows TimeIntervalCollection's own rules. This
            // interval is always added first.
            TimeIntervalCollection<T> result = new TimeIntervalCollection<T>() { this };

            if (other != null)
            {
                result.Add(other);
            }

            return result;
        }

        /// <summary>
        /// Adds a specified <paramref name="intervalList"/> to this time interval to produce a 
        /// <see cref="TimeIntervalCollection{T}"/>.
        /// </summary>
        /// <param name="intervalList">The <see cref="TimeIntervalCollection{T}"/> to add.</param>
        /// <returns>A <see cref="TimeIntervalCollection{T}"/> that represents the union of this interval with <paramref name="intervalList"/>.</returns>
        public TimeIntervalCollection<T> Add(TimeIntervalCollection<T> intervalList)
        {
            // Adds this interval, then the whole collection, through the collection's Add
            // overloads.
            return new TimeIntervalCollection<T>() { this, intervalList };
        }

        /// <summary>
        /// Determines whether this time interval contains the specified date.
        /// </summary>
        /// <param name="date">The date to check for inclusion.</param>
        /// <returns><c>true</c> if the date is within this time interval; otherwise, <c>false</c>.</returns>
        public bool Contains(JulianDate date)
        {
            // Must come first: a reversed interval with included ends would otherwise return true
            // for a date equal to its start or stop.
            if (IsEmpty)
            {
                return false;
            }

            int startComparison, stopComparison;
            // Negative when date is after start. A date equal to an endpoint is settled by that
            // endpoint's flag alone.
            startComparison = m_start.CompareTo(date);
            if (startComparison == 0)
            {
                // date is the same as m_start, check if m_start is included in the time interval.
                return IsStartIncluded;
            }

            stopComparison = date.CompareTo(m_stop);
            if (stopComparison == 0)
            {
                // date is the same as m_stop, check if m_stop is included in the time interval.
                return IsStopIncluded;
            }

            // date is after the start of the interval and before the end of the interval
            return startComparison < 0 && stopComparison < 0;
        }

        /// <summary>
        /// Creates a new instance of <see cref="TimeInterval{TData}"/> associated with the specified data and
        /// whose start and stop date is equal to this time interval.
        /// </summary>
        /// <typeparam name="TNew">The generic data parameter of the new interval.</typeparam>
        /// <param name="newData">The generic data value.</param>
        /// <returns>A new <see cref="TimeInterval{TData}"/> with start and stop times equal to this time 
        /// interval with the specified data.</returns>
        public TimeInterval<TNew> ChangeData<TNew>(TNew newData)
        {
            // Keeps the characteristics verbatim, including the Empty bit; only the data and its
            // type change.
            return new TimeInterval<TNew>(m_start, m_stop, m_characteristics, newData);
        }

        /// <summary>
        /// Creates a new instance of <see cref="TimeInterval"/> with the same start and stop dates as this
        /// time interval, but with no data.
        /// </summary>
        /// <returns>A new <see cref="TimeInterval"/> with start and stop times equal to this time 
        /// interval with no data.</returns>
        public TimeInterval RemoveData()
        {
            // The data is dropped. The public constructor re-derives the Empty bit from the same
            // dates and flags, so emptiness carries over.
            return new TimeInterval(m_start, m_stop, IsStartIncluded, IsStopIncluded);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="other"/> <see cref="TimeInterval"/> is equal to this interval by performing a close equality
        /// comparison on the start and stop times of the two time intervals.  The data elements of the two
        /// time intervals are compared using an appropriate <see cref="EqualityComparer{T}"/> for the type <c>T</c>.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval{T}"/> to compare to this this interval.</param>
        /// <param name="epsilon">The tolerance to use in the comparison, as a fraction of the max of the absolute
        /// values of this and <paramref name="other"/>.</param>
        /// <returns><c>true</c> if the specified <paramref name="other"/> has the same start, stop, characteristics
        /// and data as this interval to within the specified tolerance; otherwise, <c>false</c>.</returns>
        public bool EqualsEpsilon(TimeInterval<T> other, double epsilon)
        {
            // Data equality follows DefaultComparer; the epsilon applies only to the dates.
            return EqualsEpsilon(other, epsilon, DefaultComparer);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="other"/> <see cref="TimeInterval{T}"/> is equal to this interval by performing a close equality
        /// comparison on the start and stop times of the two time intervals.  The data elements of the two
        /// time intervals are compared using the specified <paramref name="dataComparer"/>.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval{T}"/> to compare to this this interval.</param>
        /// <param name="epsilon">The tolerance to use in the comparison, as a fraction of the max of the absolute
        /// values of this and <paramref name="other"/>.</param>
        /// <param name="dataComparer">The data comparer.</param>
        /// <returns><c>true</c> if the specified <paramref name="other"/> has the same start, stop, characteristics
        /// and data as this interval to within the specified tolerance; otherwise, <c>false</c>.</returns>
        public bool EqualsEpsilon(TimeInterval<T> other, double epsilon, IEqualityComparer<T> dataComparer)
        {
            if (other != null)
            {
                // Any two empty intervals compare equal regardless of their dates and data.
                if (IsEmpty && other.IsEmpty)
                {
                    return true;
                }
                if (m_start.EqualsEpsilon(other.m_start, epsilon))
                {
                    if (m_stop.EqualsEpsilon(other.m_stop, epsilon))
                    {
                        // Data must match exactly under the comparer. Once both dates match, a
                        // null dataComparer throws NullReferenceException here.
                        if (dataComparer.Equals(m_data, other.m_data))
                        {
                            // The Empty bit is part of the characteristics, so an empty interval
                            // never matches a non-empty one with close dates and equal data.
                            if (m_characteristics == other.m_characteristics)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="TimeInterval{T}"/> is equal to this interval by performing
        /// an equality comparison on the start and stop times of the two time intervals.  The data elements of
        /// the two time intervals are also compared using an appropriate comparer.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval{T}"/> to compare to this this interval.</param>
        /// <returns><c>true</c> if the specified <paramref name="other"/> has the same start, stop, characteristics,
        /// and data as this interval; otherwise, <c>false</c>.</returns>
        public bool Equals(TimeInterval<T> other)
        {
            return EqualsWithComparer(other, DefaultComparer);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="other"/> <see cref="TimeInterval{T}"/> is
        /// equal to this interval by performing an equality comparison on the start and stop times of the two
        /// time intervals.  The data elements of the two time intervals are compared using the specified <paramref name="dataComparer"/>.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval{T}"/> to compare to this this interval.</param>
        /// <param name="dataComparer">An equality comparer to use for the data portion of the time intervals.</param>
        /// <returns><c>true</c> if the specified <paramref name="other"/> has the same start, stop, 
        /// characteristics, and data as this interval; otherwise, <c>false</c>.</returns>
        public bool Equals(TimeInterval<T> other, IEqualityComparer<T> dataComparer)
        {
            return EqualsWithComparer(other, dataComparer);
        }

        /// <summary>
        /// Internal implementation of Equals.
        /// </summary>
        /// <param name="other">The time interval to compare to this one.</param>
        /// <param name="dataComparer">The data comparer.</param>
        /// <returns>True if the time intervals are equal; otherwise, false.</returns>
        private bool EqualsWithComparer(TimeInterval<T> other, IEqualityComparer<T> dataComparer)
        {
            if (!ReferenceEquals(null, other))
            {
                // Comparing an instance with itself returns before the comparer is used.
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                // Empty intervals are equal regardless of dates or data, so Empty equals every
                // empty interval.
                if (IsEmpty && other.IsEmpty)
                {
                    return true;
                }
                // Exact comparison of the dates; EqualsEpsilon tolerates small differences.
                if (m_start.Equals(other.m_start))
                {
                    if (m_stop.Equals(other.m_stop))
                    {
                        if (dataComparer.Equals(m_data, other.m_data))
                        {
                            if (m_characteristics == other.m_characteristics)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object">Object</see> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object">Object</see> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <paramref name="obj"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, including TimeInterval<T> with a
            // different T and the non-generic TimeInterval, so those are never equal.
            return Equals(obj as TimeInterval<T>);
        }

        /// <summary>
        /// Returns a <see cref="System.String">String</see> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String">String</see> that represents this instance.</returns>
        public override string ToString()
        {
            // Square brackets mark included ends and parentheses excluded ones. Data follows " - "
            // using its own ToString; null data prints as nothing.
            char startChar = IsStartIncluded ? '[' : '(';
            char endChar = IsStopIncluded ? ']' : ')';

            return string.Format(CultureInfo.CurrentCulture, "{0}{1}, {2}{3} - {4}",
                startChar, m_start, m_stop, endChar, m_data);
        }

        /// <summary>
        /// Returns the combined hash of the start, end, characteristics, and data.
        /// </summary>
        /// <returns>The combined hash of start, end, characteristics, and data.</returns>
        public override int GetHashCode()
        {
            // All empty intervals are equal, so they share one hash.
            if (IsEmpty)
            {
                return 0;
            }

            int dataHash;
            // Null data contributes 0 instead of being dereferenced. The data's own GetHashCode is
            // used, not DefaultComparer.
            if (m_data != null)
            {
                dataHash = m_data.GetHashCode();
            }
            else
            {
                dataHash = 0;
            }

            return m_start.GetHashCode() ^ m_stop.GetHashCode() ^ dataHash ^ m_characteristics.GetHashCode();
        }

        /// <summary>
        /// Implements the equality operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>True if both values are equal; otherwise, false.</returns>
        public static bool operator ==(TimeInterval<T> left, TimeInterval<T> right)
        {
            // Two nulls or the same instance are equal; a null left with a non-null right is
            // unequal; otherwise Equals handles a null right.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        /// <summary>
        /// Implements the inequality operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>True if the values are not equal; otherwise, false.</returns>
        public static bool operator !=(TimeInterval<T> left, TimeInterval<T> right)
        {
            return !(left == right);
        }
    }
}
