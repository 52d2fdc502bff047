using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Hypot returns sqrt(a*a + b*b) by scaling with the larger magnitude, so squaring never
    /// overflows for large inputs. Example: a = 3, b = 4 gives ratio 0.75 and 4 * sqrt(1.5625) = 5.
    /// </summary>
    internal static class Maths
    {
        public static double Hypot(double a, double b)
        {
            double result;
            if (Math.Abs(a) > Math.Abs(b))
            {
                result = b / a;
                result = Math.Abs(a) * Math.Sqrt(1.0 + result * result);
            }
            else if (b != 0.0)
            {
                result = a / b;
                result = Math.Abs(b) * Math.Sqrt(1.0 + result * result);
            }
            else
            {
                // Both inputs are zero; returning 0 here avoids the 0/0 division.
                result = 0.0;
            }

            return result;
        }
    }

    /// <summary>
    /// A three dimensional coordinate representation with two angles (in radians) and a radius.
    /// </summary>
    /// <remarks>For <see cref="Longitude"/>, 0 radians is equal to 0 degrees.  Increasing in the positive direction.
    /// </remarks>
    [CSToJavaImmutableValueType]
    public struct LongitudeLatitudeRadius : IEquatable<LongitudeLatitudeRadius>
    {
        /// <summary>
        /// Angles are in radians and the radius is in meters, matching the constructor parameters.
        /// </summary>
        double m_longitude;
        double m_latitude;
        double m_radius;

        /// <summary>
        /// Gets a structure with all values equal to zero.
        /// </summary>
        public static LongitudeLatitudeRadius Zero
        {
            get
            {
                return s_zero;
            }
        }

        /// <summary>
        /// Gets the longitude of this instance.
        /// </summary>
        public double Longitude
        {
            get { return m_longitude; }
        }

        /// <summary>
        /// Gets the latitude of this instance.
        /// </summary>
        public double Latitude
        {
            get { return m_latitude; }
        }

        /// <summary>
        /// Gets the radius of this instance.
        /// </summary>
        public double Radius
        {
            get { return m_radius; }
        }

        /// <summary>
        /// Gets the number of elements in this instance.
        /// </summary>
        public int Length
        {
            get { return s_length; }
        }

        /// <summary>
        /// Gets the element at the provided index.
        /// </summary>
        /// <param name="index">The index of the element.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is greater than or equal to <see cref="Length"/> or less than zero.</exception>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return Longitude;
                    case 1:
                        return Latitude;
                    case 2:
                        return Radius;
                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        /// <summary>
        /// Converts Cartesian motion to LongitudeLatitudeRadius motion.
        /// </summary>
        /// <param name="motion">The Cartesian coordinates.</param>
        /// <param name="order">The order of the conversion, 0 for only the value, 1 for the value and first derivative, etc.</param>
        /// <returns>The LongitudeLatitudeRadius motion.</returns>
        public static Motion<LongitudeLatitudeRadius> ConvertMotion(Motion<Cartesian> motion, int order)
        {
            // The order is clamped to what the input motion holds; any order above 1 still
            // produces only the value and first derivative.
            order = Math.Min(order, motion.Order);

            double x = motion.Value.X;
            double y = motion.Value.Y;
            double z = motion.Value.Z;
            // Distance from the Z axis, used to detect positions over the poles.
            double r = Math.Sqrt(x * x + y * y);
            double magnitude = motion.Value.Magnitude;
            double speed = order >= 1 ? motion.FirstDerivative.Magnitude : 0.0;

            double latitude;
            double longitude;
            // At the origin the position has no direction, so the angles come from the velocity
            // direction when there is meaningful motion and are zero otherwise.
            if (magnitude < 1.0E-8)
            {
                if (order >= 1 && speed > 1E-10)
                {
                    var s = motion.FirstDerivative.Z / speed;
                    // Rounding can push the ratio slightly above 1, where Math.Asin would return
                    // NaN.
                    if (s > 1.0)
                        s = 1.0;

                    latitude = Math.Asin(s);
                    longitude = Math.Atan2(motion.FirstDerivative.Y, motion.FirstDerivative.X);
                }
                else
                {
                    latitude = 0.0;
                    longitude = 0.0;
                }
            }
            else if (r / magnitude < 1.0E-8)
            {
                if (order >= 1)
                {
                    longitude = Math.Atan2(motion.FirstDerivative.Y, motion.FirstDerivative.X);
                }
                else
                {
                    longitude = 0.0;
                }

                if (z >= 0.0)
                {
                    latitude = Constants.HalfPi;
                }
                else
                {
                    latitude = -Constants.HalfPi;
                }
            }
            else
            {
                var s = z / magnitude;
                if (s > 1.0)
                    s = 1.0;

                latitude = Math.Asin(s);
                longitude = Math.Atan2(y, x);
            }

            // The radius is the full distance from the origin, not the distance from the Z axis.
            var position = new LongitudeLatitudeRadius(longitude, latitude, magnitude);

            if (order == 0)
            {
                return new Motion<LongitudeLatitudeRadius>(new[] { position });
            }

            var dx = motion.FirstDerivative.X;
            var dy = motion.FirstDerivative.Y;
            var dz = motion.FirstDerivative.Z;

            LongitudeLatitudeRadius velocity;
            // The velocity branches follow the same three cases as the position, so the angle
            // rates match the angles chosen above.
            if (magnitude < 1.0E-8)
            {
                // Position close to zero
                velocity = new LongitudeLatitudeRadius(0.0, 0.0, speed);
            }
            else if (r / magnitude < 1.0E-8)
            {
                // Position close to Z axis. Tangential speed is wrong because it neglects Z component. Assume Euler angle rate closure.
                var radialSpeed = motion.Value.Dot(motion.FirstDerivative) / magnitude;
                // The longitude rate is the speed not along the radius divided by the distance;
                // the latitude rate is taken as zero in this case.
                velocity = new LongitudeLatitudeRadius(Math.Sqrt(speed * speed - radialSpeed * radialSpeed) / magnitude, 0.0,
                    radialSpeed);
            }
            else
            {
                // dr is the rate of change of the distance from the Z axis; p and t are the
                // longitude and latitude rates in radians per second, and the last element is the
                // radial speed. Example: position (1, 0, 0) with velocity (0, 1, 0) gives p = 1, t
                // = 0 and radial speed 0.
                var dr = (x * dx + y * dy) / r;
                var p = (dy * Math.Cos(longitude) - dx * Math.Sin(longitude)) / r;
                var t = (dz * Math.Cos(latitude) - dr * Math.Sin(latitude)) / magnitude;
                velocity = new LongitudeLatitudeRadius(p, t, motion.Value.Dot(motion.FirstDerivative) / magnitude);
            }

            return new Motion<LongitudeLatitudeRadius>(new[] { position, velocity });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudeLatitudeRadius"/> structure from an array.
        /// </summary>
        /// <param name="elements">The array.</param>
        /// <param name="startIndex">The index to begin at.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elements"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="elements"/> contains less than the expected number of elements or startIndex is out of bounds.</exception>
        public LongitudeLatitudeRadius(double[] elements, int startIndex)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // At least three elements must remain from startIndex. Example: for a five-element
            // array, startIndex 2 is accepted and 3 is rejected.
            if (startIndex >= elements.Length
                || elements.Length - startIndex < s_length)
            {
                throw new ArgumentOutOfRangeException("elements",
                    String.Format(CultureInfo.CurrentCulture, CoreLocalization.MustBeConstructedFromSpecificNumberOfElements, typeof(LongitudeLatitudeRadius), s_length));
            }

            m_longitude = elements[startIndex];
            m_latitude = elements[startIndex + 1];
            m_radius = elements[startIndex + 2];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudeLatitudeRadius"/> structure from an array.
        /// </summary>
        /// <param name="elements">The array.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elements"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="elements"/> contains less than the expected number of elements.</exception>
        public LongitudeLatitudeRadius(double[] elements)
            : this(elements, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudeLatitudeRadius"/> structure.
        /// </summary>
        /// <param name="longitude">The longitude (in radians).</param>
        /// <param name="latitude">The latitude (in radians).</param>
        /// <param name="radius">The radius (in meters).</param>
        public LongitudeLatitudeRadius(double longitude, double latitude, double radius)
        {
            m_longitude = longitude;
            m_latitude = latitude;
            m_radius = radius;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudeLatitudeRadius"/> structure.
        /// </summary>
        /// <param name="coordinates">Spherical coordinates.</param>
        public LongitudeLatitudeRadius(Spherical coordinates)
        {
            // Cone is measured from +Z, so latitude is its complement. Example: cone 0 gives
            // latitude π/2.
            m_longitude = coordinates.Clock;
            m_latitude = Constants.HalfPi - coordinates.Cone;
            m_radius = coordinates.Magnitude;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudeLatitudeRadius"/> structure.
        /// </summary>
        /// <param name="coordinates">Cylindrical coordinates.</param>
        public LongitudeLatitudeRadius(Cylindrical coordinates)
            : this(new Spherical(coordinates))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudeLatitudeRadius"/> structure.
        /// </summary>
        /// <param name="coordinates">Cartesian coordinates.</param>
        public LongitudeLatitudeRadius(Cartesian coordinates)
            : this(new Spherical(coordinates))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LongitudeLatitudeRadius"/> structure.
        /// </summary>
        /// <param name="coordinates">Azimuth-elevation-range coordinates.</param>
        public LongitudeLatitudeRadius(AzimuthElevationRange coordinates)
            : this(new Spherical(coordinates))
        {
        }

        /// <summary>
        /// Determines whether an object is the same as this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>True if both objects are equal; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            return (obj is LongitudeLatitudeRadius) && Equals((LongitudeLatitudeRadius)obj);
        }

        /// <summary>
        /// Determines if two <see cref="LongitudeLatitudeRadius"/> instances are equal.
        /// </summary>
        /// <param name="other">The object.</param>
        /// <param name="epsilon">The epsilon tolerance.</param>
        /// <returns>A value indicating if the two objects are equal.</returns>
        public bool EqualsEpsilon(LongitudeLatitudeRadius other, double epsilon)
        {
            // Each component must differ by strictly less than epsilon; longitudes that differ by
            // a full turn are not equal.
            return
                Math.Abs(Longitude - other.Longitude) < epsilon &&
                Math.Abs(Latitude - other.Latitude) < epsilon &&
                Math.Abs(Radius - other.Radius) < epsilon;
        }

        /// <summary>
        /// Computes the hashcode for this object.
        /// </summary>
        /// <returns>The hashcode.</returns>
        public override int GetHashCode()
        {
            // Equal instances give equal hash codes; swapped components also collide because XOR
            // ignores order.
            return
                m_longitude.GetHashCode() ^
                m_latitude.GetHashCode() ^
                m_radius.GetHashCode();
        }

        /// <summary>
        /// Returns a string representing this instance.
        /// </summary>
        /// <returns>A string representing this instance.</returns>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder(80);

            sb.Append(m_longitude.ToString(CultureInfo.CurrentCulture));
            sb.Append(", ");
            sb.Append(m_latitude.ToString(CultureInfo.CurrentCulture));
            sb.Append(", ");
            sb.Append(m_radius.ToString(CultureInfo.CurrentCulture));

            return sb.ToString();
        }

        /// <summary>
        /// Determines if two <see cref="LongitudeLatitudeRadius"/> instances are equal.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns>A value indicating if the two objects are equal.</returns>
        public static bool operator ==(LongitudeLatitudeRadius left, LongitudeLatitudeRadius right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines if two <see cref="LongitudeLatitudeRadius"/> instances are not equal.
        /// </summary>
        /// <param name="left">The left object.</param>
        /// <param name="right">The right object.</param>
        /// <returns>A value indicating if the two objects are not equal.</returns>
        public static bool operator !=(LongitudeLatitudeRadius left, LongitudeLatitudeRadius right)
        {
            return !left.Equals(right);
        }

        static readonly int s_length = 3;
        static readonly LongitudeLatitudeRadius s_zero = new LongitudeLatitudeRadius(0.0, 0.0, 0.0);

        #region IEquatable<LongitudeLatitudeRadius> Members

        /// <summary>
        /// Determines whether the specified object is the same as this instance.
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        /// <returns>A value indicated whether the objects are the same.</returns>
        public bool Equals(LongitudeLatitudeRadius other)
        {
            // Exact comparison with no tolerance; a NaN component makes an instance unequal even
            // to itself.
            return
                Longitude == other.Longitude &&
                Latitude == other.Latitude &&
                Radius == other.Radius;
        }

        #endregion
    }
}
