namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Constants used in time computations.
    /// </summary>
    public static class TimeConstants
    {
        /// <summary>The number of seconds in a minute.</summary>
        public const double SecondsPerMinute = 60.0;

        /// <summary>The number of seconds in an hour.</summary>
        public const double SecondsPerHour = 3600.0;

        /// <summary>The number of seconds in a day.</summary>
        public const double SecondsPerDay = 86400.0;

        /// <summary>The number of days in a Julian century.</summary>
        public const double DaysPerJulianCentury = 36525.0;

        /// <summary>The Julian date minus the modified Julian date.</summary>
        public const double ModifiedJulianDateDifference = 2400000.5;

        /// <summary>The J2000 epoch: January 1, 2000 at noon, Terrestrial Time (Julian date 2451545.0).</summary>
        public static readonly JulianDate J2000 = new JulianDate(2451545, 0.0, TimeStandard.TerrestrialTime);
    }
}
