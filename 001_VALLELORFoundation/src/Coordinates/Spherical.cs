using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Spherical coordinates: a clock angle in the x-y plane measured from +X toward +Y, a cone
    /// angle measured from +Z, and a magnitude.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Spherical : IEquatable<Spherical>
    {
        private readonly double m_clock;
        private readonly double m_cone;
        private readonly double m_magnitude;

        /// <summary>Initializes spherical coordinates from the position given by Cartesian coordinates.</summary>
        public Spherical(Cartesian coordinates)
        {
            double x = coordinates.X;
            double y = coordinates.Y;
            double z = coordinates.Z;
            // Atan2 gives clock in (-π, π] and cone in [0, π]; the origin gives zeros.
            m_clock = Math.Atan2(y, x);
            m_cone = Math.Atan2(Math.Sqrt(x * x + y * y), z);
            m_magnitude = coordinates.Magnitude;
        }

        /// <summary>Initializes spherical coordinates from cylindrical ones.</summary>
        public Spherical(Cylindrical coordinates)
        {
            m_clock = coordinates.Clock;
            m_cone = Math.Atan2(coordinates.Radial, coordinates.Z);
            m_magnitude = Math.Sqrt(coordinates.Radial * coordinates.Radial + coordinates.Z * coordinates.Z);
        }

        /// <summary>Initializes spherical coordinates from longitude, latitude and radius.</summary>
        public Spherical(LongitudeLatitudeRadius coordinates)
        {
            m_clock = coordinates.Longitude;
            m_cone = Constants.HalfPi - coordinates.Latitude;
            m_magnitude = coordinates.Radius;
        }

        /// <summary>
        /// Initializes spherical coordinates from azimuth, elevation and range, whose axes have
        /// positive elevation toward -Z (see <see cref="Cylindrical(AzimuthElevationRange)"/>).
        /// </summary>
        public Spherical(AzimuthElevationRange coordinates)
        {
            m_clock = coordinates.Azimuth;
            m_cone = Constants.HalfPi + coordinates.Elevation;
            m_magnitude = coordinates.Range;
        }

        /// <summary>Gets the clock angle, in radians.</summary>
        public double Clock
        {
            get { return m_clock; }
        }

        /// <summary>Gets the cone angle, in radians.</summary>
        public double Cone
        {
            get { return m_cone; }
        }

        /// <summary>Gets the magnitude.</summary>
        public double Magnitude
        {
            get { return m_magnitude; }
        }

        /// <inheritdoc/>
        public bool Equals(Spherical other)
        {
            return m_clock == other.m_clock && m_cone == other.m_cone && m_magnitude == other.m_magnitude;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Spherical && Equals((Spherical)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_clock.GetHashCode() ^ (m_cone.GetHashCode() * 397) ^ (m_magnitude.GetHashCode() * 7919);
        }

        /// <summary>Returns the coordinates as "clock, cone, magnitude".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(80);
            builder.Append(m_clock.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_cone.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_magnitude.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }
    }
}
