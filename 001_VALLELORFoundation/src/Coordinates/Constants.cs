using System;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Mathematical and physical constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>π.</summary>
        public const double Pi = Math.PI;

        /// <summary>2π, radians in one revolution.</summary>
        public const double TwoPi = 2.0 * Math.PI;

        /// <summary>π/2.</summary>
        public const double HalfPi = 0.5 * Math.PI;

        /// <summary>π/4.</summary>
        public const double QuarterPi = 0.25 * Math.PI;

        /// <summary>Degrees in one revolution.</summary>
        public const double DegreesPerRevolution = 360.0;

        /// <summary>Degrees in one radian.</summary>
        public const double DegreesPerRadian = 180.0 / Math.PI;

        /// <summary>Radians in one degree.</summary>
        public const double RadiansPerDegree = Math.PI / 180.0;

        /// <summary>Minutes of arc in one degree.</summary>
        public const double MinutesPerDegree = 60.0;

        /// <summary>Seconds of arc in one degree.</summary>
        public const double SecondsPerDegree = 3600.0;

        /// <summary>Seconds of arc in one radian.</summary>
        public const double ArcSecondsPerRadian = 3600.0 * 180.0 / Math.PI;

        /// <summary>Radians in one second of arc.</summary>
        public const double RadiansPerArcSecond = Math.PI / (180.0 * 3600.0);

        /// <summary>The golden ratio, (1 + √5) / 2.</summary>
        public const double GoldenRatio = 1.6180339887498948482;

        /// <summary>The speed of light in vacuum, in meters per second.</summary>
        public const double SpeedOfLight = 299792458.0;

        /// <summary>10⁻⁸.</summary>
        public const double Epsilon08 = 1e-8;

        /// <summary>10⁻⁸; the same as <see cref="Epsilon08"/>.</summary>
        public const double Epsilon8 = Epsilon08;
    }
}
