using System;

using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// This class is used to convert between TDT time and TDB time. It is split out from JulianDate
    /// so that in C# scripted coefficients can be forced.
    /// </summary>
    internal static class ConvertTdbAndTt
    {
        /// <summary>
        /// Converts the given JulianDate from TDB to TT.
        /// </summary>
        /// <param name="from">the date to convert</param>
        /// <param name="targetFormat">the target time standard</param>
        internal static JulianDate TdbToTt(JulianDate from, TimeStandard targetFormat)
        {
            int day = from.Day;
            double secondsOfDay = from.SecondsOfDay;
            // Fractional days since J2000, taken from whole day numbers plus the seconds of day.
            double daysSinceJ2000 = day - TimeConstants.J2000.Day + secondsOfDay / TimeConstants.SecondsPerDay;
            double deltaSeconds = ComputeTdbMinusTtSpice(daysSinceJ2000);
            double lastDeltaSeconds = 0.0;

            // This has to be iterated since the date coming in is specified in TDB, which has a non-constant
            // difference from TT. That makes it a many-to-one function, so inverting it requires iteration.
            // Hopefully this converges quickly.
            while (Math.Abs(deltaSeconds - lastDeltaSeconds) >= 1.0e-15)
            {
                // TT = TDB - (TDB - TT), but the difference depends on TT, so each pass
                // re-evaluates it at the current TT estimate. The difference stays within
                // ±0.001657 s and changes very little between passes.
                lastDeltaSeconds = deltaSeconds;
                daysSinceJ2000 = day - TimeConstants.J2000.Day + (secondsOfDay - deltaSeconds) / TimeConstants.SecondsPerDay;
                deltaSeconds = ComputeTdbMinusTtSpice(daysSinceJ2000);
            }

            // The TT result is the input seconds minus the converged difference.
            return new JulianDate(day, secondsOfDay - deltaSeconds, TimeStandard.TerrestrialTime);
        }

        /// <summary>
        /// Converts the given JulianDate from TT to another time standard with a time standard value of TT.
        /// </summary>
        /// <param name="from">the date to convert</param>
        /// <param name="targetFormat">the target time standard</param>
        internal static JulianDate TtToTdb(JulianDate from, TimeStandard targetFormat)
        {
            double daysSinceEpoch = from.SubtractIgnoringTimeStandard(TimeConstants.J2000, TimeStandard.TerrestrialTime).TotalDays;
            int day = from.Day;
            // This direction needs no iteration because the difference is evaluated directly at
            // the TT input.
            double secondsOfDay = from.SecondsOfDay + ComputeTdbMinusTtSpice(daysSinceEpoch);

            return new JulianDate(day, secondsOfDay, targetFormat);
        }

        /// <summary>
        /// Computes the difference between TDB and TDT using the same approximation as SPICE.
        /// </summary>
        /// <param name="daysSinceJ2000InTerrestrialTime">the number of days since J2000 in the Terrestrial time standard</param>
        /// <returns>the difference between TDB and TDT in seconds</returns>
        private static double ComputeTdbMinusTtSpice(double daysSinceJ2000InTerrestrialTime)
        {
            // m is a mean anomaly in radians that advances 0.0172019696544 per day, one turn every
            // 2π / 0.01720197 ≈ 365.26 days.
            double m = 6.239996 + 0.0172019696544 * daysSinceJ2000InTerrestrialTime;
            // The inner sine adds the 0.01671 coefficient term. The result never exceeds 0.001657
            // s in magnitude.
            return 0.001657 * Math.Sin(m + 0.01671 * Math.Sin(m));
        }
    }
}
