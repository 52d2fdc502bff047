using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Defines a reference frame for time computations.  The time computed by a time standard may drift from other
    /// time standards or composed time standards.  As produced, these times are typically formatted as a <see cref="JulianDate"/>.
    /// </summary>
    /// <remarks>
    /// The single instance of a time standard may be used to perform time computations referenced against
    /// the time standard.  A referenced time standard is also available as an
    /// arithmetic safe time standard (<see cref="ArithmeticSafeStandard" />) for safe
    /// numeric operations on <see cref="JulianDate" /> instances which are not tied to a specific UTC instant.
    /// </remarks>
    public class TimeStandard : IIndexedFormat
    {
        #region Member Variables

        /// <summary>
        /// The index of this time standard.
        /// </summary>
        private readonly int m_index;

        /// <summary>
        /// The name of the time standard.
        /// </summary>
        private readonly string m_name;

        /// <summary>
        /// The abbreviation of the time standard.
        /// </summary>
        private readonly string m_abbreviation;

        /// <summary>
        /// The arithmetic safe form of this time standard.
        /// </summary>
        private readonly TimeStandard m_arithmeticSafeStandard;

        #endregion

        #region Static Properties

        /// <summary>
        /// <para>
        /// Gets a time standard instance representing international atomic time
        /// (<see href="http://en.wikipedia.org/wiki/International_Atomic_Time">TAI</see>),
        /// or the scale of Universal Time, based on the SI second.
        /// </para>
        /// <para>
        /// TAI represents the weighted average of the time kept by over 200
        /// atomic clocks in over 30 national laboratories around the world.
        /// Its rate is consistent with the definition of the SI second, and
        /// it is maintained by the Bureau International des Poids et Mesures
        /// (BIPM).
        /// </para>
        /// </summary>
        public static TimeStandard InternationalAtomicTime
        {
            get 
            { 
                return s_internationalAtomicTime; 
            }
        }

        /// <summary>
        /// <para>
        /// Gets a time standard instance representing the deprecated terrestrial dynamical time
        /// (TDT).  This time standard is equivalent to TerrestrialTime, with the only
        /// difference being the name.  This standard is deprecated, please use <see cref="TerrestrialTime"/> instead.
        /// </para>
        /// </summary>
        [Obsolete("It is recommended that you use TerrestrialTime instead, which is equivalent.", true)]
        public static TimeStandard TerrestrialDynamicalTime
        {
            get 
            { 
                return s_terrestrialDynamicalTime; 
            }
        }

        /// <summary>
        /// With error set to true, any use of the public property is a compile error, so code in
        /// this assembly reaches the same instance through this accessor.
        /// </summary>
        internal static TimeStandard InternalTerrestrialDynamicalTime
        {
            get 
            { 
                return s_terrestrialDynamicalTime; 
            }
        }

        /// <summary>
        /// <para>
        /// Gets a time standard instance representing terrestrial time
        /// (<see href="http://en.wikipedia.org/wiki/Terrestrial_Time">TT</see>) for the Earth.
        /// </para>
        /// </summary>
        public static TimeStandard TerrestrialTime
        {
            get 
            {
                return s_terrestrialTime; 
            }
        }

        /// <summary>
        /// <para>
        /// Gets a time standard instance representing barycentric dynamical
        /// time (TDB) for our
        /// solar system, barycentered on the Solar System's center of mass.
        /// </para>
        /// </summary>
        public static TimeStandard BarycentricDynamicalTime
        {
            get 
            {
                return s_barycentricDynamicalTime; 
            }
        }

        /// <summary>
        /// <para>
        /// Gets a time standard instance representing Earth's civil time, coordinated universal time
        /// (<see href="http://en.wikipedia.org/wiki/Coordinated_Universal_Time">UTC</see>).  UTC serves as an adjustable
        /// time representation that runs on atomic clock time, kept synched with the Earth's rotation to within 0.9 seconds.
        /// </para>
        /// <para>
        /// Computations using UTC as a basis of comparison are valid only between the 1960 epoch onwards, since this
        /// is when UTC was first defined.
        /// </para>
        /// </summary>
        public static TimeStandard CoordinatedUniversalTime
        {
            get 
            { 
                return s_coordinatedUniversalTime; 
            }
        }

        /// <summary>
        /// <para>
        /// Gets a time standard instance representing global positioning system time.
        /// </para>
        /// </summary>
        public static TimeStandard GlobalPositioningSystemTime
        {
            get 
            { 
                return s_globalPositioningSystemTime; 
            }
        }

        /// <summary>
        /// <para>
        /// Gets a time standard instance which represents universal time 1 (<see href="http://en.wikipedia.org/wiki/Universal_time">UT1</see>).
        /// which is the mean solar time at 0 degrees longitude at the Greenwich zero angle.
        /// </para>
        /// <para>
        /// UT1 is computed as a mean time, and is thus non-uniform since Earth's rotation isn't uniform.
        /// </para>
        /// </summary>
        public static TimeStandard UniversalTime1
        {
            get { return s_universalTime1; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of this time standard.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the abbreviation of this time standard.
        /// </summary>
        public string Abbreviation
        {
            get { return m_abbreviation; }
        }

        /// <summary>
        /// Gets the arithmetic safe form of this time standard.
        /// </summary>
        /// <remarks>
        /// When dealing with
        /// non-arithmetic safe time standard (e.g. <see cref="UniversalTime1">UT1</see>),
        /// it is important to not do direct comparison/arithmetic and those instances must first
        /// be converted into a value in an arithmetic-safe time standard.
        /// </remarks>
        public TimeStandard ArithmeticSafeStandard
        {
            // This is null for every built-in standard except UTC, whose arithmetic-safe form is
            // TAI.
            get { return m_arithmeticSafeStandard; }
        }

        #endregion

        #region IIndexedFormat Members

        /// <summary>
        /// Gets the index of the time standard.
        /// </summary>
        public int Index
        {
            get { return m_index; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeStandard"/> class.
        /// </summary>
        /// <param name="name">The name of the time standard.</param>
        /// <param name="abbreviation">The abbreviation of the time standard.</param>
        /// <param name="arithmeticSafeStandard">The arithmetic safe form of this time standard.</param>
        public TimeStandard(string name, string abbreviation, TimeStandard arithmeticSafeStandard)
        {
            // Each instance, including those made by callers, gets a distinct index that is never
            // reused.
            m_index = GetNextTimeStandardIndex();
            m_name = name;
            m_abbreviation = abbreviation;
            m_arithmeticSafeStandard = arithmeticSafeStandard;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines the name of the time standard.
        /// </summary>
        /// <returns>The name of the time standard.</returns>
        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Private Methods

        private static int GetNextTimeStandardIndex()
        {
            // Increment returns the new value, so subtracting 1 makes the first index 0. The
            // atomic increment keeps indexes distinct when standards are created on several
            // threads.
            return System.Threading.Interlocked.Increment(ref s_nextTimeStandardIndex) - 1;
        }

        #endregion

        #region Private Static Data

        /// <summary>
        /// This field has no initializer on purpose. A "= 0" placed after the instances below would
        /// reset the counter after they had taken their indexes.
        /// </summary>
        private static int s_nextTimeStandardIndex;
        /// <summary>
        /// Static initializers run in textual order, so the built-in standards take indexes 0
        /// through 6 in the order listed. Reordering these lines changes their indexes.
        /// </summary>
        private static readonly TimeStandard s_internationalAtomicTime = new TimeStandard(CoreLocalization.TaiName, CoreLocalization.TaiAbbreviation, null);
        private static readonly TimeStandard s_terrestrialTime = new TimeStandard(CoreLocalization.TtName, CoreLocalization.TtAbbreviation, null);
        private static readonly TimeStandard s_terrestrialDynamicalTime = new TimeStandard(CoreLocalization.TdtName, CoreLocalization.TdtAbbreviation, null);
        private static readonly TimeStandard s_barycentricDynamicalTime = new TimeStandard(CoreLocalization.TdbName, CoreLocalization.TdbAbbreviation, null);
        /// <summary>
        /// TAI must be declared above this line, or it would still be null when UTC captures it.
        /// </summary>
        static readonly TimeStandard s_coordinatedUniversalTime = new TimeStandard(CoreLocalization.UtcName, CoreLocalization.UtcAbbreviation, s_internationalAtomicTime);
        private static readonly TimeStandard s_globalPositioningSystemTime = new TimeStandard(CoreLocalization.GpsName, CoreLocalization.GpsAbbreviation, null);
        private static readonly TimeStandard s_universalTime1 = new TimeStandard(CoreLocalization.Ut1Name, CoreLocalization.Ut1Abbreviation, null);
        #endregion
    }
}
