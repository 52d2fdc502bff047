using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A rotation held as a quaternion of unit magnitude, (W, X, Y, Z) with W the scalar part.
    /// </summary>
    /// <remarks>
    /// A rotation of the axes by the angle θ about the direction n is (cos θ/2, sin θ/2 n).
    /// Its matrix (<see cref="Matrix3By3(UnitQuaternion)"/>) takes coordinates in the original axes
    /// to coordinates in the rotated ones, and <c>a * b</c> is the rotation whose matrix is the
    /// matrix of a times the matrix of b, as for <see cref="ElementaryRotation"/>.
    /// </remarks>
    [CSToJavaImmutableValueType]
    public struct UnitQuaternion : IEquatable<UnitQuaternion>
    {
        private readonly double m_w;
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        private static readonly UnitQuaternion s_identity = new UnitQuaternion(1.0, 0.0, 0.0, 0.0, Normalization.Normalized);
        private static readonly UnitQuaternion s_undefined = new UnitQuaternion(Double.NaN, Double.NaN, Double.NaN, Double.NaN, Normalization.Normalized);

        /// <summary>
        /// Initializes a unit quaternion from the given components, normalizing them.
        /// </summary>
        /// <exception cref="DivideByZeroException">The magnitude of the components is zero.</exception>
        /// <exception cref="NotFiniteNumberException">The magnitude of the components is infinite.</exception>
        public UnitQuaternion(double w, double x, double y, double z)
            : this(w, x, y, z, Normalization.Unnormalized)
        {
        }

        /// <summary>
        /// Initializes a unit quaternion from a rotation matrix (see <see cref="Matrix3By3(UnitQuaternion)"/>).
        /// The scalar part of the result is never negative.
        /// </summary>
        public UnitQuaternion(Matrix3By3 matrix)
        {
            double m11 = matrix.M11, m12 = matrix.M12, m13 = matrix.M13;
            double m21 = matrix.M21, m22 = matrix.M22, m23 = matrix.M23;
            double m31 = matrix.M31, m32 = matrix.M32, m33 = matrix.M33;
            double trace = m11 + m22 + m33;
            double w, x, y, z;
            // The largest of the four candidates is found by square root, the others from it, for accuracy.
            if (trace >= m11 && trace >= m22 && trace >= m33)
            {
                w = 0.5 * Math.Sqrt(1.0 + trace);
                double f = 0.25 / w;
                x = (m23 - m32) * f;
                y = (m31 - m13) * f;
                z = (m12 - m21) * f;
            }
            else if (m11 >= m22 && m11 >= m33)
            {
                x = 0.5 * Math.Sqrt(1.0 + m11 - m22 - m33);
                double f = 0.25 / x;
                w = (m23 - m32) * f;
                y = (m12 + m21) * f;
                z = (m13 + m31) * f;
            }
            else if (m22 >= m33)
            {
                y = 0.5 * Math.Sqrt(1.0 - m11 + m22 - m33);
                double f = 0.25 / y;
                w = (m31 - m13) * f;
                x = (m12 + m21) * f;
                z = (m23 + m32) * f;
            }
            else
            {
                z = 0.5 * Math.Sqrt(1.0 - m11 - m22 + m33);
                double f = 0.25 / z;
                w = (m12 - m21) * f;
                x = (m13 + m31) * f;
                y = (m23 + m32) * f;
            }
            if (w < 0.0)
            {
                w = -w;
                x = -x;
                y = -y;
                z = -z;
            }
            double magnitude;
            Normalize(ref w, ref x, ref y, ref z, out magnitude);
            m_w = w;
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>Initializes a unit quaternion from an angle-axis rotation.</summary>
        public UnitQuaternion(AngleAxisRotation rotation)
        {
            double half = 0.5 * rotation.Angle;
            double sin = Math.Sin(half);
            m_w = Math.Cos(half);
            m_x = sin * rotation.Axis.X;
            m_y = sin * rotation.Axis.Y;
            m_z = sin * rotation.Axis.Z;
        }

        /// <summary>Initializes a unit quaternion from a rotation about one axis.</summary>
        public UnitQuaternion(ElementaryRotation rotation)
            : this(new AngleAxisRotation(rotation))
        {
        }

        /// <summary>Initializes a unit quaternion from an Euler sequence.</summary>
        public UnitQuaternion(EulerSequence sequence)
            : this(new Matrix3By3(sequence))
        {
        }

        private UnitQuaternion(double w, double x, double y, double z, Normalization normalization)
        {
            if (normalization == Normalization.Unnormalized)
            {
                double magnitude;
                Normalize(ref w, ref x, ref y, ref z, out magnitude);
            }
            m_w = w;
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>Gets the quaternion of no rotation, (1, 0, 0, 0).</summary>
        public static UnitQuaternion Identity
        {
            get { return s_identity; }
        }

        /// <summary>Gets a quaternion with all components equal to <see cref="Double.NaN"/>.</summary>
        public static UnitQuaternion Undefined
        {
            get { return s_undefined; }
        }

        /// <summary>Gets the scalar component.</summary>
        public double W
        {
            get { return m_w; }
        }

        /// <summary>Gets the first component of the vector part.</summary>
        public double X
        {
            get { return m_x; }
        }

        /// <summary>Gets the second component of the vector part.</summary>
        public double Y
        {
            get { return m_y; }
        }

        /// <summary>Gets the third component of the vector part.</summary>
        public double Z
        {
            get { return m_z; }
        }

        /// <summary>Gets a value indicating whether any component is <see cref="Double.NaN"/>.</summary>
        public bool IsUndefined
        {
            get { return Double.IsNaN(m_w) || Double.IsNaN(m_x) || Double.IsNaN(m_y) || Double.IsNaN(m_z); }
        }

        /// <summary>Gets the conjugate (W, -X, -Y, -Z): the inverse rotation.</summary>
        public UnitQuaternion Conjugate()
        {
            return new UnitQuaternion(m_w, -m_x, -m_y, -m_z, Normalization.Normalized);
        }

        /// <summary>
        /// Composes two rotations: the matrix of the result is the matrix of this instance times
        /// the matrix of <paramref name="other"/>, so <paramref name="other"/> is applied first.
        /// </summary>
        public UnitQuaternion Multiply(UnitQuaternion other)
        {
            // The quaternion product other ⊗ this, which with these axes-rotation matrices gives
            // M(this) M(other).
            double w = other.m_w * m_w - other.m_x * m_x - other.m_y * m_y - other.m_z * m_z;
            double x = other.m_w * m_x + other.m_x * m_w + other.m_y * m_z - other.m_z * m_y;
            double y = other.m_w * m_y - other.m_x * m_z + other.m_y * m_w + other.m_z * m_x;
            double z = other.m_w * m_z + other.m_x * m_y - other.m_y * m_x + other.m_z * m_w;
            return new UnitQuaternion(w, x, y, z);
        }

        /// <summary>Composes this rotation with an elementary rotation applied first.</summary>
        public UnitQuaternion Multiply(ElementaryRotation rotation)
        {
            return Multiply(new UnitQuaternion(rotation));
        }

        /// <summary>Negates each component; the result stands for the same rotation.</summary>
        public static UnitQuaternion operator -(UnitQuaternion quaternion)
        {
            return new UnitQuaternion(-quaternion.m_w, -quaternion.m_x, -quaternion.m_y, -quaternion.m_z, Normalization.Normalized);
        }

        /// <summary>Composes two rotations; see <see cref="Multiply(UnitQuaternion)"/>.</summary>
        public static UnitQuaternion operator *(UnitQuaternion left, UnitQuaternion right)
        {
            return left.Multiply(right);
        }

        /// <summary>Composes a rotation with an elementary rotation applied first.</summary>
        public static UnitQuaternion operator *(UnitQuaternion left, ElementaryRotation right)
        {
            return left.Multiply(right);
        }

        /// <summary>Tells whether two quaternions are exactly equal.</summary>
        public static bool operator ==(UnitQuaternion left, UnitQuaternion right)
        {
            return left.Equals(right);
        }

        /// <summary>Tells whether two quaternions differ.</summary>
        public static bool operator !=(UnitQuaternion left, UnitQuaternion right)
        {
            return !left.Equals(right);
        }

        /// <inheritdoc/>
        public bool Equals(UnitQuaternion other)
        {
            return m_w == other.m_w && m_x == other.m_x && m_y == other.m_y && m_z == other.m_z;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is UnitQuaternion && Equals((UnitQuaternion)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_w.GetHashCode() ^ (m_x.GetHashCode() * 397) ^ (m_y.GetHashCode() * 7919) ^ (m_z.GetHashCode() * 104729);
        }

        /// <summary>Returns the components as "w, x, y, z".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(80);
            builder.Append(m_w.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_x.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_y.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_z.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }

        private static void Normalize(ref double w, ref double x, ref double y, ref double z, out double magnitude)
        {
            magnitude = Math.Sqrt(w * w + x * x + y * y + z * z);
            if (magnitude == 0.0)
            {
                throw new DivideByZeroException(CoreLocalization.MagnitudeMustNotBeZero);
            }
            if (Double.IsInfinity(magnitude))
            {
                throw new NotFiniteNumberException(CoreLocalization.MagnitudeMustNotBeInfinite);
            }
            w /= magnitude;
            x /= magnitude;
            y /= magnitude;
            z /= magnitude;
        }

        private enum Normalization
        {
            Unnormalized = 0,
            Normalized = 1
        }
    }
}
