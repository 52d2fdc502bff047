using System;
using System.Globalization;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// An instant held as a whole Julian day number plus the seconds since the noon that starts that day,
    /// in a given <see cref="TimeStandard"/>. Arithmetic and comparisons of dates in a standard that is not
    /// arithmetic safe (UTC) are carried out in its <see cref="TimeStandard.ArithmeticSafeStandard"/>.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct JulianDate : IEquatable<JulianDate>, IComparable<JulianDate>, IComparable
    {
        /// <summary>Julian day number of 0001-01-01 (the DateTime epoch starts at noon of the day before it).</summary>
        private const int DateTimeEpochDay = 1721425;

        private readonly int m_day;
        private readonly double m_secondsOfDay;
        private readonly TimeStandard m_standard;

        #region Construction

        /// <summary>
        /// Initializes a new instance from a Julian date in <see cref="TimeStandard.InternationalAtomicTime"/>.
        /// </summary>
        public JulianDate(double julianDate)
            : this(julianDate, TimeStandard.InternationalAtomicTime)
        {
        }

        /// <summary>
        /// Initializes a new instance from a Julian date in the given time standard.
        /// </summary>
        public JulianDate(double julianDate, TimeStandard standard)
        {
            double day = Math.Floor(julianDate);
            m_day = (int)day;
            m_secondsOfDay = (julianDate - day) * TimeConstants.SecondsPerDay;
            m_standard = standard;
            Normalize(ref m_day, ref m_secondsOfDay);
        }

        /// <summary>
        /// Initializes a new instance from a day number and seconds of day (which may lie outside one day)
        /// in the given time standard.
        /// </summary>
        public JulianDate(int day, double secondsOfDay, TimeStandard standard)
        {
            m_day = day;
            m_secondsOfDay = secondsOfDay;
            m_standard = standard;
            Normalize(ref m_day, ref m_secondsOfDay);
        }

        /// <summary>
        /// Initializes a new instance from a <see cref="DateTime"/> in UTC (a local time is first converted to UTC).
        /// </summary>
        public JulianDate(DateTime dateTime)
            : this(dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime, TimeStandard.CoordinatedUniversalTime)
        {
        }

        /// <summary>
        /// Initializes a new instance from a <see cref="DateTime"/> whose values are read in the given time standard.
        /// </summary>
        public JulianDate(DateTime dateTime, TimeStandard standard)
        {
            long ticks = dateTime.Ticks;
            long days = ticks / TimeSpan.TicksPerDay;
            long remainder = ticks - days * TimeSpan.TicksPerDay;
            m_day = (int)days + DateTimeEpochDay;
            m_secondsOfDay = remainder / (double)TimeSpan.TicksPerSecond + TimeConstants.SecondsPerDay / 2.0;
            m_standard = standard;
            Normalize(ref m_day, ref m_secondsOfDay);
        }

        /// <summary>
        /// Initializes a new instance from a calendar date in <see cref="TimeStandard.CoordinatedUniversalTime"/>.
        /// </summary>
        public JulianDate(GregorianDate date)
            : this(date, TimeStandard.CoordinatedUniversalTime)
        {
        }

        /// <summary>
        /// Initializes a new instance from a calendar date whose values are read in the given time standard.
        /// </summary>
        public JulianDate(GregorianDate date, TimeStandard standard)
        {
            m_day = date.JulianDayNumber;
            m_secondsOfDay = date.SecondsOfDay - TimeConstants.SecondsPerDay / 2.0;
            m_standard = standard;
            Normalize(ref m_day, ref m_secondsOfDay);
            // Second 60 of a day's last minute is a leap second, which UTC cannot hold: it is
            // counted on from the second before it, in the arithmetic-safe standard, as Add does.
            if (date.SecondsOfDay >= TimeConstants.SecondsPerDay && Standard.ArithmeticSafeStandard != null)
            {
                this = new JulianDate(m_day, m_secondsOfDay - 1.0, standard).AddSeconds(1.0);
            }
        }

        #endregion

        #region Properties

        /// <summary>Gets the earliest date this type is meant to hold.</summary>
        public static JulianDate MinValue
        {
            get { return new JulianDate(int.MinValue / 2, 0.0, TimeStandard.InternationalAtomicTime); }
        }

        /// <summary>Gets the latest date this type is meant to hold.</summary>
        public static JulianDate MaxValue
        {
            get { return new JulianDate(int.MaxValue / 2, 0.0, TimeStandard.InternationalAtomicTime); }
        }

        /// <summary>Gets the whole Julian day number; the day starts at noon.</summary>
        public int Day
        {
            get { return m_day; }
        }

        /// <summary>Gets the seconds elapsed since the start (noon) of <see cref="Day"/>.</summary>
        public double SecondsOfDay
        {
            get { return m_secondsOfDay; }
        }

        /// <summary>Gets the time standard of this date (TAI for a default instance).</summary>
        public TimeStandard Standard
        {
            get { return m_standard ?? TimeStandard.InternationalAtomicTime; }
        }

        /// <summary>Gets this date as a single Julian date number of days (less precise than day and seconds).</summary>
        public double TotalDays
        {
            get { return m_day + m_secondsOfDay / TimeConstants.SecondsPerDay; }
        }

        #endregion

        #region Conversion

        /// <summary>
        /// Converts this date to another time standard through <see cref="TimeStandardConverter"/>.
        /// </summary>
        public JulianDate ToTimeStandard(TimeStandard standard)
        {
            if (standard == Standard)
                return this;
            return TimeStandardConverter.Convert(this, standard);
        }

        /// <summary>
        /// Tries to convert this date to another time standard; false when the instant has no representation in it
        /// (a leap second in UTC).
        /// </summary>
        private bool TryConvertTimeStandard(TimeStandard standard, out JulianDate result)
        {
            if (standard == Standard)
            {
                result = this;
                return true;
            }
            return TimeStandardConverter.TryConvert(this, standard, out result);
        }

        /// <summary>Converts this date to a UTC <see cref="DateTime"/> (rounded to the tick).</summary>
        public DateTime ToDateTime()
        {
            return ToDateTime(TimeStandard.CoordinatedUniversalTime);
        }

        /// <summary>Converts this date to a <see cref="DateTime"/> holding its values in the given time standard.</summary>
        public DateTime ToDateTime(TimeStandard standard)
        {
            JulianDate date = ToTimeStandard(standard);
            long ticks = (long)(date.m_day - DateTimeEpochDay) * TimeSpan.TicksPerDay
                         + (long)Math.Round((date.m_secondsOfDay - TimeConstants.SecondsPerDay / 2.0) * TimeSpan.TicksPerSecond);
            return new DateTime(ticks, standard == TimeStandard.CoordinatedUniversalTime ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }

        /// <summary>Converts this date to a calendar date in UTC.</summary>
        public GregorianDate ToGregorianDate()
        {
            JulianDate date;
            if (!TryConvertTimeStandard(TimeStandard.CoordinatedUniversalTime, out date))
            {
                // Inside a leap second, which UTC cannot hold: it is second 60 of the minute
                // that holds the second before it.
                date = SubtractSeconds(1.0).ToTimeStandard(TimeStandard.CoordinatedUniversalTime);
                return GregorianDate.FromJulianDay(date.m_day, date.m_secondsOfDay).AddLeapSecond();
            }
            return GregorianDate.FromJulianDay(date.m_day, date.m_secondsOfDay);
        }

        #endregion

        #region Arithmetic

        /// <summary>Adds a duration, in the arithmetic-safe form of this date's standard.</summary>
        public JulianDate Add(Duration duration)
        {
            TimeStandard safe = Standard.ArithmeticSafeStandard;
            if (safe == null)
                return new JulianDate(m_day + duration.Days, m_secondsOfDay + duration.Seconds, Standard);

            JulianDate safeDate = ToTimeStandard(safe);
            JulianDate sum = new JulianDate(safeDate.m_day + duration.Days, safeDate.m_secondsOfDay + duration.Seconds, safe);
            JulianDate result;
            // A sum that lands on a leap second has no UTC form and stays in the safe standard.
            return sum.TryConvertTimeStandard(Standard, out result) ? result : sum;
        }

        /// <summary>Subtracts a duration.</summary>
        public JulianDate Subtract(Duration duration)
        {
            return Add(duration.Negate());
        }

        /// <summary>Gets the duration from <paramref name="other"/> to this date.</summary>
        public Duration Subtract(JulianDate other)
        {
            TimeStandard standard = Standard.ArithmeticSafeStandard ?? Standard;
            JulianDate self = ToTimeStandard(standard);
            JulianDate start = other.ToTimeStandard(standard);
            return new Duration(self.m_day - start.m_day, self.m_secondsOfDay - start.m_secondsOfDay);
        }

        /// <summary>
        /// Gets the duration from <paramref name="other"/> (converted to <paramref name="standard"/>) to this date,
        /// reading this date's values as if they were in <paramref name="standard"/> without converting them.
        /// </summary>
        public Duration SubtractIgnoringTimeStandard(JulianDate other, TimeStandard standard)
        {
            JulianDate start = other.ToTimeStandard(standard);
            return new Duration(m_day - start.m_day, m_secondsOfDay - start.m_secondsOfDay);
        }

        /// <summary>Adds seconds.</summary>
        public JulianDate AddSeconds(double seconds)
        {
            return Add(Duration.FromSeconds(seconds));
        }

        /// <summary>Adds days.</summary>
        public JulianDate AddDays(double days)
        {
            return Add(Duration.FromDays(days));
        }

        /// <summary>Subtracts seconds.</summary>
        public JulianDate SubtractSeconds(double seconds)
        {
            return AddSeconds(-seconds);
        }

        /// <summary>Gets the seconds from this date to <paramref name="other"/> (positive when other is later).</summary>
        public double SecondsDifference(JulianDate other)
        {
            return other.Subtract(this).TotalSeconds;
        }

        /// <summary>Gets the minutes from this date to <paramref name="other"/>.</summary>
        public double MinutesDifference(JulianDate other)
        {
            return SecondsDifference(other) / TimeConstants.SecondsPerMinute;
        }

        /// <summary>Gets the days from this date to <paramref name="other"/>.</summary>
        public double DaysDifference(JulianDate other)
        {
            return other.Subtract(this).TotalDays;
        }

        /// <summary>
        /// Snaps <paramref name="date"/> to the centre of the window of <paramref name="windowSeconds"/> seconds
        /// that holds it, windows being laid end to end from <paramref name="epoch"/>.
        /// </summary>
        public static JulianDate GetCenterOfWindow(JulianDate epoch, double windowSeconds, JulianDate date)
        {
            // A window of no length (caching disabled) leaves the date as it is.
            if (windowSeconds <= 0.0)
                return date;
            double windows = Math.Floor(epoch.SecondsDifference(date) / windowSeconds);
            return epoch.Add(Duration.FromSeconds(windowSeconds).Multiply(windows + 0.5));
        }

        #endregion

        #region Comparison

        /// <summary>
        /// Compares this date with another: directly when both share a standard, else after converting both
        /// to this date's arithmetic-safe standard.
        /// </summary>
        public int CompareTo(JulianDate other)
        {
            JulianDate self = this;
            JulianDate that = other;
            if (Standard != other.Standard)
            {
                TimeStandard standard = Standard.ArithmeticSafeStandard ?? Standard;
                self = ToTimeStandard(standard);
                that = other.ToTimeStandard(standard);
            }
            int result = self.m_day.CompareTo(that.m_day);
            return result != 0 ? result : self.m_secondsOfDay.CompareTo(that.m_secondsOfDay);
        }

        /// <inheritdoc />
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            if (!(obj is JulianDate))
                throw new ArgumentException(CoreLocalization.ArgumentTypeInvalid, "obj");
            return CompareTo((JulianDate)obj);
        }

        /// <summary>Whether both dates are the same instant (after converting to a common standard).</summary>
        public bool Equals(JulianDate other)
        {
            return CompareTo(other) == 0;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is JulianDate && Equals((JulianDate)obj);
        }

        /// <summary>Whether both dates are the same instant within <paramref name="epsilon"/> seconds.</summary>
        public bool EqualsEpsilon(JulianDate other, double epsilon)
        {
            return Math.Abs(Subtract(other).TotalSeconds) <= epsilon;
        }

        /// <summary>Whether both dates have the same day, seconds of day and time standard, without conversion.</summary>
        public bool IsIdentical(JulianDate other)
        {
            return m_day == other.m_day && m_secondsOfDay == other.m_secondsOfDay && Standard == other.Standard;
        }

        /// <summary>Gets a hash code consistent with <see cref="Equals(JulianDate)"/> (taken from the TAI value).</summary>
        public override int GetHashCode()
        {
            JulianDate tai;
            if (!TryConvertTimeStandard(TimeStandard.InternationalAtomicTime, out tai))
                tai = this;
            return tai.m_day.GetHashCode() ^ tai.m_secondsOfDay.GetHashCode();
        }

        /// <summary>Formats the date as its calendar form in its own time standard, followed by the standard.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}",
                                 GregorianDate.FromJulianDay(m_day, m_secondsOfDay), Standard.Abbreviation);
        }

        #endregion

        #region Operators

        /// <summary>Adds a duration to a date.</summary>
        public static JulianDate operator +(JulianDate left, Duration right)
        {
            return left.Add(right);
        }

        /// <summary>Subtracts a duration from a date.</summary>
        public static JulianDate operator -(JulianDate left, Duration right)
        {
            return left.Subtract(right);
        }

        /// <summary>Gets the duration from <paramref name="right"/> to <paramref name="left"/>.</summary>
        public static Duration operator -(JulianDate left, JulianDate right)
        {
            return left.Subtract(right);
        }

        /// <summary>Whether two dates are the same instant.</summary>
        public static bool operator ==(JulianDate left, JulianDate right)
        {
            return left.Equals(right);
        }

        /// <summary>Whether two dates are different instants.</summary>
        public static bool operator !=(JulianDate left, JulianDate right)
        {
            return !left.Equals(right);
        }

        /// <summary>Whether <paramref name="left"/> is earlier.</summary>
        public static bool operator <(JulianDate left, JulianDate right)
        {
            return left.CompareTo(right) < 0;
        }

        /// <summary>Whether <paramref name="left"/> is later.</summary>
        public static bool operator >(JulianDate left, JulianDate right)
        {
            return left.CompareTo(right) > 0;
        }

        /// <summary>Whether <paramref name="left"/> is not later.</summary>
        public static bool operator <=(JulianDate left, JulianDate right)
        {
            return left.CompareTo(right) <= 0;
        }

        /// <summary>Whether <paramref name="left"/> is not earlier.</summary>
        public static bool operator >=(JulianDate left, JulianDate right)
        {
            return left.CompareTo(right) >= 0;
        }

        #endregion

        /// <summary>
        /// Moves whole days out of the seconds so that they lie in [0, 86400).
        /// </summary>
        private static void Normalize(ref int day, ref double seconds)
        {
            if (seconds >= TimeConstants.SecondsPerDay || seconds < 0.0)
            {
                double whole = Math.Floor(seconds / TimeConstants.SecondsPerDay);
                day += (int)whole;
                seconds -= whole * TimeConstants.SecondsPerDay;
                if (seconds < 0.0)
                {
                    day--;
                    seconds += TimeConstants.SecondsPerDay;
                }
                if (seconds >= TimeConstants.SecondsPerDay)
                {
                    // Rounding can leave a full day; it belongs to the next day.
                    day++;
                    seconds = 0.0;
                }
            }
        }
    }
}
