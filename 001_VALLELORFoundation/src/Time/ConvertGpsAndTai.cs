namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Functions for converting between <see cref="TimeStandard.GlobalPositioningSystemTime"/> and
    /// <see cref="TimeStandard.InternationalAtomicTime"/>; GPS time runs a fixed 19 seconds behind TAI.
    /// </summary>
    internal static class ConvertGpsAndTai
    {
        /// <summary>TAI minus GPS time (s).</summary>
        private const double TaiMinusGps = 19.0;

        internal static JulianDate GpsToTai(JulianDate from, TimeStandard targetFormat)
        {
            return new JulianDate(from.Day, from.SecondsOfDay + TaiMinusGps, targetFormat);
        }

        internal static JulianDate TaiToGps(JulianDate from, TimeStandard targetFormat)
        {
            return new JulianDate(from.Day, from.SecondsOfDay - TaiMinusGps, targetFormat);
        }
    }
}
