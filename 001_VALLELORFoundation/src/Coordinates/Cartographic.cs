using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A position on or above an ellipsoid given by its planetodetic longitude and latitude, in
    /// radians, and its height above the surface.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Cartographic : IEquatable<Cartographic>
    {
        private readonly double m_longitude;
        private readonly double m_latitude;
        private readonly double m_height;

        private static readonly Cartographic s_zero = new Cartographic(0.0, 0.0, 0.0);

        /// <summary>Initializes a position from its longitude, latitude (radians) and height.</summary>
        public Cartographic(double longitude, double latitude, double height)
        {
            m_longitude = longitude;
            m_latitude = latitude;
            m_height = height;
        }

        /// <summary>Gets the position with all coordinates zero.</summary>
        public static Cartographic Zero
        {
            get { return s_zero; }
        }

        /// <summary>Gets the longitude, in radians.</summary>
        public double Longitude
        {
            get { return m_longitude; }
        }

        /// <summary>Gets the latitude, in radians.</summary>
        public double Latitude
        {
            get { return m_latitude; }
        }

        /// <summary>Gets the height above the surface.</summary>
        public double Height
        {
            get { return m_height; }
        }

        /// <summary>Tells whether each coordinate is within <paramref name="epsilon"/> of the other's.</summary>
        public bool EqualsEpsilon(Cartographic other, double epsilon)
        {
            return Math.Abs(m_longitude - other.m_longitude) < epsilon &&
                   Math.Abs(m_latitude - other.m_latitude) < epsilon &&
                   Math.Abs(m_height - other.m_height) < epsilon;
        }

        /// <inheritdoc/>
        public bool Equals(Cartographic other)
        {
            return m_longitude == other.m_longitude && m_latitude == other.m_latitude && m_height == other.m_height;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Cartographic && Equals((Cartographic)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_longitude.GetHashCode() ^ (m_latitude.GetHashCode() * 397) ^ (m_height.GetHashCode() * 7919);
        }

        /// <summary>Tells whether two positions are exactly equal.</summary>
        public static bool operator ==(Cartographic left, Cartographic right)
        {
            return left.Equals(right);
        }

        /// <summary>Tells whether two positions differ.</summary>
        public static bool operator !=(Cartographic left, Cartographic right)
        {
            return !left.Equals(right);
        }

        /// <summary>Returns the coordinates as "longitude, latitude, height".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(80);
            builder.Append(m_longitude.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_latitude.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_height.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }
    }
}
