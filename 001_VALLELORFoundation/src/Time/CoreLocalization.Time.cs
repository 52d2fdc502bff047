namespace VALLELOR.Foundation
{
    // The strings of the time types; the designer file beside CoreLocalization.resx lacks them.
    internal partial class CoreLocalization
    {
        /// <summary>
        ///   Looks up a localized string similar to The date falls in a leap second, which cannot be represented as a UTC JulianDate.
        /// </summary>
        internal static string CannotRepresentLeapSecondAsUTCJulianDate
        {
            get { return ResourceManager.GetString("CannotRepresentLeapSecondAsUTCJulianDate", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The day of year is out of range.
        /// </summary>
        internal static string DayOfYearOutOfRange
        {
            get { return ResourceManager.GetString("DayOfYearOutOfRange", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to GPS
        /// </summary>
        internal static string GpsAbbreviation
        {
            get { return ResourceManager.GetString("GpsAbbreviation", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Global Positioning System Time
        /// </summary>
        internal static string GpsName
        {
            get { return ResourceManager.GetString("GpsName", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Leap seconds are not defined in the current calculation context.
        /// </summary>
        internal static string LeapSecondsNotDefined
        {
            get { return ResourceManager.GetString("LeapSecondsNotDefined", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to TAI
        /// </summary>
        internal static string TaiAbbreviation
        {
            get { return ResourceManager.GetString("TaiAbbreviation", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to International Atomic Time
        /// </summary>
        internal static string TaiName
        {
            get { return ResourceManager.GetString("TaiName", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to TDB
        /// </summary>
        internal static string TdbAbbreviation
        {
            get { return ResourceManager.GetString("TdbAbbreviation", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Barycentric Dynamical Time
        /// </summary>
        internal static string TdbName
        {
            get { return ResourceManager.GetString("TdbName", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to TDT
        /// </summary>
        internal static string TdtAbbreviation
        {
            get { return ResourceManager.GetString("TdtAbbreviation", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Terrestrial Dynamical Time
        /// </summary>
        internal static string TdtName
        {
            get { return ResourceManager.GetString("TdtName", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The date is before the GPS epoch ({0}).
        /// </summary>
        internal static string TimeBeforeGpsEpoch
        {
            get { return ResourceManager.GetString("TimeBeforeGpsEpoch", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The collection of time intervals is empty.
        /// </summary>
        internal static string TimeIntervalsEmpty
        {
            get { return ResourceManager.GetString("TimeIntervalsEmpty", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to TT
        /// </summary>
        internal static string TtAbbreviation
        {
            get { return ResourceManager.GetString("TtAbbreviation", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Terrestrial Time
        /// </summary>
        internal static string TtName
        {
            get { return ResourceManager.GetString("TtName", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to UT1
        /// </summary>
        internal static string Ut1Abbreviation
        {
            get { return ResourceManager.GetString("Ut1Abbreviation", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Universal Time 1
        /// </summary>
        internal static string Ut1Name
        {
            get { return ResourceManager.GetString("Ut1Name", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Conversions between UT1 and UTC require earth orientation parameters, and none are registered.
        /// </summary>
        internal static string Ut1UtcEopNotInContext
        {
            get { return ResourceManager.GetString("Ut1UtcEopNotInContext", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to UTC
        /// </summary>
        internal static string UtcAbbreviation
        {
            get { return ResourceManager.GetString("UtcAbbreviation", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Coordinated Universal Time
        /// </summary>
        internal static string UtcName
        {
            get { return ResourceManager.GetString("UtcName", resourceCulture); }
        }
    }
}
