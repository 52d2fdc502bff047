using System;
using System.Globalization;
using System.Text;
using VALLELOR.Foundation.Infrastructure;


namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Represents a calculated universal transverse mercator (UTM) value.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct UniversalTransverseMercator : IEquatable<UniversalTransverseMercator>
    {
        #region Fields
        private readonly int m_zone;
        private readonly PoleIndicator m_hemisphere;
        private readonly double m_easting;
        private readonly double m_northing;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a universal transverse mercator (UTM) value that is undefined.
        /// </summary>
        public static UniversalTransverseMercator Undefined
        {
            get { return s_undefined; }
        }


        /// <summary>
        /// Gets a universal transverse mercator (UTM) zone.
        /// </summary>
        public int Zone
        {
            get { return m_zone; }
        }


        /// <summary>
        /// Gets a universal transverse mercator (UTM) hemisphere.
        /// </summary>
        public PoleIndicator Hemisphere
        {
            get { return m_hemisphere; }
        }


        /// <summary>
        /// Gets a universal transverse mercator (UTM) easting.
        /// </summary>
        public double Easting
        {
            get { return m_easting; }
        }


        /// <summary>
        /// Gets a universal transverse mercator (UTM) northing.
        /// </summary>
        public double Northing
        {
            get { return m_northing; }
        }


        /// <summary>
        /// Gets whether this <see cref="UniversalTransverseMercator"/> is defined or not.
        /// </summary>
        public bool IsUndefined
        {
            get
            {
                // The constructor doesn't check anything, so this is the only range test: zone
                // 1–60, hemisphere North or South, and neither coordinate NaN. Easting and
                // northing have no bounds.
                return !(m_zone >= 1 && m_zone <= 60 && (m_hemisphere == PoleIndicator.North || m_hemisphere == PoleIndicator.South)
                  && !double.IsNaN(m_easting) && !double.IsNaN(m_northing));
            }
        }
        #endregion // Properties

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="UniversalTransverseMercator"/> structure.
        /// </summary>
        /// <param name="zone">UTM zone that should be an integer between 1 and 60.</param>
        /// <param name="hemisphere">The hemisphere, north or south.</param>
        /// <param name="easting">Easting value</param>
        /// <param name="northing">Northing value</param>
        public UniversalTransverseMercator(int zone, PoleIndicator hemisphere, double easting, double northing)
        {
            // Stored unchecked. An out-of-range zone or a Neither hemisphere shows up only through
            // IsUndefined.
            m_zone = zone;
            m_hemisphere = hemisphere;
            m_easting = easting;
            m_northing = northing;
        }
        #endregion

        #region General methods
        /// <summary>
        /// Determines whether the specified System.Object is equal to the current UniversalTransverseMercator.
        /// </summary>
        /// <param name="obj">System.Object to compare with the current UniversalTransverseMercator.</param>
        /// <returns>
        /// True if the specified System.Object is equal to the current UniversalTransverseMercator; otherwise false.
        /// </returns>
        public override bool Equals(object obj)
        {
            return (obj is UniversalTransverseMercator && Equals((UniversalTransverseMercator)obj));
        }


        /// <summary>
        /// Determines whether the specified UniversalTransverseMercator is equal to the current UniversalTransverseMercator, within the specified epsilon.
        /// </summary>
        /// <param name="other">UniversalTransverseMercator to compare with the current UniversalTransverseMercator.</param>
        /// <param name="epsilon">Value representing the maximum allowable amount by which UniversalTransverseMercator values may differ in order to still be considered equal.</param>
        /// <returns>
        /// True if the specified UniversalTransverseMercator is equal to the current UniversalTransverseMercator, within the specified epsilon; otherwise false.
        /// </returns>
        public bool EqualsEpsilon(UniversalTransverseMercator other, double epsilon)
        {
            // Zone and hemisphere must match exactly, and each coordinate must differ by strictly
            // less than epsilon. Example: eastings 500000.0 and 500000.4 match with epsilon 0.5
            // but not with 0.4. A NaN coordinate never matches, and an epsilon of 0 never matches.
            return Zone == other.Zone &&
                Hemisphere == other.Hemisphere &&
                Math.Abs(Easting - other.Easting) < epsilon &&
                Math.Abs(Northing - other.Northing) < epsilon;
        }


        /// <summary>
        /// When overridden returns a value that is suitable for storing this object in a hash table.
        /// </summary>
        /// <returns>A hash value.</returns>
        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares, so values equal under
            // EqualsEpsilon can still hash differently.
            return HashCode.Combine(m_zone.GetHashCode(), m_hemisphere.GetHashCode(), m_easting.GetHashCode(), m_northing.GetHashCode());
        }


        /// <summary>
        /// Returns a string representation of this UniversalTransverseMercator
        /// </summary>
        /// <returns>
        /// A human readable string representation of this UniversalTransverseMercator.
        /// </returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(80);
            // Formatted with the current culture, so the text, such as the decimal separator,
            // differs between locales.
            builder.Append(m_zone.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_hemisphere.ToString());
            builder.Append(", ");
            builder.Append(m_easting.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_northing.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }
        #endregion

        #region Overloaded operators
        /// <summary>
        /// Determines if two UniversalTransverseMercators are exactly equal by performing an
        /// exact Equals on the exact point and hemisphere.
        /// </summary>
        /// <param name="left"> The first UniversalTransverseMercator.</param>
        /// <param name="right"> The second UniversalTransverseMercator.</param>
        /// <returns>True if the UniversalTransverseMercators are equal; false otherwise.</returns>
        public static bool operator ==(UniversalTransverseMercator left, UniversalTransverseMercator right)
        {
            return left.Equals(right);
        }


        /// <summary>
        /// Determines if two UniversalTransverseMercators are not exactly equal by performing an
        /// exact Equals on the exact point and hemisphere.
        /// </summary>
        /// <param name="left"> The first UniversalTransverseMercator.</param>
        /// <param name="right"> The second UniversalTransverseMercator.</param>
        /// <returns>True if the UniversalTransverseMercators are not equal; false otherwise.</returns>
        public static bool operator !=(UniversalTransverseMercator left, UniversalTransverseMercator right)
        {
            return !left.Equals(right);
        }
        #endregion

        #region IEquatable<UniversalTransverseMercator> Members
        /// <summary>
        /// Determines if this UniversalTransverseMercator and the specified one are the same by
        /// performing an exact Equals on the contents of the zones, hemisphere, and eastings and northings.
        /// </summary>
        /// <param name="other">UniversalTransverseMercator to compare against.</param>
        /// <returns>True if the UniversalTransverseMercators are equal; false otherwise.</returns>
        public bool Equals(UniversalTransverseMercator other)
        {
            // Exact comparison, so a NaN coordinate never equals itself and Undefined == Undefined
            // is false. Use IsUndefined to test for it.
            return (other.m_zone == m_zone && other.m_hemisphere == m_hemisphere &&
                other.m_easting == m_easting && other.m_northing == m_northing);
        }
        #endregion

        #region Private Members
        #region Class members
        /// <summary>
        /// Zone 0, hemisphere Neither and NaN coordinates each fail the IsUndefined checks.
        /// </summary>
        private static readonly UniversalTransverseMercator s_undefined = new UniversalTransverseMercator(0, PoleIndicator.Neither, double.NaN, double.NaN);
        #endregion
        #endregion
    }
}
