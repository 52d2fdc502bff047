using System;
using System.Globalization;
using System.Text;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Universal Polar Stereographic coordinates: the polar region (north or south) and the
    /// easting and northing, in meters, within it.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct UniversalPolarStereographic : IEquatable<UniversalPolarStereographic>
    {
        private readonly PoleIndicator m_hemisphere;
        private readonly double m_easting;
        private readonly double m_northing;

        private static readonly UniversalPolarStereographic s_undefined = new UniversalPolarStereographic(PoleIndicator.Neither, Double.NaN, Double.NaN);

        /// <summary>Initializes coordinates from the polar region, the easting and the northing.</summary>
        public UniversalPolarStereographic(PoleIndicator hemisphere, double easting, double northing)
        {
            m_hemisphere = hemisphere;
            m_easting = easting;
            m_northing = northing;
        }

        /// <summary>Gets coordinates in neither polar region, with NaN easting and northing.</summary>
        public static UniversalPolarStereographic Undefined
        {
            get { return s_undefined; }
        }

        /// <summary>Gets the polar region: <see cref="PoleIndicator.North"/> or <see cref="PoleIndicator.South"/>.</summary>
        public PoleIndicator Hemisphere
        {
            get { return m_hemisphere; }
        }

        /// <summary>Gets the easting, in meters.</summary>
        public double Easting
        {
            get { return m_easting; }
        }

        /// <summary>Gets the northing, in meters.</summary>
        public double Northing
        {
            get { return m_northing; }
        }

        /// <inheritdoc/>
        public bool Equals(UniversalPolarStereographic other)
        {
            return m_hemisphere == other.m_hemisphere && m_easting == other.m_easting && m_northing == other.m_northing;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is UniversalPolarStereographic && Equals((UniversalPolarStereographic)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCode.Combine(m_hemisphere.GetHashCode(), m_easting.GetHashCode(), m_northing.GetHashCode());
        }

        /// <summary>Returns the coordinates as "hemisphere, easting, northing".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(80);
            builder.Append(m_hemisphere.ToString());
            builder.Append(", ");
            builder.Append(m_easting.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_northing.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }
    }
}
