/*
 * Keeps one shared converter of dates between time standards, built once when the class is
 * initialized. CreateConverter registers a callback for each direct pair of standards, and the
 * public static methods forward to it, using the date's own Standard as the source. An environment
 * variable read during that build decides whether the UT1 callbacks treat UT1 as equal to UTC or
 * throw. IsConversionDefined tells those placeholder UT1 callbacks apart by the type of object
 * each delegate is bound to.
 */
using System;
using System.Text;

using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Provides the ability to convert a <see cref="JulianDate" /> between
    /// a variety of different time standards.
    /// </summary>
    public static class TimeStandardConverter
    {
        #region Private: IdentityTimeStandardConverter Class
        /// <summary>
        /// Treats UT1 as equal to UTC. It is a class with instance methods so that each registered
        /// delegate's Target is an instance of this type, which IsConversionDefined uses to report
        /// these conversions as not defined.
        /// </summary>
        private class IdentityTimeStandardConverter
        {
            /// <summary>
            /// Gives back the same day and seconds with only the standard changed, so one method
            /// serves both the UT1-to-UTC and UTC-to-UT1 directions.
            /// </summary>
            public JulianDate ConvertUtcAndUt1(JulianDate date, TimeStandard targetFormat)
            {
                return new JulianDate(date.Day, date.SecondsOfDay, targetFormat);
            }

            /// <summary>
            /// Reuses the TAI-to-UTC conversion with UT1 as the requested standard, so the result
            /// differs from a UTC result only in its standard.
            /// </summary>
            public JulianDate TaiToUt1(JulianDate date, TimeStandard targetFormat)
            {
                return ConvertUtcAndTai.TaiToUtc(date, targetFormat);
            }

            /// <summary>
            /// Try form of TaiToUt1, registered next to it so the Try path goes through the
            /// matching TAI-to-UTC method.
            /// </summary>
            public bool TryTaiToUt1(JulianDate from, TimeStandard targetFormat, out JulianDate result)
            {
                return ConvertUtcAndTai.TryTaiToUtc(from, targetFormat, out result);
            }
        }
        #endregion

        private static FormatConverter<JulianDate, TimeStandard> CreateConverter()
        {
            FormatConverter<JulianDate, TimeStandard> converter =
                new FormatConverter<JulianDate, TimeStandard>();

            // Stays true unless the variable is set to something other than "0", "false" or "no".
            // The last two are matched without regard to case. For example, "1" or "yes" turns the
            // defaults off, while "FALSE" or "0" keeps them.
            bool useDefaultEop = true;
            // Any exception from reading the environment is swallowed, which leaves useDefaultEop
            // at true.
            try
            {
                String config = Environment.GetEnvironmentVariable("STK_COMPONENTS_NO_DEFAULT_EARTH_ORIENTATION_PARAMETERS");
                if (config != null && !(config.Equals("0") || config.Equals("false", StringComparison.InvariantCultureIgnoreCase) || config.Equals("no", StringComparison.InvariantCultureIgnoreCase)))
                {
                    useDefaultEop = false;
                }
            }
            catch { }

            // One instance is bound to every default UT1 callback below.
            IdentityTimeStandardConverter identityConverter = new IdentityTimeStandardConverter();

            // Checks for exact matches first
            converter.RegisterConversion(
                TimeStandard.GlobalPositioningSystemTime,
                TimeStandard.InternationalAtomicTime,
                ConvertGpsAndTai.GpsToTai);
            converter.RegisterConversion(
                TimeStandard.InternationalAtomicTime,
                TimeStandard.GlobalPositioningSystemTime,
                ConvertGpsAndTai.TaiToGps);

            converter.RegisterConversion(
                TimeStandard.TerrestrialTime,
                TimeStandard.InternationalAtomicTime,
                ConvertTtAndTai.TtToTai);
            converter.RegisterConversion(
                TimeStandard.InternationalAtomicTime,
                TimeStandard.TerrestrialTime,
                ConvertTtAndTai.TaiToTt);

            converter.RegisterConversion(
                TimeStandard.CoordinatedUniversalTime,
                TimeStandard.InternationalAtomicTime,
                ConvertUtcAndTai.UtcToTai);
            // This pair and the default TAI-to-UT1 pair are the only registrations here that also
            // pass a Try callback.
            converter.RegisterConversion(
                TimeStandard.InternationalAtomicTime,
                TimeStandard.CoordinatedUniversalTime,
                ConvertUtcAndTai.TaiToUtc,
                (JulianDate from, TimeStandard targetFormat, out JulianDate result) => ConvertUtcAndTai.TryTaiToUtc(from, targetFormat, out result));

            converter.RegisterConversion(
                TimeStandard.BarycentricDynamicalTime,
                TimeStandard.TerrestrialTime,
                ConvertTdbAndTt.TdbToTt);
            converter.RegisterConversion(
                TimeStandard.TerrestrialTime,
                TimeStandard.BarycentricDynamicalTime,
                ConvertTdbAndTt.TtToTdb);

            // With the defaults turned off, both UT1/UTC directions are bound to a callback that
            // throws InvalidOperationException with the localized message, whatever date it is
            // given.
            if (!useDefaultEop)
            {
                ExceptionConversionCallback callback = new ExceptionConversionCallback(CoreLocalization.Ut1UtcEopNotInContext);
                converter.RegisterConversion(TimeStandard.UniversalTime1, TimeStandard.CoordinatedUniversalTime, callback.Convert);
                converter.RegisterConversion(TimeStandard.CoordinatedUniversalTime, TimeStandard.UniversalTime1, callback.Convert);
            }
            else
            {
                // The same relabeling method serves both directions because the target standard
                // passed in decides the result's label.
                converter.RegisterConversion(TimeStandard.UniversalTime1, TimeStandard.CoordinatedUniversalTime, identityConverter.ConvertUtcAndUt1);
                converter.RegisterConversion(TimeStandard.CoordinatedUniversalTime, TimeStandard.UniversalTime1, identityConverter.ConvertUtcAndUt1);
            }

            converter.RegisterConversion(
                TimeStandard.InternalTerrestrialDynamicalTime, 
                TimeStandard.TerrestrialTime,
                ConvertTdtAndTt.TdtToTt);
            converter.RegisterConversion(
                TimeStandard.TerrestrialTime,
                TimeStandard.InternalTerrestrialDynamicalTime,
                ConvertTdtAndTt.TtToTdt);

            // Only the TAI-to-UT1 direction gets a direct registration here; no UT1-to-TAI pair is
            // registered.
            if (!useDefaultEop)
            {
                ExceptionConversionCallback callback = new ExceptionConversionCallback(CoreLocalization.Ut1UtcEopNotInContext);
                converter.RegisterConversion(TimeStandard.InternationalAtomicTime, TimeStandard.UniversalTime1, callback.Convert);
            }
            else
            {
                converter.RegisterConversion(
                    TimeStandard.InternationalAtomicTime, 
                    TimeStandard.UniversalTime1,
                    identityConverter.TaiToUt1,
                    (JulianDate from, TimeStandard targetFormat, out JulianDate result) => identityConverter.TryTaiToUt1(from, targetFormat, out result));
            }
            return converter;
        }

        /// <summary>
        /// Holds a message and throws it from Convert. Its type also marks these delegates as
        /// placeholders for IsConversionDefined.
        /// </summary>
        private class ExceptionConversionCallback
        {
            private readonly String m_message;
            public ExceptionConversionCallback(String message)
            {
                m_message = message;
            }

            /// <summary>
            /// Both parameters are ignored, so every call throws.
            /// </summary>
            public JulianDate Convert(JulianDate date, TimeStandard targetFormat)
            {
                throw new InvalidOperationException(m_message);
            }
        }

        #region Static Public Methods
        /// <include file='TimeDocs.xml' path='TimeStandardConverter/TryConvert[@name="TimeStandard"]/*' />
        public static bool TryConvert(JulianDate value, TimeStandard to, out JulianDate result)
        {
            // The source standard always comes from the date itself, so only the target is chosen
            // by the caller.
            return s_converter.TryConvert(value.Standard, to, value, out result);
        }

        /// <include file='TimeDocs.xml' path='TimeStandardConverter/Convert[@name="TimeStandard"]/*' />
        public static JulianDate Convert(JulianDate value, TimeStandard to)
        {
            return s_converter.Convert(value.Standard, to, value);
        }

        /// <include file='TimeDocs.xml' path='TimeStandardConverter/GetConversionDistance[@name="TimeStandard"]/*' />
        public static int GetConversionDistance(TimeStandard from, TimeStandard to)
        {
            return s_converter.GetConversionDistance(from, to);
        }

        /// <include file='TimeDocs.xml' path='TimeStandardConverter/RegisterConversion[@name="TimeStandard"]/*' />
        public static void RegisterConversion(TimeStandard from, TimeStandard to, FormatConversionCallback<JulianDate, TimeStandard> conversion)
        {
            s_converter.RegisterConversion(from, to, conversion);
        }

        /// <summary>
        /// Determines if a direct conversion is defined from one <see cref="TimeStandard"/> to another.
        /// </summary>
        /// <remarks>
        /// The default conversions between <see cref="TimeStandard.UniversalTime1"/> and <see cref="TimeStandard.CoordinatedUniversalTime"/>
        /// or <see cref="TimeStandard.InternationalAtomicTime"/> treat <see cref="TimeStandard.UniversalTime1"/> as equal to
        /// <see cref="TimeStandard.CoordinatedUniversalTime"/>, ignoring earth orientation, and are not reported as defined.
        /// For more date sensitive conversions, one should manually define the conversion 
        /// and register it with <see cref="RegisterConversion"/>.
        /// <see cref="TimeStandard.UniversalTime1"/> conversion can be disabled for the entire application
        /// by defining an environment variable STK_COMPONENTS_NO_DEFAULT_EARTH_ORIENTATION_PARAMETERS with any value other than 0, false, or no,
        /// at which time conversions to/from <see cref="TimeStandard.UniversalTime1"/> will throw
        /// an <see cref="InvalidOperationException"/> unless an appropriate conversion has been registered.
        /// </remarks>
        public static bool IsConversionDefined(TimeStandard from, TimeStandard to)
        {
            // Looks up only a callback registered directly for this pair.
            FormatConversionCallback<JulianDate, TimeStandard> callback = s_converter.GetConversionCallback(from, to);

            // A delegate bound to an instance method has that instance as its Target, so the
            // default and exception UT1 callbacks are filtered out. For example, with the
            // defaults, IsConversionDefined(UniversalTime1, CoordinatedUniversalTime) returns
            // false even though Convert succeeds.
            return callback != null 
                && !(callback.Target is IdentityTimeStandardConverter)
                && !(callback.Target is ExceptionConversionCallback);
        }
        #endregion
        /// <summary>
        /// Built once during static initialization, so the environment variable is read only then,
        /// and changing it later has no effect on this process.
        /// </summary>
        private static readonly FormatConverter<JulianDate, TimeStandard>
            s_converter = CreateConverter();
    }
}
