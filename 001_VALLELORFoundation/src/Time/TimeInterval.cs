using System;
using System.Globalization;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// A closed or half-open interval from one <see cref="JulianDate"/> to 
    /// another.  When comparing TimeIntervals for order or equality, closed
    /// intervals are considered less than half-open intervals of the same
    /// magnitude.
    /// </summary>
    public sealed class TimeInterval : IEquatable<TimeInterval>
    {
        private readonly JulianDate m_start;
        private readonly JulianDate m_stop;
        private readonly TimeIntervalCharacteristics m_characteristics;

        /// <summary>
        /// Zero length with both ends excluded, so the constructor marks it empty. Equals treats
        /// any two empty intervals as equal, so this instance equals every other empty interval
        /// whatever its dates.
        /// </summary>
        private static readonly TimeInterval s_empty =
            new TimeInterval(new JulianDate(0.0), new JulianDate(0.0), false, false);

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
            // The flags record exclusion, not inclusion, so an interval built as Closed reports
            // both ends included. The Empty bit does not affect this result.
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
        /// Gets a <see cref="TimeInterval"/> that represents an empty, zero-length interval.  
        /// This is returned when the intersection of two intervals is empty because the input intervals 
        /// do not overlap.
        /// </summary>
        /// <value>
        /// A <see cref="TimeInterval"/> that represents an empty, zero-length interval.
        /// </value>
        public static TimeInterval Empty
        {
            get { return s_empty; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval"/> class whose start and end values
        /// are both included.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        public TimeInterval(JulianDate start, JulianDate stop)
            : this(start, stop, true, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval"/> class.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        /// <param name="isStartIncluded">if set to true, the start of the interval is included.</param>
        /// <param name="isStopIncluded">if set to true, the end of the interval is included.</param>
        public TimeInterval(JulianDate start, JulianDate stop, bool isStartIncluded, bool isStopIncluded)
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

            // Positive when stop is later than start, zero when the two dates are equal.
            int comparison = stop.CompareTo(start);

            // The TimeInterval is empty for a few reasons
            //     1. End is smaller than the start of the interval
            //     2. The interval is half-open and contains zero length.
            if ((comparison < 0) || ((comparison == 0) && (m_characteristics != TimeIntervalCharacteristics.Closed)))
            {
                // The Empty bit is added alongside the others, so an empty interval keeps its
                // dates and inclusion flags.
                m_characteristics |= TimeIntervalCharacteristics.Empty;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeInterval"/> class.
        /// </summary>
        /// <param name="start">The start of the interval.</param>
        /// <param name="stop">The stop of the interval.</param>
        /// <param name="characteristics">The characteristics.</param>
        private TimeInterval(JulianDate start, JulianDate stop, TimeIntervalCharacteristics characteristics)
        {
            // Copies the characteristics verbatim, including the Empty bit, without re-running the
            // emptiness test.
            m_start = start;
            m_stop = stop;
            m_characteristics = characteristics;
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
        /// <returns>A new <see cref="TimeInterval"/> that is identical to this interval, but is represented in the specified <paramref name="timeStandard"/>.</returns>
        public TimeInterval ToTimeStandard(TimeStandard timeStandard)
        {
            // Standards are matched by reference. The instance is immutable, so returning it
            // unchanged serves in place of a copy.
            if (ReferenceEquals(m_start.Standard, timeStandard) && ReferenceEquals(m_stop.Standard, timeStandard))
            {
                return this;
            }

            // The private constructor keeps the inclusion and Empty bits as they were rather than
            // re-deriving them from the converted dates.
            return new TimeInterval(m_start.ToTimeStandard(timeStandard), m_stop.ToTimeStandard(timeStandard), m_characteristics);
        }

        /// <summary>
        /// Returns the <see cref="TimeInterval"/> that represents the intersection of the specified <paramref name="other"/> 
        /// interval.  It returns <see cref="Empty"/> if the specified interval is <c>null</c>,
        /// or if there is no intersection.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval"/> to intersect with this interval.</param>
        /// <returns>The intersection of this <see cref="TimeInterval"/> with <paramref name="other"/>.</returns>
        public TimeInterval Intersect(TimeInterval other)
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
            // Taken when other starts inside this interval, at or after m_start and at or before
            // m_stop; the result begins at otherStart. IsEmpty of either operand is not tested, so
            // an empty result comes only from the constructor's checks.
            if (otherStart >= m_start && m_stop >= otherStart)
            {
                // When the starts differ only other's flag counts, because otherStart lies after
                // this interval's start. When they coincide both must include it. Example: [0, 10]
                // with (5, 15] gives an excluded start at 5; (0, 10] with [0, 5] gives an excluded
                // start at 0.
                isStart = (otherStart != m_start && other.IsStartIncluded) || (IsStartIncluded && other.IsStartIncluded);
                // If both include their stop, the result includes its stop whichever stop ends it;
                // the branches below add the remaining cases.
                isEnd = IsStopIncluded && other.IsStopIncluded;
                if (m_stop >= otherStop)
                {
                    // The result ends at otherStop. If that is strictly before m_stop only other's
                    // flag matters; if the stops coincide both must include it.
                    isEnd |= otherStop != m_stop && other.IsStopIncluded;
                    // Intervals that only touch at an excluded endpoint collapse here: [0, 5] with
                    // (5, 10] yields (5, 5], which the constructor marks empty.
                    return new TimeInterval(otherStart, otherStop, isStart, isEnd);
                }
                else
                {
                    // m_stop is earlier than otherStop, so the result ends at m_stop and this
                    // interval's flag alone decides.
                    isEnd |= IsStopIncluded;
                    return new TimeInterval(otherStart, m_stop, isStart, isEnd);
                }
            }

            // Second case:   <--    new    -->
            //                         <--  other  -->
            if (otherStart <= m_start && m_start <= otherStop)
            {
                // When the starts differ only this interval's flag counts; when they coincide both
                // must include the start.
                isStart = (otherStart != m_start && IsStartIncluded) || (IsStartIncluded && other.IsStartIncluded);
                isEnd = IsStopIncluded && other.IsStopIncluded;
                if (m_stop >= otherStop)
                {
                    isEnd |= otherStop != m_stop && other.IsStopIncluded;
                    return new TimeInterval(m_start, otherStop, isStart, isEnd);
                }
                else
                {
                    // other ends after this interval, so the result spans exactly this interval's
                    // dates.
                    isEnd |= IsStopIncluded;
                    return new TimeInterval(m_start, m_stop, isStart, isEnd);
                }
            }

            // No intersection
            return Empty;
        }

        /// <summary>
        /// Adds a specified <paramref name="other"/> time interval to this time interval to produce a 
        /// <see cref="TimeIntervalCollection"/>.  This function returns a <see cref="TimeIntervalCollection"/>
        /// with this interval as the only element, if <paramref name="other"/> is null.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval"/> to add.</param>
        /// <returns>A <see cref="TimeIntervalCollection"/> that represents the union of this interval with <paramref name="other"/>.</returns>
        public TimeIntervalCollection Add(TimeInterval other)
        {
            // A collection initializer calls the collection's Add for each element, so any merging
            // of overlapping intervals follows TimeIntervalCollection's own rules. This interval
            // is always added first.
            TimeIntervalCollection result = new TimeIntervalCollection() { this };

            if (other != null)
            {
                result.Add(other);
            }

            return result;
        }

        /// <summary>
        /// Adds a specified <paramref name="intervalList"/> to this time interval to produce a 
        /// <see cref="TimeIntervalCollection"/>.
        /// </summary>
        /// <param name="intervalList">The <see cref="TimeIntervalCollection"/> to add.</param>
        /// <returns>A <see cref="TimeIntervalCollection"/> that represents the union of this interval with <paramref name="intervalList"/>.</returns>
        public TimeIntervalCollection Add(TimeIntervalCollection intervalList)
        {
            // Adds this interval, then the whole collection, through the collection's Add
            // overloads.
            return new TimeIntervalCollection() { this, intervalList };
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

            // Negative when date is after start. A date equal to an endpoint is settled by that
            // endpoint's flag alone, before the general test.
            int startComparison = m_start.CompareTo(date);
            if (startComparison == 0)
            {
                // date is the same as m_start, check if m_start is included in the time interval.
                return IsStartIncluded;
            }

            int stopComparison = date.CompareTo(m_stop);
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
        /// <typeparam name="T">The generic data parameter.</typeparam>
        /// <param name="data">The generic data value.</param>
        /// <returns>A new <see cref="TimeInterval{TData}"/> with start and stop times equal to this time 
        /// interval with the specified data.</returns>
        public TimeInterval<T> AddData<T>(T data)
        {
            // Rebuilt through the public constructor, which re-derives the Empty bit from the same
            // dates and flags, so emptiness carries over.
            return new TimeInterval<T>(m_start, m_stop, data, IsStartIncluded, IsStopIncluded);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="other"/> <see cref="TimeInterval"/> is equal to this interval by performing a close equality
        /// comparison on the start and stop times of the two time intervals.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval"/> to compare to this this interval.</param>
        /// <param name="epsilon">The tolerance to use in the comparison, as a fraction of the max of the absolute
        /// values of this and <paramref name="other"/>.</param>
        /// <returns><c>true</c> if the specified <paramref name="other"/> has the same start, stop and characteristics as this
        /// interval to within the specified tolerance; otherwise, <c>false</c>.</returns>
        public bool EqualsEpsilon(TimeInterval other, double epsilon)
        {
            if (other != null)
            {
                // Any two empty intervals compare equal regardless of their dates, matching
                // Equals.
                if (IsEmpty && other.IsEmpty)
                {
                    return true;
                }
                if (m_start.EqualsEpsilon(other.m_start, epsilon))
                {
                    if (m_stop.EqualsEpsilon(other.m_stop, epsilon))
                    {
                        // The Empty bit is part of the characteristics, so an empty interval never
                        // matches a non-empty one even when their dates are close.
                        if (m_characteristics == other.m_characteristics)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="TimeInterval"/> is equal to this interval.
        /// </summary>
        /// <param name="other">The <see cref="TimeInterval"/> to compare to this this interval.</param>
        /// <returns><c>true</c> if the specified <paramref name="other"/> has the same start, stop and characteristics as this interval; otherwise, <c>false</c>.</returns>
        public bool Equals(TimeInterval other)
        {
            if (!ReferenceEquals(null, other))
            {
                // Comparing an instance with itself returns before any field is read.
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                if (IsEmpty && other.IsEmpty)
                {
                    return true;
                }
                // Exact comparison of the dates; EqualsEpsilon tolerates small differences.
                if (m_start.Equals(other.m_start))
                {
                    if (m_stop.Equals(other.m_stop))
                    {
                        if (m_characteristics == other.m_characteristics)
                        {
                            return true;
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
            return Equals(obj as TimeInterval);
        }

        /// <summary>
        /// Returns a <see cref="System.String">String</see> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String">String</see> that represents this instance.</returns>
        public override string ToString()
        {
            // Square brackets mark included ends and parentheses excluded ones, e.g. "[a, b)" for
            // a start-included, stop-excluded interval. Empty intervals still print their dates.
            char startChar = IsStartIncluded ? '[' : '(';
            char endChar = IsStopIncluded ? ']' : ')';

            // Formatting uses the current culture, so the text depends on the thread's culture
            // settings.
            return string.Format(CultureInfo.CurrentCulture, "{0}{1}, {2}{3}",
                startChar, m_start, m_stop, endChar);
        }

        /// <summary>
        /// Returns the combined hash of the start, end and characteristics, or zero for an empty interval.
        /// </summary>
        /// <returns>The combined hash of start, end and characteristics, or zero for an empty interval.</returns>
        public override int GetHashCode()
        {
            if (IsEmpty)
            {
                return 0;
            }
            return m_start.GetHashCode() ^ m_stop.GetHashCode() ^ m_characteristics.GetHashCode();
        }

        /// <summary>
        /// Implements the equality operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>True if both values are equal; otherwise, false.</returns>
        public static bool operator ==(TimeInterval left, TimeInterval right)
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
        public static bool operator !=(TimeInterval left, TimeInterval right)
        {
            return !(left == right);
        }
    }
}
