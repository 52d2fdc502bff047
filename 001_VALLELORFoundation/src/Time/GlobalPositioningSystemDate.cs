using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Represents a date and time using the Global Positioning System (GPS) time standard.
    /// This date can be expressed in terms of its calendar date (GregorianDate),
    /// the week of the date, the seconds of the week, the number of weeks since the last rollover,
    /// or the number of times the week number has rolled over.
    /// </summary>
    /// <remarks>
    /// Seconds of day can have up to eight significant digits.
    /// </remarks>
    [CSToJavaExcludeBase("IComparable")]
    [CSToJavaImmutableValueType]
    public struct GlobalPositioningSystemDate : IComparable<GlobalPositioningSystemDate>, IComparable, IEquatable<GlobalPositioningSystemDate>
    {
        #region Constants

        private const int DaysPerWeek = 7;

        /// <summary>
        /// Ninety-six K points per day makes one K point span 86400 / 96 = 900 seconds.
        /// </summary>
        private const double KPointsPerDay = 96d;

        /// <summary>
        /// 57600 Z counts per day makes one Z count 86400 / 57600 = 1.5 seconds.
        /// </summary>
        private const long ZCountsPerDay = 57600L;

        /// <summary>
        /// The gps JDate epoch (1980-01-06 00:00)
        /// </summary>
        public static readonly JulianDate JulianDateOfEpoch = new JulianDate(new GregorianDate(1980, 1, 6), TimeStandard.GlobalPositioningSystemTime);

        /// <summary>
        /// Some legacy code defines the GPS week as 10 bits.  Many other codes use 14 bits,
        /// which is the actual definition of the GPS week.  This value can be updated to
        /// reflect the application needs.
        /// </summary>
        public static readonly int WeekWrapValue = 1024;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The week since the gps epoch
        /// </summary>
        private readonly int m_week;

        /// <summary>
        /// The day of the week.  0 = Sunday, 1 = Monday, etc.
        /// </summary>
        private readonly DayOfWeek m_dayOfWeek;

        /// <summary>
        /// The seconds of the day, between 0 and 86400
        /// </summary>
        private readonly double m_secondsOfDay;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the week since the GPS epoch.  This number is the number of weeks
        /// since the last rollover plus the
        /// RolloverCount times WeekWrapValue.
        /// </summary>
        public int Week => m_week;

        /// <summary>
        /// Gets the number of weeks since the last rollover value determined by
        /// WeekWrapValue.  For a WeekWrapValue of 1024, this number is between
        /// 0 and 1023.
        /// </summary>
        public int WeekSinceRollover => m_week % WeekWrapValue;

        /// <summary>
        /// Gets the number of times the week number has wrapped since the GPS epoch.
        /// For a WeekWrapValue of 1024, this number reports 2 after April 6th, 2019.
        /// NOTE: The first GPS rollover occurred on August 21st, 1999.
        /// </summary>
        public int RolloverCount => m_week / WeekWrapValue;

        /// <summary>
        /// Gets the day of the current week: 0 = Sunday, 1 = Monday, 2 = Tuesday, 3 = Wednesday
        /// 4 = Thursday, 5 = Friday, 6 = Saturday
        /// </summary>
        public DayOfWeek DayOfWeek => m_dayOfWeek;

        /// <summary>
        /// Gets the number of seconds of week since the last rollover counter, which is a
        /// floating point number between 0 and 604800.
        /// </summary>
        public double SecondsOfWeek => m_secondsOfDay + (int)m_dayOfWeek * TimeConstants.SecondsPerDay;

        /// <summary>
        /// Gets the number of seconds of the day, which is a floating point number
        /// between 0 and 86400.
        /// </summary>
        public double SecondsOfDay => m_secondsOfDay;

        /// <summary>
        /// Gets the total number of days since the GPS Epoch.
        /// </summary>
        public double TotalDays => m_week * 7d + (int)m_dayOfWeek + m_secondsOfDay / TimeConstants.SecondsPerDay;

        /// <summary>
        /// Gets the total number of days since last rollover value determined by
        /// WeekWrapValue.
        /// </summary>
        public double TotalDaysSinceRollover => WeekSinceRollover * 7d + (int)m_dayOfWeek + m_secondsOfDay / TimeConstants.SecondsPerDay;

        /// <summary>
        /// Gets the KPoints of the week - the number of 1/96 second measures of
        /// week since last rollover value determined by WeekWrapValue.
        /// <seealso cref="ZCounts" />
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods", Justification = "Ignore misleading warning")]
        public double KPoints => WeekSinceRollover * DaysPerWeek * KPointsPerDay + (int)DayOfWeek * KPointsPerDay + SecondsOfDay * KPointsPerDay / TimeConstants.SecondsPerDay;

        /// <summary>
        /// Gets the ZCounts of the week - the number of 1.5 second measures of
        /// week since last rollover value determined by WeekWrapValue.
        /// <seealso cref="KPoints" />
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods", Justification = "Ignore misleading warning")]
        public long ZCounts => WeekSinceRollover * DaysPerWeek * ZCountsPerDay + (int)DayOfWeek * ZCountsPerDay + (long)(SecondsOfDay * ZCountsPerDay / TimeConstants.SecondsPerDay);

        /// <summary>
        /// Gets the JulianDate of the most recent GPS rollover using WeekWrapValue.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods", Justification = "Ignore misleading warning")]
        public JulianDate RolloverDate
        {
            get
            {
                // Subtracting the in-cycle week leaves only whole cycles, which is RolloverCount *
                // WeekWrapValue. For week 2100 and a wrap of 1024, this is 2100 - 52 = 2048 weeks,
                // so the rollover date is 14336 days after the epoch.
                int weeksFromRollover = Week - WeekSinceRollover;
                return JulianDateOfEpoch + Duration.FromDays(weeksFromRollover * DaysPerWeek);
            }
        }
        
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructs a GPS date from a Gregorian Date in year, day of year, and hour, minute, and second
        /// </summary>
        /// <param name="year">Year -- any 4-digit year</param>
        /// <param name="dayOfYear">day of year (1 to 366), where 1 is the first day of the year</param>
        /// <param name="hour">hour (0 to 23)</param>
        /// <param name="minute">minutes (0 to 59)</param>
        /// <param name="second">seconds (0 to 59)</param>
        public GlobalPositioningSystemDate(int year, int dayOfYear, int hour, int minute, int second)
            : this(CreateJDFromYearDoy(year, dayOfYear, hour, minute, second))
        {
        }

        /// <summary>
        /// Constructs a GPS Date from a Julian Date in UTC
        /// </summary>
        /// <param name="date">Julian Date in UTC</param>
        public GlobalPositioningSystemDate(JulianDate date)
        {
            // Check lower Bound
            if (date < JulianDateOfEpoch)
            {
                // Dates before the epoch are rejected here, so the week, day of week and seconds
                // computed below are never negative.
                throw new ArgumentOutOfRangeException("date", string.Format(CultureInfo.CurrentCulture, CoreLocalization.TimeBeforeGpsEpoch,JulianDateOfEpoch.ToDateTime(TimeStandard.GlobalPositioningSystemTime).ToString(CultureInfo.CurrentCulture)));
            }

            // Compute time in weeks since epoch
            m_week = (date - JulianDateOfEpoch).Days / DaysPerWeek;

            // Compute time in duration since epoch
            JulianDate epochNearestDate = JulianDateOfEpoch + Duration.FromDays(m_week * DaysPerWeek);
            // Whole weeks were removed above, so this remainder is under seven days. The epoch is
            // a Sunday, so its whole days 0 to 6 line up with DayOfWeek.Sunday through Saturday.
            Duration duration = date - epochNearestDate;

            // Casting the DayOfWeek directly to the enum type will use 
            // the integer value of the duration days (which is the day of week)
            m_dayOfWeek = (DayOfWeek)duration.Days;
            // Only the part of the remainder within one day is kept here, because the whole days
            // went into the day of week.
            m_secondsOfDay = duration.Seconds;
        }

        /// <summary>
        /// Constructs a GPS Date from a System.DateTime
        /// </summary>
        /// <param name="date">DateTime</param>
        public GlobalPositioningSystemDate(DateTime date) : this(new JulianDate(date))
        {
        }

        /// <summary>
        /// Constructs a date from the total number of weeks since GPS Epoch and seconds
        /// of week.
        /// </summary>
        /// <param name="week">Number of weeks since GPS Epoch</param>
        /// <param name="secondsOfWeek">Total seconds of week since GPS Epoch</param>
        public GlobalPositioningSystemDate(int week, double secondsOfWeek)
        {
            // Do not check whether week is valid since this values can be huge and therefore
            // outside the date range assuming we are after Gps Epoch.
            var duration = new Duration(0, secondsOfWeek);

            // Only the whole days of the seconds count carry into the day and week. Seconds is
            // what is left within the day.
            int weekDays = duration.Days;
            double secondOfDay = duration.Seconds;

            // If we have more than 7 days in days, then let add this to the weeks and recompute the day of the week and second of day               
            if (weekDays >= DaysPerWeek)
            {
                // Carries whole weeks out of the day count. For secondsOfWeek 1,300,000 there are
                // 15 days and 4000 s, so the week grows by 2 and the day becomes 1 (Monday).
                week += weekDays / DaysPerWeek;
                weekDays = weekDays % DaysPerWeek;
            }

            m_week = week;
            m_dayOfWeek = (DayOfWeek)weekDays;
            m_secondsOfDay = secondOfDay;
        }

        /// <summary>
        /// Constructs a date from the total number of weeks since GPS Epoch and seconds
        /// of week.
        /// </summary>
        /// <param name="week">Number of weeks since GPS Epoch</param>
        /// <param name="dayOfWeek">Day of week</param>
        /// <param name="secondsOfDay">Total number of seconds of day since beginning of day.</param>
        public GlobalPositioningSystemDate(int week, DayOfWeek dayOfWeek, double secondsOfDay)
        {
            // Do not check whether week is valid since this values can be huge and therefore
            // outside the date range assuming we are after Gps Epoch.
            var duration = new Duration((int)dayOfWeek, secondsOfDay);

            // The day of week enters as whole days, so seconds of day beyond one day roll into the
            // next day and, past Saturday, into the next week. For example, Saturday (6) with
            // 90000 s becomes 7 days and 3600 s, which carries to Sunday of week + 1.
            int weekDays = duration.Days;
            secondsOfDay = duration.Seconds;

            // If we have more than 7 days in days, then let add this to the weeks and recompute the day of the week and second of day               
            if (weekDays >= DaysPerWeek)
            {
                week += weekDays / DaysPerWeek;
                weekDays = weekDays % DaysPerWeek;
            }

            m_week = week;
            m_dayOfWeek = (DayOfWeek)weekDays;
            m_secondsOfDay = secondsOfDay;
        }
        #endregion Constructors

        private static JulianDate CreateJDFromYearDoy(int year, int dayOfYear, int hour, int minute, int second)
        {
            // Day 366 is accepted for every year. In a non-leap year it lands on January 1 of the
            // following year.
            if (dayOfYear < 1 || dayOfYear > 366)
            {
                throw new ArgumentOutOfRangeException(CoreLocalization.DayOfYearOutOfRange);
            }
            // The DateTime constructor throws ArgumentOutOfRangeException for an hour, minute or
            // second outside its range, so a second of 60 cannot be passed.
            DateTime dt = new DateTime(year, 1, 1, hour, minute, second);
            // Adds dayOfYear - 1 because day 1 is January 1 itself.
            dt = dt.AddDays(dayOfYear - 1);
            // The calendar fields are read as GPS time.
            return new JulianDate(dt, TimeStandard.GlobalPositioningSystemTime);
        }

        /// <summary>
        /// Converts an instance of GPS Date to 
        /// an instance of Julian Date in Terrestrial Time.
        /// </summary>
        /// <returns>Julian Date</returns>
        public JulianDate ToJulianDate()
        {
            // The day count from the epoch is week * 7 + day of week. For example, week 1, Monday
            // is 8 days plus the seconds of day.
            return JulianDateOfEpoch + new Duration(m_week * DaysPerWeek + (int)m_dayOfWeek , m_secondsOfDay);
        }

        /// <summary>
        /// Converts an instance of GPS Date to an instance
        /// of System.DateTime.
        /// </summary>
        /// <returns>DateTime object</returns>
        public DateTime ToDateTime()
        {
            return ToJulianDate().ToDateTime(TimeStandard.GlobalPositioningSystemTime);
        }

        /// <summary>
        /// Returns a display string for this date
        /// </summary>
        /// <returns>Display string for this object.</returns>
        public override string ToString()
        {
            // Shows the rollover count, the week within the cycle and the seconds of week. Week
            // 2100, Monday, 3600 s gives "2:52:90000". The current culture sets the decimal
            // separator of the seconds.
            return string.Format(CultureInfo.CurrentCulture, "{0}:{1}:{2}", RolloverCount, WeekSinceRollover, SecondsOfWeek);
        }

        #region Equality members

        /// <summary>
        /// Returns true if this instance equals the other object
        /// </summary>
        /// <param name="other">instance of object to test for equality</param>
        /// <returns>true if equal</returns>
        public bool Equals(GlobalPositioningSystemDate other)
        {
            // Week and day must match exactly. Seconds of day match when they differ by less than
            // 1e-10 s.
            return m_week == other.m_week && m_dayOfWeek == other.m_dayOfWeek && (m_secondsOfDay - other.m_secondsOfDay) < 1E-10 && (m_secondsOfDay - other.m_secondsOfDay) > -1E-10;
        }

        /// <summary>
        /// Returns true if this instance equals the other object
        /// </summary>
        /// <param name="obj">instance of object to test for equality</param>
        /// <returns>true if equal</returns>
        public override bool Equals(object obj)
        {
            return obj is GlobalPositioningSystemDate && Equals((GlobalPositioningSystemDate)obj);
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        public static bool operator ==(GlobalPositioningSystemDate left, GlobalPositioningSystemDate right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        public static bool operator !=(GlobalPositioningSystemDate left, GlobalPositioningSystemDate right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Tests whether the difference between this date and the supplied date
        /// is smaller than the given epsilon.
        /// </summary>
        /// <param name="other">instance of Date to test</param>
        /// <param name="epsilon">Epsilon.</param>
        /// <returns>True if date is equal to this.</returns>
        public bool EqualsEpsilon(GlobalPositioningSystemDate other, double epsilon)
        {
            // Compares elapsed time through Julian dates, so unlike Equals it does not require the
            // same week and day fields.
            return System.Math.Abs(Subtract(other).TotalSeconds) < epsilon;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            // Combines the exact stored fields, including the raw seconds value.
            return m_week.GetHashCode() ^ m_dayOfWeek.GetHashCode() ^ m_secondsOfDay.GetHashCode();
        }
        #endregion

        #region IComparable<GlobalPositioningSystemDate> Members

        /// <summary>
        /// Compares two dates.
        /// </summary>
        /// <param name="other">Other instance</param>
        /// <returns>Returns a negative value if other occurs after this instance, 
        /// 0 if the times are equivalent, and a positive value if other occurs before
        /// this instance.</returns>
        public int CompareTo(GlobalPositioningSystemDate other)
        {
            // Orders by the instant the fields denote rather than field by field.
            return ToJulianDate().CompareTo(other.ToJulianDate());
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// IComparable
        /// </summary>
        /// <param name="obj">Other Object to compare with</param>
        /// <returns>Returns a positive number if obj occurs before this object or is null, 
        /// a value of zero if they are the same,
        /// and a negative number if obj occurs after this object.</returns>
        [CSToJavaExclude("The T in Comparable<T> in Java prevents having an Object overload.")]
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                // A null argument sorts before any date.
                return 1;
            }

            if (!(obj is GlobalPositioningSystemDate))
            {
                // Any non-null object that is not a GPS date is rejected rather than ordered.
                throw new ArgumentTypeInvalidException("obj");
            }

            return CompareTo((GlobalPositioningSystemDate)obj);
        }

        #endregion

        #region Comparison operators

        /// <summary>
        /// Returns true if the left hand side occurs before the right hand side
        /// </summary>
        /// <param name="left">first instance to check</param>
        /// <param name="right">second instance to check</param>
        /// <returns>true if left occurs before right.</returns>
        public static bool operator <(GlobalPositioningSystemDate left, GlobalPositioningSystemDate right)
        {
            return (left.CompareTo(right) < 0);
        }

        /// <summary>
        /// Returns true if the left hand side occurs after the right hand side
        /// </summary>
        /// <param name="left">first instance to check</param>
        /// <param name="right">second instance to check</param>
        /// <returns>true if the left occurs after the right.</returns>
        public static bool operator >(GlobalPositioningSystemDate left, GlobalPositioningSystemDate right)
        {
            return (left.CompareTo(right) > 0);
        }

        /// <summary>
        /// Returns true if the left hand side occurs before or at the same time as the right hand side
        /// </summary>
        /// <param name="left">first instance to check</param>
        /// <param name="right">second instance to check</param>
        /// <returns>true if the left occurs before right.</returns>
        public static bool operator <=(GlobalPositioningSystemDate left, GlobalPositioningSystemDate right)
        {
            return (left.CompareTo(right) <= 0);
        }
        /// <summary>
        /// Returns true if the left hand side occurs after or at the same time as the right hand side
        /// </summary>
        /// <param name="left">first instance to check</param>
        /// <param name="right">second instance to check</param>
        /// <returns>true if the left occurs after or at the same time as the right.</returns>
        public static bool operator >=(GlobalPositioningSystemDate left, GlobalPositioningSystemDate right)
        {
            return (left.CompareTo(right) >= 0);
        }
        #endregion

        #region Date Operations

        /// <summary>
        /// Returns the difference between this instance and the other, in seconds.
        /// </summary>
        /// <param name="other">Instance of GPS Date to compare to.</param>
        /// <returns>Difference in seconds</returns>
        public double SecondsDifference(GlobalPositioningSystemDate other)
        {
            return ToJulianDate().SecondsDifference(other.ToJulianDate());
        }

        /// <summary>
        /// Returns the difference between this instance and the other, in minutes.
        /// </summary>
        /// <param name="other">Instance of GPS Date to compare to.</param>
        /// <returns>Difference in minutes</returns>
        public double MinutesDifference(GlobalPositioningSystemDate other)
        {
            return ToJulianDate().MinutesDifference(other.ToJulianDate());
        }

        /// <summary>
        /// Adds a duration to the date instance and returns a new date.
        /// </summary>
        /// <param name="duration">Instance of duration to add</param>
        /// <returns>A new instance of a date that has been incremented by the duration.</returns>
        public GlobalPositioningSystemDate Add(Duration duration)
        {
            // The sum is rebuilt through the Julian-date constructor. That re-splits it into week,
            // day and seconds, and throws if the result falls before the epoch.
            return new GlobalPositioningSystemDate(ToJulianDate().Add(duration));
        }

        /// <summary>
        /// Returns the duration between two instances of Dates.
        /// </summary>
        /// <param name="subtrahend">Instance to compare</param>
        /// <returns>Instance of duration.</returns>
        public Duration Subtract(GlobalPositioningSystemDate subtrahend)
        {
            return ToJulianDate().Subtract(subtrahend.ToJulianDate());
        }

        /// <summary>
        /// Returns a new date with the duration subtracted from the date.
        /// </summary>
        /// <param name="duration">Duration to subtract</param>
        /// <returns>Instance of Date.</returns>
        public GlobalPositioningSystemDate Subtract(Duration duration)
        {
            // Same rebuild as Add, so subtracting past the epoch throws.
            return new GlobalPositioningSystemDate(ToJulianDate().Subtract(duration));
        }
                
        /// <summary>
        /// Adds seconds to an existing Date and returns a new date.
        /// </summary>
        /// <param name="seconds">Number of seconds</param>
        /// <returns>Instance of Date.</returns>
        public GlobalPositioningSystemDate AddSeconds(double seconds)
        {
            return Add(Duration.FromSeconds(seconds));
        }

        /// <summary>
        /// Adds days to an existing Date and returns a new date.
        /// </summary>
        /// <param name="days">Number of days to add</param>
        /// <returns>Instance of Date.</returns>
        public GlobalPositioningSystemDate AddDays(double days)
        {
            return Add(Duration.FromDays(days));
        }
        #endregion
        
        /// <summary>
        /// Overloading subtraction operator
        /// </summary>
        /// <returns>Elapsed duration from right to left.</returns>
        public static Duration operator -(GlobalPositioningSystemDate left, GlobalPositioningSystemDate right)
        {
            return left.Subtract(right);
        }

        /// <summary>
        /// Overloading subtraction operator for date and duration
        /// </summary>
        /// <returns>The left date decremented by the duration.</returns>
        public static GlobalPositioningSystemDate operator -(GlobalPositioningSystemDate left, Duration right)
        {
            return left.Subtract(right);
        }

        /// <summary>
        /// Overloading addition operator for date and duration
        /// </summary>
        /// <returns>The left date incremented by the duration.</returns>
        public static GlobalPositioningSystemDate operator +(GlobalPositioningSystemDate left, Duration right)
        {
            return left.Add(right);
        }
    }
}
