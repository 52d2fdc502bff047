namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Functions for converting between <see cref="TimeStandard.Tt"/> and <see cref="TimeStandard.Tai"/>.
    /// </summary>
    internal static class ConvertTtAndTai
    {
        /// Difference between TDT and TAI (s);
        private const double TdtMinusTai = 32.184;

        /// <summary>
        /// Task: Convert Julian Day and number of seconds of day TAI to TT (TDT) format
        /// </summary>
        /// <param name="from">Time of day w.r.t. TAI</param>
        /// <param name="targetFormat">Time standard to use in the returned value.</param>
        /// <returns>Time of day w.r.t. TT (TDT)</returns>
        internal static JulianDate TaiToTt(JulianDate from, TimeStandard targetFormat)
        {
            // The day number is kept and only the seconds shift by 32.184. No rollover is done
            // here: 86390 seconds of day becomes 86422.184 and is passed to the JulianDate
            // constructor as is.
            int iday = from.Day;
            double sec = from.SecondsOfDay + TdtMinusTai;
            return new JulianDate(iday, sec, targetFormat);
        }

        /// <summary>
        /// Task: Convert Julian Day and number of seconds of day TT (TDT) to TAI format
        /// </summary>
        /// <param name="from">Time of day w.r.t. TT (TDT)</param>
        /// <param name="targetFormat">Time standard to use in the returned value.</param>
        /// <returns>Time of day w.r.t. TAI</returns>
        internal static JulianDate TtToTai(JulianDate from, TimeStandard targetFormat)
        {
            // Same rule in reverse: 10 seconds of day becomes -22.184 and is handed to the
            // constructor unchanged.
            int iday = from.Day;
            double sec = from.SecondsOfDay - TdtMinusTai;
            return new JulianDate(iday, sec, targetFormat);
        }
    }
}
