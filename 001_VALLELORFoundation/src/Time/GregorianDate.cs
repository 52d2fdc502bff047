using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// A calendar date and time of day (Gregorian calendar), with seconds kept as a double so that
    /// it holds more precision than <see cref="DateTime"/>. It names no time standard by itself.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct GregorianDate
    {
        private readonly int m_year;
        private readonly int m_month;
        private readonly int m_day;
        private readonly int m_hour;
        private readonly int m_minute;
        private readonly double m_second;

        // The seconds field of a date string: "ss" or "ss.fff...", after "H:mm:".
        private static readonly Regex s_secondsPattern = new Regex(@"^(.*\d:\d{1,2}:)(\d{1,2}(?:\.\d*)?)(.*)$");

        /// <summary>Initializes a new instance at midnight of the given day.</summary>
        public GregorianDate(int year, int month, int day)
            : this(year, month, day, 0, 0, 0.0)
        {
        }

        /// <summary>Initializes a new instance from its calendar fields.</summary>
        private GregorianDate(int year, int month, int day, int hour, int minute, double second)
        {
            m_year = year;
            m_month = month;
            m_day = day;
            m_hour = hour;
            m_minute = minute;
            m_second = second;
        }

        /// <summary>
        /// Initializes a new instance from a year and a fractional day of the year, 1.0 being the
        /// start of January 1 (e.g. 32.5 is noon on February 1).
        /// </summary>
        public GregorianDate(int year, double dayOfYear)
        {
            int daysInYear = DateTime.IsLeapYear(year) ? 366 : 365;
            if (dayOfYear < 1.0 || dayOfYear >= daysInYear + 1)
            {
                throw new ArgumentOutOfRangeException("dayOfYear", CoreLocalization.DayOfYearOutOfRange);
            }
            double wholeDays = Math.Floor(dayOfYear);
            int julianDayNumber = ComputeJulianDayNumber(year, 1, 1) + (int)wholeDays - 1;
            this = FromJulianDayNumber(julianDayNumber, (dayOfYear - wholeDays) * TimeConstants.SecondsPerDay);
        }

        /// <summary>
        /// Gets the calendar date of a Julian day number and the seconds since the noon that starts it.
        /// </summary>
        internal static GregorianDate FromJulianDay(int julianDay, double secondsOfJulianDay)
        {
            // The calendar day starts at midnight, half a Julian day after the Julian day starts.
            if (secondsOfJulianDay >= TimeConstants.SecondsPerDay / 2.0)
            {
                return FromJulianDayNumber(julianDay + 1, secondsOfJulianDay - TimeConstants.SecondsPerDay / 2.0);
            }
            return FromJulianDayNumber(julianDay, secondsOfJulianDay + TimeConstants.SecondsPerDay / 2.0);
        }

        /// <summary>Gets this date one second later within the same minute, as an instant inside a leap second reads.</summary>
        internal GregorianDate AddLeapSecond()
        {
            return new GregorianDate(m_year, m_month, m_day, m_hour, m_minute, m_second + 1.0);
        }

        /// <summary>Gets the earliest date: January 1 of year 1.</summary>
        public static GregorianDate MinValue
        {
            get { return new GregorianDate(1, 1, 1); }
        }

        /// <summary>Gets the year.</summary>
        public int Year
        {
            get { return m_year; }
        }

        /// <summary>Gets the day of the year, 1 for January 1.</summary>
        public int DayOfYear
        {
            get { return ComputeJulianDayNumber(m_year, m_month, m_day) - ComputeJulianDayNumber(m_year, 1, 1) + 1; }
        }

        /// <summary>Gets the seconds elapsed since midnight.</summary>
        public double SecondsOfDay
        {
            get { return m_hour * TimeConstants.SecondsPerHour + m_minute * TimeConstants.SecondsPerMinute + m_second; }
        }

        /// <summary>Gets the Julian day number of this calendar day (the Julian day that starts at its noon).</summary>
        internal int JulianDayNumber
        {
            get { return ComputeJulianDayNumber(m_year, m_month, m_day); }
        }

        /// <summary>
        /// Parses a date in the given exact <see cref="DateTime"/> format.
        /// </summary>
        public static GregorianDate ParseExact(string s, string format, IFormatProvider provider)
        {
            return FromDateTime(DateTime.ParseExact(s, format, provider));
        }

        /// <summary>
        /// Tries to parse a date such as "1 Jun 2002 12:00:00.123456789012", in the invariant and then the current
        /// culture; the seconds keep all their digits.
        /// </summary>
        public static bool TryParse(string s, out GregorianDate result)
        {
            result = MinValue;
            if (s == null)
                return false;
            s = s.Trim();

            double seconds = 0.0;
            string text = s;
            Match match = s_secondsPattern.Match(s);
            if (match.Success)
            {
                seconds = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                text = match.Groups[1].Value + "00" + match.Groups[3].Value;
            }

            DateTime dateTime;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dateTime) &&
                !DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out dateTime))
            {
                return false;
            }
            if (!match.Success)
            {
                result = FromDateTime(dateTime);
                return true;
            }
            if (seconds >= 61.0)
                return false;
            result = new GregorianDate(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, seconds);
            return true;
        }

        /// <summary>
        /// Formats the date with a <see cref="DateTime"/> custom format string. Runs of 'f' and 'F' may be up to
        /// 15 digits long and show the fraction of the seconds at full precision.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            DateTime wholeMinute = new DateTime(m_year, m_month, m_day, m_hour, m_minute, 0);
            double wholeSeconds = Math.Floor(m_second);
            double fraction = m_second - wholeSeconds;
            StringBuilder builder = new StringBuilder();
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                if (c == '\'' || c == '"')
                {
                    int end = format.IndexOf(c, i + 1);
                    if (end < 0)
                        end = format.Length - 1;
                    builder.Append(format, i + 1, Math.Max(0, end - i - 1));
                    i = end + 1;
                    continue;
                }
                if (c == '\\' && i + 1 < format.Length)
                {
                    builder.Append(format[i + 1]);
                    i += 2;
                    continue;
                }

                int run = 1;
                while (i + run < format.Length && format[i + run] == c)
                    run++;

                if (c == 'f' || c == 'F')
                {
                    string digits = FormatFraction(fraction, run);
                    if (c == 'F')
                    {
                        digits = digits.TrimEnd('0');
                        if (digits.Length == 0 && builder.Length > 0 && builder[builder.Length - 1] == '.')
                            builder.Length--;
                    }
                    builder.Append(digits);
                }
                else if (c == 's')
                {
                    builder.Append(((int)wholeSeconds).ToString(run > 1 ? "00" : "0", provider));
                }
                else if (char.IsLetter(c))
                {
                    string token = new string(c, run);
                    builder.Append(wholeMinute.ToString(run == 1 ? "%" + token : token, provider));
                }
                else
                {
                    builder.Append(c, run);
                }
                i += run;
            }
            return builder.ToString();
        }

        /// <summary>Formats the date as "yyyy-MM-dd HH:mm:ss.FFFFFFFFFFFFFFF" in the current culture.</summary>
        public override string ToString()
        {
            return ToString("yyyy'-'MM'-'dd HH':'mm':'ss.FFFFFFFFFFFFFFF", CultureInfo.CurrentCulture);
        }

        private static GregorianDate FromDateTime(DateTime dateTime)
        {
            double seconds = dateTime.Second + (dateTime.Ticks % TimeSpan.TicksPerSecond) / (double)TimeSpan.TicksPerSecond;
            return new GregorianDate(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, seconds);
        }

        /// <summary>
        /// Builds the date of a Julian day number (the calendar day holding its noon) and the seconds since midnight.
        /// </summary>
        private static GregorianDate FromJulianDayNumber(int julianDayNumber, double secondsOfDay)
        {
            if (secondsOfDay >= TimeConstants.SecondsPerDay)
            {
                julianDayNumber++;
                secondsOfDay -= TimeConstants.SecondsPerDay;
            }

            // Richards' algorithm for the Gregorian calendar.
            long f = julianDayNumber + 1401 + (((4L * julianDayNumber + 274277) / 146097) * 3) / 4 - 38;
            long e = 4 * f + 3;
            long g = (e % 1461) / 4;
            long h = 5 * g + 2;
            int day = (int)((h % 153) / 5 + 1);
            int month = (int)((h / 153 + 2) % 12 + 1);
            int year = (int)(e / 1461 - 4716 + (12 + 2 - month) / 12);

            int hour = (int)(secondsOfDay / TimeConstants.SecondsPerHour);
            double rest = secondsOfDay - hour * TimeConstants.SecondsPerHour;
            int minute = (int)(rest / TimeConstants.SecondsPerMinute);
            double second = rest - minute * TimeConstants.SecondsPerMinute;
            if (hour > 23)
            {
                hour = 23;
            }
            if (minute > 59)
            {
                minute = 59;
                second = rest - minute * TimeConstants.SecondsPerMinute;
            }
            return new GregorianDate(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Gets the Julian day number of a Gregorian calendar day (Fliegel and Van Flandern).
        /// </summary>
        private static int ComputeJulianDayNumber(int year, int month, int day)
        {
            int a = (14 - month) / 12;
            int y = year + 4800 - a;
            int m = month + 12 * a - 3;
            return day + (153 * m + 2) / 5 + 365 * y + y / 4 - y / 100 + y / 400 - 32045;
        }

        /// <summary>Gets the fraction of a second as exactly <paramref name="digits"/> decimal digits, never rounded up to a whole second.</summary>
        private static string FormatFraction(double fraction, int digits)
        {
            digits = Math.Min(digits, 15);
            double scaled = Math.Floor(fraction * Math.Pow(10.0, digits) + 0.5);
            double limit = Math.Pow(10.0, digits) - 1.0;
            if (scaled > limit)
                scaled = limit;
            return ((long)scaled).ToString(new string('0', digits), CultureInfo.InvariantCulture);
        }
    }
}
