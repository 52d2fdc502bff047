namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Functions for converting between the deprecated TDT and <see cref="TimeStandard.TerrestrialTime"/>,
    /// which are the same scale under two names: only the standard changes.
    /// </summary>
    internal static class ConvertTdtAndTt
    {
        internal static JulianDate TdtToTt(JulianDate from, TimeStandard targetFormat)
        {
            return new JulianDate(from.Day, from.SecondsOfDay, targetFormat);
        }

        internal static JulianDate TtToTdt(JulianDate from, TimeStandard targetFormat)
        {
            return new JulianDate(from.Day, from.SecondsOfDay, targetFormat);
        }
    }
}
