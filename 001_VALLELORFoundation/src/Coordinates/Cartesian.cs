using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A set of rectangular (X, Y, Z) coordinates in three-dimensional space.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Cartesian : IEquatable<Cartesian>
    {
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        private static readonly Cartesian s_zero = new Cartesian(0.0, 0.0, 0.0);
        private static readonly Cartesian s_undefined = new Cartesian(Double.NaN, Double.NaN, Double.NaN);

        /// <summary>The number of elements in a Cartesian, always 3.</summary>
        internal const int s_length = 3;

        /// <summary>
        /// Initializes a set of <see cref="Cartesian"/> coordinates from the given x, y and z values.
        /// </summary>
        public Cartesian(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>
        /// Initializes a set of <see cref="Cartesian"/> coordinates from three elements of an array,
        /// starting at <paramref name="startIndex"/>.
        /// </summary>
        public Cartesian(double[] elements, int startIndex)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            if (startIndex < 0 || startIndex >= elements.Length || elements.Length - startIndex < s_length)
            {
                throw new ArgumentOutOfRangeException("elements",
                    String.Format(CultureInfo.CurrentCulture, CoreLocalization.MustBeConstructedFromSpecificNumberOfElements, typeof(Cartesian), s_length));
            }
            m_x = elements[startIndex];
            m_y = elements[startIndex + 1];
            m_z = elements[startIndex + 2];
        }

        /// <summary>
        /// Initializes a set of <see cref="Cartesian"/> coordinates from a unit vector.
        /// </summary>
        public Cartesian(UnitCartesian coordinates)
        {
            m_x = coordinates.X;
            m_y = coordinates.Y;
            m_z = coordinates.Z;
        }

        /// <summary>Gets a set of coordinates with all values equal to zero.</summary>
        public static Cartesian Zero
        {
            get { return s_zero; }
        }

        /// <summary>Gets a set of coordinates with all values equal to <see cref="Double.NaN"/>.</summary>
        public static Cartesian Undefined
        {
            get { return s_undefined; }
        }

        /// <summary>Gets the linear coordinate along the positive x-axis.</summary>
        public double X
        {
            get { return m_x; }
        }

        /// <summary>Gets the linear coordinate along the positive y-axis.</summary>
        public double Y
        {
            get { return m_y; }
        }

        /// <summary>Gets the linear coordinate along the positive z-axis.</summary>
        public double Z
        {
            get { return m_z; }
        }

        /// <summary>Gets the element at <paramref name="index"/>: 0 for X, 1 for Y, 2 for Z.</summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return m_x;
                    case 1:
                        return m_y;
                    case 2:
                        return m_z;
                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        /// <summary>Gets the magnitude (length) of this vector.</summary>
        public double Magnitude
        {
            get { return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z); }
        }

        /// <summary>Gets the square of the magnitude of this vector.</summary>
        public double MagnitudeSquared
        {
            get { return m_x * m_x + m_y * m_y + m_z * m_z; }
        }

        /// <summary>Gets a value indicating whether any of the coordinates is <see cref="Double.NaN"/>.</summary>
        public bool IsUndefined
        {
            get { return Double.IsNaN(m_x) || Double.IsNaN(m_y) || Double.IsNaN(m_z); }
        }

        /// <summary>Gets a value indicating whether all of the coordinates are zero.</summary>
        public bool HasZeroMagnitude
        {
            get { return m_x == 0.0 && m_y == 0.0 && m_z == 0.0; }
        }

        /// <summary>
        /// Gets the axis which is most orthogonal to this instance: the one of its smallest component.
        /// </summary>
        public UnitCartesian MostOrthogonalAxis
        {
            get
            {
                double x = Math.Abs(m_x);
                double y = Math.Abs(m_y);
                double z = Math.Abs(m_z);
                if (x < y)
                {
                    return x < z ? UnitCartesian.UnitX : UnitCartesian.UnitZ;
                }
                return y < z ? UnitCartesian.UnitY : UnitCartesian.UnitZ;
            }
        }

        /// <summary>Forms a unit vector from this vector.</summary>
        /// <exception cref="DivideByZeroException">The magnitude is zero.</exception>
        /// <exception cref="NotFiniteNumberException">The magnitude is infinite.</exception>
        public UnitCartesian Normalize()
        {
            return new UnitCartesian(m_x, m_y, m_z);
        }

        /// <summary>Forms a unit vector from this vector and gives its original magnitude.</summary>
        public UnitCartesian Normalize(out double magnitude)
        {
            return new UnitCartesian(m_x, m_y, m_z, out magnitude);
        }

        /// <summary>Inverts (negates) this vector.</summary>
        public Cartesian Invert()
        {
            return new Cartesian(-m_x, -m_y, -m_z);
        }

        /// <summary>Multiplies this vector by a scalar.</summary>
        public Cartesian Multiply(double scalar)
        {
            return new Cartesian(m_x * scalar, m_y * scalar, m_z * scalar);
        }

        /// <summary>Divides this vector by a scalar.</summary>
        public Cartesian Divide(double scalar)
        {
            return new Cartesian(m_x / scalar, m_y / scalar, m_z / scalar);
        }

        /// <summary>Adds another vector to this one.</summary>
        public Cartesian Add(Cartesian other)
        {
            return new Cartesian(m_x + other.m_x, m_y + other.m_y, m_z + other.m_z);
        }

        /// <summary>Subtracts another vector from this one.</summary>
        public Cartesian Subtract(Cartesian other)
        {
            return new Cartesian(m_x - other.m_x, m_y - other.m_y, m_z - other.m_z);
        }

        /// <summary>Divides each coordinate by the matching coordinate of <paramref name="other"/>.</summary>
        public Cartesian ElementDivide(Cartesian other)
        {
            return new Cartesian(m_x / other.m_x, m_y / other.m_y, m_z / other.m_z);
        }

        /// <summary>Forms the dot product of this vector and another.</summary>
        public double Dot(Cartesian other)
        {
            return m_x * other.m_x + m_y * other.m_y + m_z * other.m_z;
        }

        /// <summary>Forms the dot product of this vector and a unit vector.</summary>
        public double Dot(UnitCartesian other)
        {
            return m_x * other.X + m_y * other.Y + m_z * other.Z;
        }

        /// <summary>Forms the cross product of this vector and another (this × other).</summary>
        public Cartesian Cross(Cartesian other)
        {
            return new Cartesian(m_y * other.m_z - m_z * other.m_y,
                                 m_z * other.m_x - m_x * other.m_z,
                                 m_x * other.m_y - m_y * other.m_x);
        }

        /// <summary>Forms the cross product of this vector and a unit vector (this × other).</summary>
        public Cartesian Cross(UnitCartesian other)
        {
            return Cross(new Cartesian(other));
        }

        /// <summary>
        /// Gives the angle in radians, in [0, π], between this vector and another.
        /// </summary>
        public double AngleBetween(Cartesian other)
        {
            // Atan2 of |a×b| and a·b keeps precision near 0 and π, where Acos would not.
            return Math.Atan2(Cross(other).Magnitude, Dot(other));
        }

        /// <summary>
        /// Expresses this vector in the axes reached by the given rotation: the rotation's
        /// matrix times this vector.
        /// </summary>
        public Cartesian Rotate(UnitQuaternion rotation)
        {
            return new Matrix3By3(rotation).Multiply(this);
        }

        /// <summary>Applies a rotation matrix to this vector (the matrix times this vector).</summary>
        public Cartesian Rotate(Matrix3By3 rotation)
        {
            return rotation.Multiply(this);
        }

        /// <summary>
        /// Converts the motion of a set of <see cref="LongitudeLatitudeRadius"/> coordinates
        /// into the motion of the Cartesian position, up to second order.
        /// </summary>
        public static Motion<Cartesian> ConvertMotion(Motion<LongitudeLatitudeRadius> motion, int order)
        {
            order = Math.Min(Math.Min(order, motion.Order), 2);
            LongitudeLatitudeRadius value = motion.Value;
            double cosLon = Math.Cos(value.Longitude);
            double sinLon = Math.Sin(value.Longitude);
            double cosLat = Math.Cos(value.Latitude);
            double sinLat = Math.Sin(value.Latitude);
            double r = value.Radius;

            Cartesian position = new Cartesian(r * cosLat * cosLon, r * cosLat * sinLon, r * sinLat);
            if (order < 1)
            {
                return new Motion<Cartesian>(position);
            }

            // Unit vectors: radial (up), east and north of the point.
            Cartesian up = new Cartesian(cosLat * cosLon, cosLat * sinLon, sinLat);
            Cartesian east = new Cartesian(-sinLon, cosLon, 0.0);
            Cartesian north = new Cartesian(-sinLat * cosLon, -sinLat * sinLon, cosLat);

            LongitudeLatitudeRadius rate = motion.FirstDerivative;
            double lonDot = rate.Longitude;
            double latDot = rate.Latitude;
            double rDot = rate.Radius;
            Cartesian velocity = rDot * up + (r * cosLat * lonDot) * east + (r * latDot) * north;
            if (order < 2)
            {
                return new Motion<Cartesian>(position, velocity);
            }

            LongitudeLatitudeRadius second = motion.SecondDerivative;
            double lonDDot = second.Longitude;
            double latDDot = second.Latitude;
            double rDDot = second.Radius;
            // Rates of the unit vectors: up' = lat'·north + lon'·cosLat·east,
            // east' = -lon'·(cosLat·up - sinLat·north), north' = -lat'·up - lon'·sinLat·east.
            Cartesian upDot = latDot * north + (lonDot * cosLat) * east;
            Cartesian eastDot = -lonDot * (cosLat * up - sinLat * north);
            Cartesian northDot = -latDot * up - (lonDot * sinLat) * east;

            Cartesian acceleration = rDDot * up + rDot * upDot
                                     + (rDot * cosLat * lonDot - r * sinLat * latDot * lonDot + r * cosLat * lonDDot) * east
                                     + (r * cosLat * lonDot) * eastDot
                                     + (rDot * latDot + r * latDDot) * north
                                     + (r * latDot) * northDot;
            return new Motion<Cartesian>(position, velocity, acceleration);
        }

        /// <summary>Adds two vectors.</summary>
        public static Cartesian operator +(Cartesian left, Cartesian right)
        {
            return left.Add(right);
        }

        /// <summary>Subtracts one vector from another.</summary>
        public static Cartesian operator -(Cartesian left, Cartesian right)
        {
            return left.Subtract(right);
        }

        /// <summary>Negates a vector.</summary>
        public static Cartesian operator -(Cartesian coordinates)
        {
            return coordinates.Invert();
        }

        /// <summary>Multiplies a vector by a scalar.</summary>
        public static Cartesian operator *(Cartesian left, double right)
        {
            return left.Multiply(right);
        }

        /// <summary>Multiplies a vector by a scalar.</summary>
        public static Cartesian operator *(double left, Cartesian right)
        {
            return right.Multiply(left);
        }

        /// <summary>Divides a vector by a scalar.</summary>
        public static Cartesian operator /(Cartesian left, double right)
        {
            return left.Divide(right);
        }

        /// <summary>Multiplies a row vector by a matrix: element j of the result is the sum over i of left[i] times right[i, j].</summary>
        public static Cartesian operator *(Cartesian left, Matrix3By3 right)
        {
            return right.Transpose().Multiply(left);
        }

        /// <summary>Converts a unit vector to a vector of magnitude one.</summary>
        public static implicit operator Cartesian(UnitCartesian coordinates)
        {
            return new Cartesian(coordinates);
        }

        /// <summary>Tells whether two vectors are exactly equal.</summary>
        public static bool operator ==(Cartesian left, Cartesian right)
        {
            return left.Equals(right);
        }

        /// <summary>Tells whether two vectors differ.</summary>
        public static bool operator !=(Cartesian left, Cartesian right)
        {
            return !left.Equals(right);
        }

        /// <summary>Tells whether each coordinate of this vector is within <paramref name="epsilon"/> of the other's.</summary>
        public bool EqualsEpsilon(Cartesian other, double epsilon)
        {
            return Math.Abs(m_x - other.m_x) < epsilon &&
                   Math.Abs(m_y - other.m_y) < epsilon &&
                   Math.Abs(m_z - other.m_z) < epsilon;
        }

        /// <inheritdoc/>
        public bool Equals(Cartesian other)
        {
            return m_x == other.m_x && m_y == other.m_y && m_z == other.m_z;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Cartesian && Equals((Cartesian)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        }

        /// <summary>Returns the coordinates as "x, y, z".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(80);
            builder.Append(m_x.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_y.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_z.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }
    }
}
