/*
 * Converts dates between TAI and UTC through the LeapSecondsFacet taken from the current context.
 */
namespace VALLELOR.Foundation.Time
{
    internal static class ConvertUtcAndTai
    {
        internal static JulianDate TaiToUtc(JulianDate from, TimeStandard targetFormat)
        {
            return LeapSecondsFacet.GetFromContext().ConvertTaiToUtc(from);
        }

        internal static JulianDate UtcToTai(JulianDate from, TimeStandard targetFormat)
        {
            LeapSecondsFacet facet = LeapSecondsFacet.GetFromContext();
            // Adds the TAI minus UTC offset for that date to the seconds of day and tags the
            // result with targetFormat.
            return new JulianDate(from.Day, from.SecondsOfDay + facet.GetTaiMinusUtc(from), targetFormat);
        }

        internal static bool TryTaiToUtc(JulianDate from, TimeStandard targetformat, out JulianDate result)
        {
            LeapSecondsFacet facet = LeapSecondsFacet.GetFromContext();
            return facet.TryConvertTaiToUtc(from, out result);
        }
    }
}
