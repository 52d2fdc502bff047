using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Describes a leap second with its <see cref="JulianDate"/> and its total offset from UTC.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct LeapSecond : IEquatable<LeapSecond>
    {
        #region Fields

        private readonly JulianDate m_date;

        private readonly double m_totalTaiOffsetFromUtc;

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the leap second <see cref="JulianDate"/>.
        /// </summary>
        public JulianDate Date
        {
            get { return m_date; }
        }

        /// <summary>
        /// Gets the total offset amount in seconds from UTC.
        /// </summary>
        public double TotalTaiOffsetFromUtc
        {
            get { return m_totalTaiOffsetFromUtc; }
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="date">The leap second date.</param>
        /// <param name="totalTaiOffsetFromUtc">The total offset amount in seconds from UTC.</param>
        public LeapSecond(double date, double totalTaiOffsetFromUtc)
            : this(new JulianDate(date, TimeStandard.CoordinatedUniversalTime), totalTaiOffsetFromUtc)
        {
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="date">The leap second date.</param>
        /// <param name="totalTaiOffsetFromUtc">The total offset amount in seconds from UTC.</param>
        public LeapSecond(JulianDate date, double totalTaiOffsetFromUtc)
        {
            // Only Day and SecondsOfDay are copied and relabelled as UTC; no time-standard
            // conversion happens. A TAI date passed in is therefore searched as if its values were
            // UTC, which GetTaiMinusUtc corrects afterwards.
            m_date = new JulianDate(date.Day, date.SecondsOfDay, TimeStandard.CoordinatedUniversalTime);
            m_totalTaiOffsetFromUtc = totalTaiOffsetFromUtc;
        }

        /// <summary>
        /// Determines whether this <see cref="LeapSecond"/> instance is equal to another (<c>true</c>) or not (<c>false</c>).
        /// </summary>
        /// <param name="other">The other leap second object to compare.</param>
        /// <returns>Whether this instance is equal to another (<c>true</c>) or not (<c>false</c>).</returns>
        public bool Equals(LeapSecond other)
        {
            // Offsets compare with exact double equality.
            return Date.IsIdentical(other.Date) && TotalTaiOffsetFromUtc == other.TotalTaiOffsetFromUtc;
        }

        /// <summary>
        /// Determines whether this <see cref="LeapSecond"/> instance is equal to another (<c>true</c>) or not (<c>false</c>).
        /// </summary>
        /// <param name="obj">The other leap second object to compare.</param>
        /// <returns>Whether this <see cref="LeapSecond"/> instance is equal to another (<c>true</c>) or not (<c>false</c>).</returns>
        /// <seealso cref="Equals(LeapSecond)"/>
        public override bool Equals(object obj)
        {
            return obj is LeapSecond && Equals((LeapSecond)obj);
        }

        /// <summary>
        /// Returns the string representation of this instance, formatted with the current culture.
        /// </summary>
        /// <returns>The string representation of this instance.</returns>
        /// <seealso cref="Object.ToString()"/>
        public override string ToString()
        {
            //sandcastle_begin
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}, {1}", Date, TotalTaiOffsetFromUtc);
            //sandcastle_end
        }

        /// <summary>
        /// Returns the hash code for this <see cref="LeapSecond"/> instance.
        /// </summary>
        /// <returns>The hash code for this <see cref="LeapSecond"/> instance.</returns>
        public override int GetHashCode()
        {
            return Date.GetHashCode() ^ TotalTaiOffsetFromUtc.GetHashCode();
        }

        /// <summary>
        /// Determines whether two <see cref="LeapSecond"/> instances are equal.
        /// </summary>
        /// <param name="left">One instance to compare.</param>
        /// <param name="right">Another instance to compare.</param>
        /// <returns>Whether the left is equal to right (<c>true</c>) or not (<c>false</c>).</returns>
        /// <seealso cref="Equals(LeapSecond)"/>
        /// <seealso cref="Object.Equals(Object)"/>
        public static bool operator ==(LeapSecond left, LeapSecond right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two <see cref="LeapSecond"/> instances are not equal.
        /// </summary>
        /// <param name="left">One instance to compare.</param>
        /// <param name="right">Another instance to compare.</param>
        /// <returns>Whether the left is not equal to right (<c>true</c>) or not (<c>false</c>).</returns>
        /// <seealso cref="Equals(LeapSecond)"/>
        /// <seealso cref="Object.Equals(Object)"/>
        public static bool operator !=(LeapSecond left, LeapSecond right)
        {
            return !left.Equals(right);
        }

        #endregion
    }

    /// <summary>
    /// Contains information about leap seconds.
    /// </summary>
    public class LeapSecondsFacet : CalculationContextFacet
    {
        #region Fields

        private static readonly CompareLeapSecondDate s_compareLeapSecondDate = new CompareLeapSecondDate();

        private static readonly int s_facetID = CalculationContext.GetNextFacetId();

        private List<LeapSecond> m_leapSeconds;

        #endregion

        #region Public Members

        /// <summary>
        /// Gets whether this facet is thread safe.
        /// </summary>
        /// <seealso cref="CalculationContextFacet.IsThreadSafe"/>
        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a list of <see cref="LeapSecond">leap seconds</see>.
        /// </summary>
        public ReadOnlyCollection<LeapSecond> LeapSecondList
        {
            // Callers get a read-only wrapper over the live list. The shown members fill the list
            // only in constructors, and IsThreadSafe reports true.
            get { return m_leapSeconds.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the <see cref="LeapSecondsFacet"/> object from the current <see cref="CalculationContext"/>.  If one
        /// does not exist, a new isntance will be created in the context and returned.
        /// </summary>
        /// <returns>
        /// The <see cref="LeapSecondsFacet"/> object from the current <see cref="CalculationContext"/>.
        /// </returns>
        public static LeapSecondsFacet GetFromContext()
        {
            // The first request in the current context creates and registers a facet holding the
            // built-in table.
            CalculationContextFacet context = CalculationContext.Instance.GetFacet(s_facetID);

            if (context == null)
            {
                LeapSecondsFacet leapSecondsFacet = new LeapSecondsFacet();
                CalculationContext.Instance.AddFacet(s_facetID, leapSecondsFacet);
                return leapSecondsFacet;
            }

            return (LeapSecondsFacet)context;
        }

        /// <summary>
        /// Sets this object as a facet in the current <see cref="CalculationContext"/>.
        /// </summary>
        /// <seealso cref="CalculationContextFacet.UseInCurrentContext()"/>
        public override void UseInCurrentContext()
        {
            CalculationContext.Instance.AddFacet(s_facetID, this);
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public LeapSecondsFacet()
        {
            bool useDefault = true;
            // Any failure while reading the environment falls back to the built-in table.
            try
            {
                // See if an environment variable has been set to override the default leap seconds list.
                string envVariable = System.Environment.GetEnvironmentVariable("STK_COMPONENTS_NO_DEFAULT_LEAP_SECONDS");
                // Any value other than "0", "false" or "no" (case-insensitive) disables the
                // built-in table. m_leapSeconds then stays null and every lookup throws
                // InvalidOperationException.
                if (envVariable != null && !envVariable.Equals("0", StringComparison.InvariantCultureIgnoreCase) && 
                    !envVariable.Equals("false", StringComparison.InvariantCultureIgnoreCase) && 
                    !envVariable.Equals("no", StringComparison.InvariantCultureIgnoreCase))
                {
                    useDefault = false;
                }
            }
            catch
            {
               // ignored
            }

            if (useDefault)
            {
                // Entries must stay in ascending date order, because this list is searched with
                // BinarySearch and, unlike the IEnumerable constructor, is never sorted. Each
                // offset is the running total, one more than the entry before it.
                m_leapSeconds = new List<LeapSecond>();
                m_leapSeconds.Add(new LeapSecond(2441317.5, 10.0));
                m_leapSeconds.Add(new LeapSecond(2441499.5, 11.0));
                m_leapSeconds.Add(new LeapSecond(2441683.5, 12.0));
                m_leapSeconds.Add(new LeapSecond(2442048.5, 13.0));
                m_leapSeconds.Add(new LeapSecond(2442413.5, 14.0));
                m_leapSeconds.Add(new LeapSecond(2442778.5, 15.0));
                m_leapSeconds.Add(new LeapSecond(2443144.5, 16.0));
                m_leapSeconds.Add(new LeapSecond(2443509.5, 17.0));
                m_leapSeconds.Add(new LeapSecond(2443874.5, 18.0));
                m_leapSeconds.Add(new LeapSecond(2444239.5, 19.0));
                m_leapSeconds.Add(new LeapSecond(2444786.5, 20.0));
                m_leapSeconds.Add(new LeapSecond(2445151.5, 21.0));
                m_leapSeconds.Add(new LeapSecond(2445516.5, 22.0));
                m_leapSeconds.Add(new LeapSecond(2446247.5, 23.0));
                m_leapSeconds.Add(new LeapSecond(2447161.5, 24.0));
                m_leapSeconds.Add(new LeapSecond(2447892.5, 25.0));
                m_leapSeconds.Add(new LeapSecond(2448257.5, 26.0));
                m_leapSeconds.Add(new LeapSecond(2448804.5, 27.0));
                m_leapSeconds.Add(new LeapSecond(2449169.5, 28.0));
                m_leapSeconds.Add(new LeapSecond(2449534.5, 29.0));
                m_leapSeconds.Add(new LeapSecond(2450083.5, 30.0));
                m_leapSeconds.Add(new LeapSecond(2450630.5, 31.0));
                m_leapSeconds.Add(new LeapSecond(2451179.5, 32.0));
                m_leapSeconds.Add(new LeapSecond(2453736.5, 33.0));
                m_leapSeconds.Add(new LeapSecond(2454832.5, 34.0));
                m_leapSeconds.Add(new LeapSecond(2456109.5, 35.0));
            }
        }


        #region Copy

        /// <summary>
        /// Initializes a new instance of the <see cref="LeapSecondsFacet" /> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to initialize this new
        /// instance.</param>
        /// <param name="context">The context of the copy operation.  This class will use the context to
        /// ensure that references to other objects are updated when copying a set of composite objects.</param>
        protected LeapSecondsFacet(LeapSecondsFacet existingInstance, CopyContext context) : base(existingInstance, context)
        {
            m_leapSeconds = context.UpdateReference(existingInstance.m_leapSeconds);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">The context of the copy operation.  This class will use the context to
        /// ensure that references to other objects are updated when copying a set of composite objects.</param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new LeapSecondsFacet(this, context);
        }
        #endregion

        /// <summary>
        /// Constructs a new instance from a list of leapSeconds.
        /// </summary>
        /// <param name="leapSeconds">The list of <see cref="LeapSecond">leap seconds</see>.</param>
        public LeapSecondsFacet(IEnumerable<LeapSecond> leapSeconds)
        {
            m_leapSeconds = new List<LeapSecond>(leapSeconds);
            // Sorting by date is required for BinarySearch. Offsets are not checked, and entries
            // with equal dates are all kept in unspecified order, since List.Sort is unstable. A
            // null argument throws from the List constructor.
            m_leapSeconds.Sort(s_compareLeapSecondDate);
        }

        /// <summary>
        /// Gets the amount of seconds that the specified date is offset from UTC.
        /// </summary>
        /// <param name="date">The date for which to calculate ∆AT.  Note that ∆AT isn't defined for dates
        /// in <see cref="TimeStandard.CoordinatedUniversalTime"/> prior to 1/1/1972.  Prior to that date, atomic time 
        /// is the same as UTC and ∆AT will be zero.</param>
        /// <returns>The difference (in seconds) between AT and UTC (∆AT).</returns>
        /// <remarks>
        /// Since July 1, 1972, the accumulated offset is chosen such that the difference between 
        /// TAI and UTC is within 0.1 second of the difference between UT1 and UTC.
        /// </remarks>
        public double GetTaiMinusUtc(JulianDate date)
        {
            if (m_leapSeconds == null)
            {
                throw new InvalidOperationException(CoreLocalization.LeapSecondsNotDefined);
            }

            LeapSecond leapSecond;

            // Convert to whichever of UTC or TAI is fewer conversion steps away; the resulting
            // standard decides whether the TAI adjustment below applies.
            if (TimeStandardConverter.GetConversionDistance(date.Standard, TimeStandard.CoordinatedUniversalTime) >
                TimeStandardConverter.GetConversionDistance(date.Standard, TimeStandard.InternationalAtomicTime))
            {
                date = date.ToTimeStandard(TimeStandard.InternationalAtomicTime);
                leapSecond = new LeapSecond(date, 0);
            }
            else
            {
                date = date.ToTimeStandard(TimeStandard.CoordinatedUniversalTime);
                leapSecond = new LeapSecond(date, 0);
            }

            int index = m_leapSeconds.BinarySearch(leapSecond, s_compareLeapSecondDate);
            if (index < 0)
            {
                // A miss yields the last entry dated at or before the date, or -1 when the date
                // precedes the first entry.
                index = ~index;
                --index;
            }

            if (date.Standard == TimeStandard.InternationalAtomicTime)
            {
                // Table dates are UTC instants, and the same instant reads offset seconds later in
                // TAI. Example: an entry at day D, 0 s UTC with offset 11 (previous 10) is D, 11 s
                // TAI, so a TAI date of D, 5 s still uses offset 10.
                JulianDate atTimeOfLeapSeconds = GetDateForIndex(index);
                JulianDate atTimeOfconversion = new JulianDate(atTimeOfLeapSeconds.Day, atTimeOfLeapSeconds.SecondsOfDay,
                              TimeStandard.InternationalAtomicTime);
                atTimeOfconversion = atTimeOfconversion + Duration.FromSeconds(GetOffsetForIndex(index));

                if (date < atTimeOfconversion)
                {
                    index--;
                }
            }

            // Negative indices, including -2 after the step back above, get the fallback offset
            // from GetOffsetForIndex.
            return GetOffsetForIndex(index);
        }

        internal JulianDate ConvertTaiToUtc(JulianDate date)
        {
            JulianDate result;
            if (TryConvertTaiToUtc(date, out result))
            {
                return result;
            }
            throw new ArgumentOutOfRangeException(CoreLocalization.CannotRepresentLeapSecondAsUTCJulianDate);
        }

        internal bool TryConvertTaiToUtc(JulianDate date, out JulianDate result)
        {
            if (m_leapSeconds == null)
            {
                throw new InvalidOperationException(CoreLocalization.LeapSecondsNotDefined);
            }

            // The date is treated as TAI and searched as if it were UTC, so near a leap second the
            // entry found can be one too late.
            LeapSecond leapSecond = new LeapSecond(date, 0);

            int index = m_leapSeconds.BinarySearch(leapSecond, s_compareLeapSecondDate);
            if (index < 0)
            {
                index = ~index;
                --index;
            }

            //Note that index can be -1 if the date being searched for occurs prior to
            //the earliest leap second date.

            //These two check if the date provided was a leap second date.  If it is,
            //then the correct leap second to use is index - 1.
            if (index >= 0)
            {
                double prevOffset = GetOffsetForIndex(index);
                JulianDate prevDate = GetDateForIndex(index);
                if (date.Day == prevDate.Day)
                {
                    double totalSeconds = date.SecondsOfDay - prevDate.SecondsOfDay;
                    // Seconds since the entry time on the same day decide the case. Example with
                    // offset 11 after 10: TAI D, 20 s gives UTC D, 9 s. TAI D, 10.5 s lies in [10,
                    // 11), the inserted second itself, which has no UTC JulianDate and returns
                    // false. TAI D, 9.5 s falls before it and uses offset 10.
                    if (totalSeconds >= prevOffset - 1 && totalSeconds < prevOffset)
                    {
                        // On failure result is MinValue, so callers must check the return value;
                        // ConvertTaiToUtc turns false into ArgumentOutOfRangeException.
                        result = JulianDate.MinValue;
                        return false;
                    }
                    if (totalSeconds < prevOffset)
                    {
                        index--;
                    }
                }
            }

            result = new JulianDate(date.Day, date.SecondsOfDay - GetOffsetForIndex(index), TimeStandard.CoordinatedUniversalTime);

            return true;
        }

        private JulianDate GetDateForIndex(int index)
        {
            if (index < 0)
            {
                // Day 0 lies before every table date, so index -1 compares as the earliest.
                return new JulianDate(0, 0, TimeStandard.CoordinatedUniversalTime);
            }
            return m_leapSeconds[index].Date;
        }

        private double GetOffsetForIndex(int index)
        {
            if (index < 0)
            {
                // Same value as the earliest built-in entry's offset; every negative index gets
                // it.
                return 10.0;
            }
            return m_leapSeconds[index].TotalTaiOffsetFromUtc;
        }

        /// <summary>
        /// Determines whether a leap second occurs on the specified date.
        /// </summary>
        /// <param name="julianDayNumber">A Julian day number.</param>
        /// <returns>Whether a leap second occurs during the specified date, using the Coordinated Universal Time time standard.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if leap seconds are not defined by this facet.
        /// </exception>
        public bool DoesDayHaveLeapSecond(int julianDayNumber)
        {
            if (m_leapSeconds == null)
            {
                throw new InvalidOperationException(CoreLocalization.LeapSecondsNotDefined);
            }

            // Matches only an entry whose date equals exactly this day at 43200 s UTC.
            // BinarySearch needs equality, so an entry at any other second of that day is not
            // found.
            LeapSecond leapSecond =
                new LeapSecond(new JulianDate(julianDayNumber, 43200.0, TimeStandard.CoordinatedUniversalTime), 0);
            int index = m_leapSeconds.BinarySearch(leapSecond, s_compareLeapSecondDate);
            return (index >= 0);
        }


        #endregion 

        /// <summary>
        /// Compare two leap seconds by their date.
        /// </summary>
        private class CompareLeapSecondDate : IComparer<LeapSecond>
        {
            /// <summary>
            /// Performs a comparison of two leap seconds and determines which was
            /// first by using their date.
            /// </summary>
            /// <param name="x">The first leap second to compare.</param>
            /// <param name="y">The second leap second to compare.</param>
            /// <returns>
            /// A signed integer that indicates the relative values of x.Date
            /// and y.Date, as shown in the following table.
            /// Less than zero -- x.Date is less than y.Date.
            /// Zero -- x.Date is the same as y.Date.
            /// Greater than zero -- x.Date is greater than y.Date.
            /// </returns>
            public int Compare(LeapSecond x, LeapSecond y)
            {
                // Only dates are compared, so entries with equal dates and different offsets tie.
                return x.Date.CompareTo(y.Date);
            }
        }
    }
}
