using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A set of rectangular (X, Y, Z) coordinates of unit magnitude: a direction in three-dimensional space.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct UnitCartesian : IEquatable<UnitCartesian>
    {
        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        private static readonly UnitCartesian s_unitX = new UnitCartesian(1.0, 0.0, 0.0, Normalization.Normalized);
        private static readonly UnitCartesian s_unitY = new UnitCartesian(0.0, 1.0, 0.0, Normalization.Normalized);
        private static readonly UnitCartesian s_unitZ = new UnitCartesian(0.0, 0.0, 1.0, Normalization.Normalized);
        private static readonly UnitCartesian s_undefined = new UnitCartesian(Double.NaN, Double.NaN, Double.NaN, Normalization.Normalized);

        /// <summary>
        /// Initializes a unit vector in the direction of (x, y, z).
        /// </summary>
        /// <exception cref="DivideByZeroException">The magnitude of (x, y, z) is zero.</exception>
        /// <exception cref="NotFiniteNumberException">The magnitude of (x, y, z) is infinite.</exception>
        public UnitCartesian(double x, double y, double z)
            : this(x, y, z, Normalization.Unnormalized)
        {
        }

        /// <summary>
        /// Initializes a unit vector in the direction of (x, y, z) and gives the magnitude of (x, y, z).
        /// </summary>
        public UnitCartesian(double x, double y, double z, out double magnitude)
        {
            Normalize(ref x, ref y, ref z, out magnitude);
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>
        /// Initializes a unit vector in the direction of the given vector.
        /// </summary>
        public UnitCartesian(Cartesian coordinates)
            : this(coordinates.X, coordinates.Y, coordinates.Z, Normalization.Unnormalized)
        {
        }

        /// <summary>
        /// Initializes a unit vector in the direction of the given vector and gives the vector's magnitude.
        /// </summary>
        public UnitCartesian(Cartesian coordinates, out double magnitude)
            : this(coordinates.X, coordinates.Y, coordinates.Z, out magnitude)
        {
        }

        /// <summary>
        /// Initializes a unit vector in the x-y plane from a two-dimensional unit vector.
        /// </summary>
        public UnitCartesian(UnitRectangular coordinates)
            : this(coordinates.X, coordinates.Y, 0.0, Normalization.Normalized)
        {
        }

        /// <summary>
        /// Initializes a unit vector from unit spherical coordinates (clock from +X, cone from +Z).
        /// </summary>
        public UnitCartesian(UnitSpherical coordinates)
            : this(coordinates.Clock, coordinates.Cone)
        {
        }

        /// <summary>
        /// Initializes a unit vector from a clock angle in the x-y plane measured from +X and a cone angle measured from +Z.
        /// </summary>
        public UnitCartesian(double clock, double cone)
        {
            double sinCone = Math.Sin(cone);
            m_x = sinCone * Math.Cos(clock);
            m_y = sinCone * Math.Sin(clock);
            m_z = Math.Cos(cone);
        }

        private UnitCartesian(double x, double y, double z, Normalization normalization)
        {
            if (normalization == Normalization.Unnormalized)
            {
                double magnitude;
                Normalize(ref x, ref y, ref z, out magnitude);
            }
            m_x = x;
            m_y = y;
            m_z = z;
        }

        /// <summary>Gets the unit vector along +X.</summary>
        public static UnitCartesian UnitX
        {
            get { return s_unitX; }
        }

        /// <summary>Gets the unit vector along +Y.</summary>
        public static UnitCartesian UnitY
        {
            get { return s_unitY; }
        }

        /// <summary>Gets the unit vector along +Z.</summary>
        public static UnitCartesian UnitZ
        {
            get { return s_unitZ; }
        }

        /// <summary>Gets a unit vector with all coordinates equal to <see cref="Double.NaN"/>.</summary>
        public static UnitCartesian Undefined
        {
            get { return s_undefined; }
        }

        /// <summary>Gets the x coordinate.</summary>
        public double X
        {
            get { return m_x; }
        }

        /// <summary>Gets the y coordinate.</summary>
        public double Y
        {
            get { return m_y; }
        }

        /// <summary>Gets the z coordinate.</summary>
        public double Z
        {
            get { return m_z; }
        }

        /// <summary>Gets the axis most orthogonal to this direction: the one of its smallest component.</summary>
        public UnitCartesian MostOrthogonalAxis
        {
            get { return new Cartesian(m_x, m_y, m_z).MostOrthogonalAxis; }
        }

        /// <summary>Inverts (negates) this direction.</summary>
        public UnitCartesian Invert()
        {
            return new UnitCartesian(-m_x, -m_y, -m_z, Normalization.Normalized);
        }

        /// <summary>Multiplies this direction by a scalar.</summary>
        public Cartesian Multiply(double scalar)
        {
            return new Cartesian(m_x * scalar, m_y * scalar, m_z * scalar);
        }

        /// <summary>Adds a vector to this direction.</summary>
        public Cartesian Add(Cartesian other)
        {
            return new Cartesian(m_x + other.X, m_y + other.Y, m_z + other.Z);
        }

        /// <summary>Forms the dot product with a vector.</summary>
        public double Dot(Cartesian other)
        {
            return m_x * other.X + m_y * other.Y + m_z * other.Z;
        }

        /// <summary>Forms the dot product with another direction: the cosine of the angle between them.</summary>
        public double Dot(UnitCartesian other)
        {
            return m_x * other.m_x + m_y * other.m_y + m_z * other.m_z;
        }

        /// <summary>Forms the cross product with a vector (this × other).</summary>
        public Cartesian Cross(Cartesian other)
        {
            return new Cartesian(m_x, m_y, m_z).Cross(other);
        }

        /// <summary>Forms the cross product with another direction (this × other).</summary>
        public Cartesian Cross(UnitCartesian other)
        {
            return new Cartesian(m_x, m_y, m_z).Cross(new Cartesian(other));
        }

        /// <summary>Gives the angle in radians, in [0, π], between this direction and another.</summary>
        public double AngleBetween(UnitCartesian other)
        {
            return new Cartesian(m_x, m_y, m_z).AngleBetween(new Cartesian(other));
        }

        /// <summary>Expresses this direction in the axes reached by the rotation (the rotation's matrix times it).</summary>
        public UnitCartesian Rotate(UnitQuaternion rotation)
        {
            Cartesian rotated = new Matrix3By3(rotation).Multiply(new Cartesian(this));
            return new UnitCartesian(rotated.X, rotated.Y, rotated.Z);
        }

        /// <summary>Applies a rotation matrix to this direction and renormalizes the result.</summary>
        public UnitCartesian Rotate(Matrix3By3 rotation)
        {
            Cartesian rotated = rotation.Multiply(new Cartesian(this));
            return new UnitCartesian(rotated.X, rotated.Y, rotated.Z);
        }

        /// <summary>Applies an elementary rotation to this direction.</summary>
        public UnitCartesian Rotate(ElementaryRotation rotation)
        {
            return Rotate(new Matrix3By3(rotation));
        }

        /// <summary>
        /// Gives the signed angle, in (-π, π], through which <paramref name="from"/> turns about
        /// <paramref name="axis"/> (right-handed) to reach <paramref name="to"/>, both seen in the
        /// plane normal to the axis.
        /// </summary>
        public static double DihedralAngle(UnitCartesian from, UnitCartesian to, UnitCartesian axis)
        {
            double numerator = axis.Dot(from.Cross(to));
            double denominator = from.Dot(to) - from.Dot(axis) * to.Dot(axis);
            return Math.Atan2(numerator, denominator);
        }

        /// <summary>
        /// Gives the dihedral angle (see <see cref="DihedralAngle(UnitCartesian,UnitCartesian,UnitCartesian)"/>)
        /// and its derivatives, up to second order, from the motions of the three directions.
        /// </summary>
        public static Motion<double> DihedralAngle(Motion<UnitCartesian, Cartesian> from, Motion<UnitCartesian, Cartesian> to, Motion<UnitCartesian, Cartesian> axis, int order)
        {
            order = Math.Min(Math.Min(order, 2), Math.Min(from.Order, Math.Min(to.Order, axis.Order)));
            Cartesian f = from.Value;
            Cartesian t = to.Value;
            Cartesian a = axis.Value;

            // angle = atan2(N, D) with N = a·(f×t) and D = f·t - (f·a)(t·a).
            Cartesian fxt = f.Cross(t);
            double n = a.Dot(fxt);
            double fa = f.Dot(a);
            double ta = t.Dot(a);
            double d = f.Dot(t) - fa * ta;
            double angle = Math.Atan2(n, d);
            if (order < 1)
            {
                return new Motion<double>(angle);
            }

            Cartesian fD = from.FirstDerivative;
            Cartesian tD = to.FirstDerivative;
            Cartesian aD = axis.FirstDerivative;
            Cartesian fxtD = fD.Cross(t) + f.Cross(tD);
            double nD = aD.Dot(fxt) + a.Dot(fxtD);
            double faD = fD.Dot(a) + f.Dot(aD);
            double taD = tD.Dot(a) + t.Dot(aD);
            double dD = fD.Dot(t) + f.Dot(tD) - faD * ta - fa * taD;
            double s = n * n + d * d;
            double p = d * nD - n * dD;
            double rate = p / s;
            if (order < 2)
            {
                return new Motion<double>(angle, rate);
            }

            Cartesian fDD = from.SecondDerivative;
            Cartesian tDD = to.SecondDerivative;
            Cartesian aDD = axis.SecondDerivative;
            Cartesian fxtDD = fDD.Cross(t) + 2.0 * fD.Cross(tD) + f.Cross(tDD);
            double nDD = aDD.Dot(fxt) + 2.0 * aD.Dot(fxtD) + a.Dot(fxtDD);
            double faDD = fDD.Dot(a) + 2.0 * fD.Dot(aD) + f.Dot(aDD);
            double taDD = tDD.Dot(a) + 2.0 * tD.Dot(aD) + t.Dot(aDD);
            double dDD = fDD.Dot(t) + 2.0 * fD.Dot(tD) + f.Dot(tDD) - faDD * ta - 2.0 * faD * taD - fa * taDD;
            double pD = d * nDD - n * dDD;
            double sD = 2.0 * (n * nD + d * dD);
            double acceleration = (pD * s - p * sD) / (s * s);
            return new Motion<double>(angle, rate, acceleration);
        }

        /// <summary>
        /// Converts the motion of a vector into the motion of its direction, up to second order.
        /// The derivatives of the direction are given as <see cref="Cartesian"/>.
        /// </summary>
        public static Motion<UnitCartesian, Cartesian> ConvertMotion(Motion<Cartesian> motion, int order)
        {
            order = Math.Min(Math.Min(order, motion.Order), 2);
            double r;
            UnitCartesian u = motion.Value.Normalize(out r);
            if (order < 1)
            {
                return new Motion<UnitCartesian, Cartesian>(u, new Cartesian[0]);
            }

            // u = v / r; u' = (v' - u r') / r with r' = u·v'.
            Cartesian v1 = motion.FirstDerivative;
            double r1 = u.Dot(v1);
            Cartesian u1 = (v1 - u.Multiply(r1)) / r;
            if (order < 2)
            {
                return new Motion<UnitCartesian, Cartesian>(u, new[] { u1 });
            }

            // u'' = (v'' - 2 u' r' - u r'') / r with r'' = u'·v' + u·v''.
            Cartesian v2 = motion.SecondDerivative;
            double r2 = u1.Dot(v1) + u.Dot(v2);
            Cartesian u2 = (v2 - 2.0 * r1 * u1 - u.Multiply(r2)) / r;
            return new Motion<UnitCartesian, Cartesian>(u, new[] { u1, u2 });
        }

        /// <summary>Multiplies a direction by a scalar.</summary>
        public static Cartesian operator *(UnitCartesian left, double right)
        {
            return left.Multiply(right);
        }

        /// <summary>Multiplies a direction by a scalar.</summary>
        public static Cartesian operator *(double left, UnitCartesian right)
        {
            return right.Multiply(left);
        }

        /// <summary>Adds two directions.</summary>
        public static Cartesian operator +(UnitCartesian left, UnitCartesian right)
        {
            return left.Add(right);
        }

        /// <summary>Tells whether two directions are exactly equal.</summary>
        public static bool operator ==(UnitCartesian left, UnitCartesian right)
        {
            return left.Equals(right);
        }

        /// <summary>Tells whether two directions differ.</summary>
        public static bool operator !=(UnitCartesian left, UnitCartesian right)
        {
            return !left.Equals(right);
        }

        /// <summary>Tells whether each coordinate is within <paramref name="epsilon"/> of the other's.</summary>
        public bool EqualsEpsilon(UnitCartesian other, double epsilon)
        {
            return Math.Abs(m_x - other.m_x) < epsilon &&
                   Math.Abs(m_y - other.m_y) < epsilon &&
                   Math.Abs(m_z - other.m_z) < epsilon;
        }

        /// <inheritdoc/>
        public bool Equals(UnitCartesian other)
        {
            return m_x == other.m_x && m_y == other.m_y && m_z == other.m_z;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is UnitCartesian && Equals((UnitCartesian)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        }

        /// <summary>Returns the coordinates as "x, y, z".</summary>
        public override string ToString()
        {
            return new Cartesian(m_x, m_y, m_z).ToString();
        }

        private static void Normalize(ref double x, ref double y, ref double z, out double magnitude)
        {
            magnitude = Math.Sqrt(x * x + y * y + z * z);
            if (magnitude == 0.0)
            {
                throw new DivideByZeroException(CoreLocalization.MagnitudeMustNotBeZero);
            }
            if (Double.IsInfinity(magnitude))
            {
                throw new NotFiniteNumberException(CoreLocalization.MagnitudeMustNotBeInfinite);
            }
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
