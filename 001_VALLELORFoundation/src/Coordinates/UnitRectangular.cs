#region using

using System;
using System.Globalization;
using System.Text;

#endregion

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Coordinates represented as a rectangular unit vector.
    /// </summary>
    /// 
    /// <seealso cref="UnitSpherical"/>
    /// 
    [CSToJavaImmutableValueType]
    public struct UnitRectangular : IEquatable<UnitRectangular>
    {
        #region Fields

        private readonly double m_x;
        private readonly double m_y;

        /// <summary>
        /// Used by the array bounds check and by Length. A 2D unit vector always has exactly two
        /// elements.
        /// </summary>
        private static readonly int s_length = 2;
        private static readonly UnitRectangular s_x = new UnitRectangular(1.0, 0.0);
        private static readonly UnitRectangular s_y = new UnitRectangular(0.0, 1.0);
        /// <summary>
        /// Built with Normalized so the NaN pair is stored as given. It never compares equal to
        /// itself through == or Equals, so test with IsUndefined instead.
        /// </summary>
        private static readonly UnitRectangular s_undefined = new UnitRectangular(Double.NaN, Double.NaN, Normalization.Normalized);
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Gets the undefined rectangular unit vector.
        /// </summary>
        public static UnitRectangular Undefined
        {
            get { return s_undefined; }
        }

        /// <summary>
        /// Gets the unit x-axis vector (1, 0).
        /// </summary>
        public static UnitRectangular UnitX
        {
            get { return s_x; }
        }

        /// <summary>
        /// Gets the unit y-axis vector (0, 1).
        /// </summary>
        public static UnitRectangular UnitY
        {
            get { return s_y; }
        }

        /// <summary>
        /// Gets the x coordinate.
        /// </summary>
        /// <value>The x coordinate.</value>
        public double X
        {
            get { return m_x; }
        }

        /// <summary>
        /// Gets the y coordinate.
        /// </summary>
        /// <value>The y coordinate.</value>
        public double Y
        {
            get { return m_y; }
        }

        /// <summary>
        /// Gets the most orthogonal axis.
        /// </summary>
        public UnitRectangular MostOrthogonalAxis
        {
            get
            {
                double absX = Math.Abs(m_x);
                double absY = Math.Abs(m_y);
                // A tie, such as |x| = |y| at 45 degrees, returns UnitX. The result is the axis
                // with the smaller component, which makes it suitable as a seed for a non-parallel
                // direction.
                return absX > absY ? UnitY : UnitX;
            }
        }

        /// <summary>
        /// Gets the most parallel axis.
        /// </summary>
        public UnitRectangular MostParallelAxis
        {
            get
            {
                double absX = Math.Abs(m_x);
                double absY = Math.Abs(m_y);
                // A tie also returns UnitX here, so at 45 degrees both axis properties give the
                // same axis.
                return absX < absY ? UnitY : UnitX;
            }
        }

        /// <summary>
        /// Gets a value indicating whether any of the coordinates are the IEEE 754
        /// double-precision floating point NotANumber value.
        /// </summary>
        public bool IsUndefined
        {
            // Either coordinate being NaN marks the whole vector undefined, matching the Undefined
            // value.
            get { return Double.IsNaN(m_x) || Double.IsNaN(m_y); }
        }

        /// <summary>
        /// Gets the number of elements in this vector.  For a
        /// rectangular 2d vector, this value will always be 2.
        /// </summary>
        /// <value>The number of elements in this vector, which is always 2.</value>
        /// 
        public int Length
        {
            get { return UnitRectangular.s_length; }
        }
        #endregion

        #region Indexers

        /// <summary>
        /// Gets the element at the given index.
        /// </summary>
        /// <param name="index">The index of the element to get.</param>
        /// <value>The element at the given index.</value>
        /// 
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="index"/> must be 0 or 1.
        /// </exception>
        /// 
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        // Index 0 maps to X and index 1 maps to Y. This order matches the array
                        // constructor.
                        return X;
                    case 1:
                        return Y;
                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitRectangular"/> struct
        /// from the first two elements of the <paramref name="elements"/> array.
        /// </summary>
        /// <param name="elements">The elements used to construct this instance.</param>
        /// <param name="startIndex">The starting index of the first element in the array that will be used.</param>
        public UnitRectangular(double[] elements, int startIndex)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // This requires at least two elements from startIndex onward. For example, a length-3
            // array accepts startIndex 0 or 1 and rejects 2.
            if (startIndex >= elements.Length ||
                (elements.Length - startIndex) < UnitRectangular.s_length)
            {
                throw new ArgumentOutOfRangeException("elements",
                                                      String.Format(
                                                          CultureInfo.CurrentCulture,
                                                          CoreLocalization.MustBeConstructedFromSpecificNumberOfElements,
                                                          typeof(UnitRectangular), 2));
            }

            double magnitude;
            double x = elements[startIndex];
            double y = elements[startIndex + 1];
            NormalizeCoordinates(ref x, ref y, out magnitude);

            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitRectangular"/> struct
        /// from an array containing the values to use as constructor arguments.
        /// </summary>
        /// <param name="elements">The elements used to construct this instance.</param>
        public UnitRectangular(double[] elements) : this(elements, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitRectangular"/> structure
        /// using the given x and y coordinates.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public UnitRectangular(double x, double y): this(x, y, Normalization.Unnormalized)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitRectangular"/> structure
        /// using the given x and y coordinates and gets the magnitude of 
        /// the initialized vector.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="magnitude">The magnitude of the initialized vector.</param>
        public UnitRectangular(double x, double y, out double magnitude)
        {
            // The out value is the length of the input before normalization, so callers can
            // recover the original vector as magnitude times this unit vector.
            NormalizeCoordinates(ref x, ref y, out magnitude);
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitRectangular"/> structure
        /// using the given rectangular coordinates, which are the unit of its vector
        /// are calculated.
        /// </summary>
        /// <param name="coordinates">The Rectangular coordinates.</param>
        public UnitRectangular(Rectangular coordinates) : this(coordinates.X, coordinates.Y, Normalization.Unnormalized)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitRectangular"/> structure
        /// using the given clock angle in the x-y plane.
        /// </summary>
        /// <param name="clock">The clock angle.</param>
        public UnitRectangular(double clock)
        {
            // cos² + sin² is one, so no normalization is done. For example, clock π/2 gives about
            // (6e-17, 1). An infinite or NaN clock gives NaN coordinates.
            m_x = Math.Cos(clock);
            m_y = Math.Sin(clock);
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Inverts (negates) the rectangular unit vector.
        /// </summary>
        /// <returns>The inverted <see cref="UnitRectangular"/>.</returns>
        public UnitRectangular Invert()
        {
            // Negation keeps length one, so the values skip normalization.
            return new UnitRectangular(-m_x, -m_y, Normalization.Normalized);
        }

        /// <summary>
        /// Multiplies the rectangular unit vector by a scalar.
        /// </summary>
        /// <param name="scalar">The scalar.</param>
        /// <returns>The scaled <see cref="Rectangular"/>.</returns>
        public Rectangular Multiply(double scalar)
        {
            // The result is a plain Rectangular because scaling changes the length. For example,
            // scalar 3 on (0.6, 0.8) gives (1.8, 2.4).
            return new Rectangular(m_x * scalar, m_y * scalar);
        }

        /// <summary>
        /// Divides the rectangular unit vector by a scalar.
        /// </summary>
        /// <param name="scalar">The scalar to divide by.</param>
        /// <returns>The divided <see cref="Rectangular"/>.</returns>
        public Rectangular Divide(double scalar)
        {
            // This uses ordinary double division, so a zero scalar yields infinite or NaN
            // components rather than an exception.
            return new Rectangular(m_x / scalar, m_y / scalar);
        }

        /// <summary>
        /// Adds the supplied rectangular vector to the linear vector.
        /// </summary>
        /// <param name="other">The rectangular vector to add.</param>
        public Rectangular Add(Rectangular other)
        {
            return new Rectangular(m_x + other.X, m_y + other.Y);
        }

        /// <summary>
        /// Adds the supplied rectangular unit vector to the linear vector.
        /// </summary>
        /// <param name="other">The rectangular unit vector to add.</param>
        public Rectangular Add(UnitRectangular other)
        {
            // The sum of two unit vectors is generally not unit length and can be zero, as with
            // UnitX plus its inverse, so it is returned as Rectangular.
            return new Rectangular(m_x + other.m_x, m_y + other.m_y);
        }

        /// <summary>
        /// Subtracts the supplied rectangular vector from the linear vector.
        /// </summary>
        /// <param name="other">The rectangular vector to subtract.</param>
        public Rectangular Subtract(Rectangular other)
        {
            return new Rectangular(m_x - other.X, m_y - other.Y);
        }

        /// <summary>
        /// Subtracts the supplied rectangular unit vector from the linear vector.
        /// </summary>
        /// <param name="other">The rectangular unit vector to subtract.</param>
        public Rectangular Subtract(UnitRectangular other)
        {
            // The difference can have any length from 0 to 2, so it is returned as Rectangular.
            return new Rectangular(m_x - other.m_x, m_y - other.m_y);
        }

        /// <summary>
        /// The dot product between this instance and the supplied <see cref="Rectangular"/> vector.
        /// </summary>
        /// <param name="other">The other <see cref="Rectangular"/> vector.</param>
        /// <returns>The dot product </returns>
        public double Dot(Rectangular other)
        {
            return m_x * other.X + m_y * other.Y;
        }

        /// <summary>
        /// The dot product between this instance and the supplied <see cref="UnitRectangular"/> vector.
        /// </summary>
        /// <param name="other">The other <see cref="UnitRectangular"/> vector.</param>
        /// <returns>The dot product </returns>
        public double Dot(UnitRectangular other)
        {
            // For two unit vectors this equals the cosine of the angle between them, in the range
            // -1 to 1 up to rounding.
            return m_x * other.m_x + m_y * other.m_y;
        }

        #endregion

        #region Operators
        
        /// <summary>
        /// Multiplies a rectangular unit vector by a scalar.
        /// </summary>
        /// <param name="left">The rectangular unit vector to multiply.</param>
        /// <param name="right">The scalar to multiply by.</param>
        /// <returns>The scaled rectangular coordinates.</returns>
        public static Rectangular operator *(UnitRectangular left, double right)
        {
            return left.Multiply(right);
        }

        /// <summary>
        /// Multiplies a rectangular unit vector by a scalar.
        /// </summary>
        /// <param name="left">The scalar to multiply.</param>
        /// <param name="right">The rectangular unit vector to multiply.</param>
        /// <returns>The scaled rectangular coordinates.</returns>
        public static Rectangular operator *(double left, UnitRectangular right)
        {
            return right.Multiply(left);
        }

        /// <summary>
        /// Divides a rectangular unit vector by a scalar.
        /// </summary>
        /// <param name="left">The numerator (value to divide).</param>
        /// <param name="right">The denominator (value to divide by).</param>
        /// <returns>The scaled rectangular coordinates.</returns>
        public static Rectangular operator /(UnitRectangular left, double right)
        {
            return left.Divide(right);
        }

        /// <summary>
        /// Adds a rectangular unit vector to another rectangular unit vector.
        /// </summary>
        /// <param name="left">The coordinates to add to.</param>
        /// <param name="right">The coordinates being added.</param>
        /// <returns>The resulting rectangular coordinates.</returns>
        public static Rectangular operator +(UnitRectangular left, UnitRectangular right)
        {
            return left.Add(right);
        }

        /// <summary>
        /// Adds a rectangular unit vector to a rectangular vector.
        /// </summary>
        /// <param name="left">The rectangular unit vector to add to.</param>
        /// <param name="right">The rectangular vector being added.</param>
        /// <returns>The resulting rectangular coordinates.</returns>
        public static Rectangular operator +(UnitRectangular left, Rectangular right)
        {
            return left.Add(right);
        }

        /// <summary>
        /// Adds a rectangular vector to a rectangular unit vector.
        /// </summary>
        /// <param name="left">The rectangular vector to add to.</param>
        /// <param name="right">The rectangular unit vector being added.</param>
        /// <returns>The resulting rectangular coordinates.</returns>
        public static Rectangular operator +(Rectangular left, UnitRectangular right)
        {
            // a + b = b + a
            return right.Add(left);
        }

        /// <summary>
        /// Subtracts a rectangular unit vector from another rectangular unit vector.
        /// </summary>
        /// <param name="left">The coordinates to subtract from.</param>
        /// <param name="right">The coordinates being subtracted.</param>
        /// <returns>The resulting rectangular coordinates.</returns>
        public static Rectangular operator -(UnitRectangular left, UnitRectangular right)
        {
            return left.Subtract(right);
        }

        /// <summary>
        /// Subtracts a rectangular vector from a rectangular unit vector.
        /// </summary>
        /// <param name="left">The rectangular unit vector to subtract from.</param>
        /// <param name="right">The rectangular vector being subtracted.</param>
        /// <returns>The resulting rectangular coordinates.</returns>
        public static Rectangular operator -(UnitRectangular left, Rectangular right)
        {
            return left.Subtract(right);
        }

        /// <summary>
        /// Subtracts a rectangular unit vector from a rectangular vector.
        /// </summary>
        /// <param name="left">The rectangular vector to subtract from.</param>
        /// <param name="right">The rectangular unit vector being subtracted.</param>
        /// <returns>The resulting rectangular coordinates.</returns>
        public static Rectangular operator -(Rectangular left, UnitRectangular right)
        {
            return left.Subtract((Rectangular)right);
        }

        /// <summary>
        /// Negates the rectangular coordinates.
        /// </summary>
        /// <param name="coordinates">The coordinates to negate.</param>
        /// <returns>The negated rectangular coordinates.</returns>
        public static UnitRectangular operator -(UnitRectangular coordinates)
        {
            // Same result as Invert. Negation keeps unit length, so normalization is skipped.
            return new UnitRectangular(-coordinates.m_x, -coordinates.m_y, Normalization.Normalized);
        }

        /// <summary>
        /// Rotates the unit vector by the specified angle.
        /// </summary>
        /// <param name="angle">The angle (right handed).</param>
        public UnitRectangular Rotate(double angle)
        {
            // This is the standard counterclockwise rotation matrix for a positive angle, so UnitX
            // rotated by π/2 gives about (0, 1).
            double cosA = Math.Cos(angle);
            double sinA = Math.Sin(angle);
            // Rotation preserves length, so renormalizing is skipped. Any rounding drift from
            // repeated rotations is kept, not corrected.
            return new UnitRectangular(
                cosA * m_x - sinA * m_y,
                sinA * m_x + cosA * m_y,
                Normalization.Normalized);
        }

        #endregion

        #region Equality

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns>
        /// true if this instance and <paramref name="obj"/> are equal; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Boxed values of other types, including Rectangular, are never equal to this type.
            return obj is UnitRectangular && Equals((UnitRectangular)obj);
        }

        /// <summary>
        /// Determines whether this instance is equal, within a given epsilon, to another instance
        /// of <see cref="UnitRectangular"/>.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <param name="epsilon">The epsilon.</param>
        public bool EqualsEpsilon(UnitRectangular other, double epsilon)
        {
            // Each component is compared separately and strictly, so a difference exactly equal to
            // epsilon fails. Any NaN makes the result false.
            return Math.Abs(X - other.X) < epsilon &&
                   Math.Abs(Y - other.Y) < epsilon;
        }

        /// <summary>
        /// Returns a hash code for this object suitable for use in hashing algorithms and
        /// data structures such as a hash table.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR makes (a, b) and (b, a) hash alike. Since equal instances have identical
            // components, they still hash the same.
            return m_x.GetHashCode() ^ m_y.GetHashCode();
        }

        /// <summary>
        /// Returns a value that indicates whether the values of two
        /// <see cref="UnitRectangular"/> objects are equal.
        /// </summary>
        /// <param name="left">The left hand side.</param>
        /// <param name="right">The right hand side.</param>
        /// <returns>true if the <paramref name="left"/> and <paramref name="right"/> parameters have the same value; otherwise, false.</returns>
        public static bool operator ==(UnitRectangular left, UnitRectangular right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Returns a value that indicates whether two <see cref="UnitRectangular"/>
        /// objects have different values.
        /// </summary>
        /// <param name="left">The left hand side.</param>
        /// <param name="right">The right hand side.</param>
        /// <returns>true if left and right are not equal; otherwise, false.</returns>
        public static bool operator !=(UnitRectangular left, UnitRectangular right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region Additional Methods

        /// <summary>
        /// Gets angle between this instance and the specified <see cref="UnitRectangular"/> vector.
        /// </summary>
        /// <param name="other">The other <see cref="UnitRectangular"/> vector.</param>
        public double AngleBetween(UnitRectangular other)
        {
            // Acos gives the unsigned angle in [0, π] with no direction sense. Perpendicular
            // vectors give π/2. Rounding can push the dot product just outside [-1, 1], so it is
            // clamped first.
            double dot = Dot(other);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, dot)));
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// With Normalized the values are stored unchecked, so callers must pass coordinates that
        /// are already unit length or deliberately NaN. Any other value bypasses the zero and
        /// infinity checks.
        /// </summary>
        private UnitRectangular(double x, double y, Normalization normalization)
        {
            if (normalization == Normalization.Normalized)
            {
                m_x = x;
                m_y = y;
            }
            else
            {
                double magnitude;
                NormalizeCoordinates(ref x, ref y, out magnitude);
                m_x = x;
                m_y = y;
            }
        }

        // Normalizes the two-dimensional vector x, y
        // out:      magnitude
        private static void NormalizeCoordinates(ref double x, ref double y,
            out double magnitude)
        {
            // Magnitude is the Euclidean length before scaling, so (3, 4) gives 5 and stores (0.6,
            // 0.8). The squares are formed first, so components near 1e200 overflow to infinity
            // and are rejected as infinite, and components near 1e-200 underflow to zero and are
            // rejected as zero.
            magnitude = Math.Sqrt(x * x + y * y);

            // The float literal widens to exactly 0.0, so only a true zero length reaches this
            // branch. NaN inputs give a NaN magnitude that fails both tests, so they pass through
            // and yield an undefined vector.
            if (magnitude == 0.0f)
            {
                throw new DivideByZeroException(CoreLocalization.MagnitudeMustNotBeZero);
            }
            else
                if (Double.IsInfinity(magnitude))
                {
                    throw new System.NotFiniteNumberException(CoreLocalization.MagnitudeMustNotBeInfinite);
                }
            // Both components are divided by the same magnitude, so direction is kept and only the
            // length changes to one, up to rounding.
            x /= magnitude;
            y /= magnitude;
        }

        #endregion

        #region Enums
        /// <summary>
        /// This private flag tells the internal constructor whether to normalize. Unnormalized is
        /// zero, which is also the enum's default.
        /// </summary>
        private enum Normalization
        {
            Unnormalized = 0,
            Normalized = 1
        }
        #endregion

        #region Microsoft IEquatable implementation
        /// <summary>
        /// Returns a value that indicates whether the current instance is equal to another instance of the same type.
        /// </summary>
        /// <param name="other">An instance to compare with this instance.</param>
        /// <returns>
        /// true if the current instance is equal to the other instance; otherwise, false.
        /// </returns>
        public bool Equals(UnitRectangular other)
        {
            // This is an exact comparison with no tolerance. Use EqualsEpsilon for values that
            // came from arithmetic.
            return other.m_x == m_x && other.m_y == m_y;
        }
        #endregion

        #region ToString

        /// <summary>
        /// Returns the coordinates of this instance as a comma-separated string.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> containing the x and y coordinates.
        /// </returns>
        public override string ToString()
        {
            // The 80 is only the builder's starting capacity and does not limit the output length.
            var output = new StringBuilder(80);
            // Formatting follows the current culture, so the decimal separator can vary between
            // machines.
            output.Append(m_x.ToString(CultureInfo.CurrentCulture));
            output.Append(", ");
            output.Append(m_y.ToString(CultureInfo.CurrentCulture));
            return output.ToString();
        }
        #endregion
    }
}
