using System;
using System.Globalization;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// A span of time held as whole days plus seconds, so that long spans keep sub-second precision.
    /// Days and seconds always share a sign and the seconds part stays below one day in magnitude.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Duration : IEquatable<Duration>, IComparable<Duration>, IComparable
    {
        private readonly int m_days;
        private readonly double m_seconds;

        /// <summary>
        /// Initializes a new instance from days and seconds; the values are normalized.
        /// </summary>
        /// <param name="days">The number of whole days.</param>
        /// <param name="seconds">The number of seconds (any magnitude or sign).</param>
        public Duration(int days, double seconds)
        {
            Normalize(ref days, ref seconds);
            m_days = days;
            m_seconds = seconds;
        }

        /// <summary>Gets the largest representable duration.</summary>
        public static Duration MaxValue
        {
            get { return new Duration(int.MaxValue, 0.0); }
        }

        /// <summary>Gets the whole days of this duration.</summary>
        public int Days
        {
            get { return m_days; }
        }

        /// <summary>Gets the seconds beyond the whole days.</summary>
        public double Seconds
        {
            get { return m_seconds; }
        }

        /// <summary>Gets the length of this duration in seconds.</summary>
        public double TotalSeconds
        {
            get { return m_days * TimeConstants.SecondsPerDay + m_seconds; }
        }

        /// <summary>Gets the length of this duration in days.</summary>
        public double TotalDays
        {
            get { return m_days + m_seconds / TimeConstants.SecondsPerDay; }
        }

        /// <summary>Creates a duration of the given number of seconds.</summary>
        public static Duration FromSeconds(double seconds)
        {
            return new Duration(0, seconds);
        }

        /// <summary>Creates a duration of the given (possibly fractional) number of days.</summary>
        public static Duration FromDays(double days)
        {
            double whole = Math.Truncate(days);
            return new Duration(ClampToInt(whole), (days - whole) * TimeConstants.SecondsPerDay);
        }

        /// <summary>
        /// Converts hours, minutes and seconds into a number of seconds.
        /// </summary>
        public static double HoursMinutesSecondsToSeconds(int hours, int minutes, double seconds)
        {
            return hours * TimeConstants.SecondsPerHour + minutes * TimeConstants.SecondsPerMinute + seconds;
        }

        /// <summary>Adds another duration to this one.</summary>
        public Duration Add(Duration other)
        {
            return new Duration(m_days + other.m_days, m_seconds + other.m_seconds);
        }

        /// <summary>Subtracts another duration from this one.</summary>
        public Duration Subtract(Duration other)
        {
            return new Duration(m_days - other.m_days, m_seconds - other.m_seconds);
        }

        /// <summary>Multiplies this duration by a factor.</summary>
        public Duration Multiply(double factor)
        {
            double days = m_days * factor;
            double whole = Math.Truncate(days);
            return new Duration(ClampToInt(whole), (days - whole) * TimeConstants.SecondsPerDay + m_seconds * factor);
        }

        /// <summary>Divides this duration by a divisor.</summary>
        public Duration Divide(double divisor)
        {
            double days = m_days / divisor;
            double whole = Math.Truncate(days);
            return new Duration(ClampToInt(whole), (days - whole) * TimeConstants.SecondsPerDay + m_seconds / divisor);
        }

        /// <summary>Divides this duration by another, giving their ratio.</summary>
        public double Divide(Duration divisor)
        {
            return TotalSeconds / divisor.TotalSeconds;
        }

        /// <summary>Gets the duration of opposite sign.</summary>
        public Duration Negate()
        {
            return new Duration(-m_days, -m_seconds);
        }

        /// <summary>Whether this duration equals another within <paramref name="epsilon"/> seconds.</summary>
        public bool EqualsEpsilon(Duration other, double epsilon)
        {
            return Math.Abs(Subtract(other).TotalSeconds) <= epsilon;
        }

        /// <inheritdoc />
        public bool Equals(Duration other)
        {
            return m_days == other.m_days && m_seconds == other.m_seconds;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is Duration && Equals((Duration)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return m_days.GetHashCode() ^ m_seconds.GetHashCode();
        }

        /// <inheritdoc />
        public int CompareTo(Duration other)
        {
            int result = m_days.CompareTo(other.m_days);
            return result != 0 ? result : m_seconds.CompareTo(other.m_seconds);
        }

        /// <inheritdoc />
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            if (!(obj is Duration))
                throw new ArgumentException(CoreLocalization.ArgumentTypeInvalid, "obj");
            return CompareTo((Duration)obj);
        }

        /// <summary>Formats the duration as days and seconds.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}:{1}", m_days, m_seconds);
        }

        /// <summary>Adds two durations.</summary>
        public static Duration operator +(Duration left, Duration right)
        {
            return left.Add(right);
        }

        /// <summary>Subtracts one duration from another.</summary>
        public static Duration operator -(Duration left, Duration right)
        {
            return left.Subtract(right);
        }

        /// <summary>Multiplies a duration by a factor.</summary>
        public static Duration operator *(Duration left, double right)
        {
            return left.Multiply(right);
        }

        /// <summary>Divides a duration by a divisor.</summary>
        public static Duration operator /(Duration left, double right)
        {
            return left.Divide(right);
        }

        /// <summary>Divides a duration by another, giving their ratio.</summary>
        public static double operator /(Duration left, Duration right)
        {
            return left.Divide(right);
        }

        /// <summary>Whether two durations are equal.</summary>
        public static bool operator ==(Duration left, Duration right)
        {
            return left.Equals(right);
        }

        /// <summary>Whether two durations differ.</summary>
        public static bool operator !=(Duration left, Duration right)
        {
            return !left.Equals(right);
        }

        /// <summary>Whether <paramref name="left"/> is shorter than <paramref name="right"/>.</summary>
        public static bool operator <(Duration left, Duration right)
        {
            return left.CompareTo(right) < 0;
        }

        /// <summary>Whether <paramref name="left"/> is longer than <paramref name="right"/>.</summary>
        public static bool operator >(Duration left, Duration right)
        {
            return left.CompareTo(right) > 0;
        }

        /// <summary>Whether <paramref name="left"/> is not longer than <paramref name="right"/>.</summary>
        public static bool operator <=(Duration left, Duration right)
        {
            return left.CompareTo(right) <= 0;
        }

        /// <summary>Whether <paramref name="left"/> is not shorter than <paramref name="right"/>.</summary>
        public static bool operator >=(Duration left, Duration right)
        {
            return left.CompareTo(right) >= 0;
        }

        private static int ClampToInt(double value)
        {
            return value >= int.MaxValue ? int.MaxValue : value <= int.MinValue ? int.MinValue : (int)value;
        }

        /// <summary>
        /// Moves whole days out of the seconds and gives both parts the same sign.
        /// </summary>
        private static void Normalize(ref int days, ref double seconds)
        {
            if (Math.Abs(seconds) >= TimeConstants.SecondsPerDay)
            {
                double whole = Math.Truncate(seconds / TimeConstants.SecondsPerDay);
                days = ClampToInt(days + whole);
                seconds -= whole * TimeConstants.SecondsPerDay;
                if (Math.Abs(seconds) >= TimeConstants.SecondsPerDay)
                {
                    int sign = Math.Sign(seconds);
                    days += sign;
                    seconds -= sign * TimeConstants.SecondsPerDay;
                }
            }
            if (days > 0 && seconds < 0.0)
            {
                days--;
                seconds += TimeConstants.SecondsPerDay;
            }
            else if (days < 0 && seconds > 0.0)
            {
                days++;
                seconds -= TimeConstants.SecondsPerDay;
            }
        }
    }
}
