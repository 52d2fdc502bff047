using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A four dimensional orientation representation with an angle and a unit axis.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct AngleAxisRotation : IEquatable<AngleAxisRotation>
    {
        /// <summary>
        /// Angle in radians about a unit axis; indexing and the array constructor use the order
        /// angle, X, Y, Z.
        /// </summary>
        double m_angle;
        UnitCartesian m_axis;

        /// <summary>
        /// Gets a structure with all values equal to zero.
        /// </summary>
        public static AngleAxisRotation Zero
        {
            get { return s_zero; }
        }

        /// <summary>
        /// Gets the angle of this rotation in radians.
        /// </summary>
        public double Angle
        {
            get { return m_angle; }
        }

        /// <summary>
        /// Gets the axis of this instance.  The axis points in the direction of the relative rotation.
        /// </summary>
        public UnitCartesian Axis
        {
            get { return m_axis; }
        }

        /// <summary>
        /// Gets the number of elements in this instance.
        /// </summary>
        public int Length
        {
            get
            {
                return s_length;
            }
        }

        /// <summary>
        /// A zero angle is the identity about any axis; +X is used because the axis must be a unit
        /// vector. The quaternion constructor returns the same value for the identity.
        /// </summary>
        static AngleAxisRotation s_zero =
            new AngleAxisRotation(0.0, UnitCartesian.UnitX);

        static readonly int s_length = 4;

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
                        return Angle;
                    case 1:
                        return Axis.X;
                    case 2:
                        return Axis.Y;
                    case 3:
                        return Axis.Z;
                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AngleAxisRotation"/> structure from an array.
        /// </summary>
        /// <param name="elements">The array.</param>
        /// <param name="startIndex">The index to begin at.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elements"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="elements"/> contains less than the expected number of elements or startIndex is out of bounds.</exception>
        public AngleAxisRotation(double[] elements, int startIndex)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // At least four elements must remain from startIndex. Example: a four-element array is
            // accepted only with startIndex 0.
            if (startIndex >= elements.Length
                || elements.Length - startIndex < s_length)
            {
                throw new ArgumentOutOfRangeException("elements",
                    String.Format(CultureInfo.CurrentCulture, CoreLocalization.MustBeConstructedFromSpecificNumberOfElements, typeof(AngleAxisRotation), 4));
            }

            m_angle = elements[startIndex];
            // The angle comes first in the array, and the next three elements are handed to
            // UnitCartesian as read.
            m_axis = new UnitCartesian(elements[startIndex + 1], elements[startIndex + 2], elements[startIndex + 3]);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AngleAxisRotation"/> class from an angle and axis.
        /// </summary>
        /// <param name="angle">The angle θ in radians.</param>
        /// <param name="axis">The axis of rotation.</param>
        public AngleAxisRotation(double angle, UnitCartesian axis) 
        {
            m_angle = angle;
            m_axis = axis;
        }

        /// <summary>
        /// Creates a new <see cref="AngleAxisRotation"/> from an Euler sequence.
        /// </summary>
        /// <remarks>This is a slow operation and repeatedly calling this constructor can potentially result in performance issues.</remarks>
        /// <param name="sequence">The Euler sequence.</param>
        public AngleAxisRotation(EulerSequence sequence)
            : this(new Matrix3By3(sequence))
        {
        }

        /// <summary>
        /// Creates a new <see cref="AngleAxisRotation"/> from a Yaw-Pitch-Roll sequence.
        /// </summary>
        /// <remarks>This is a slow operation and repeatedly calling this constructor can potentially result in performance issues.</remarks>
        /// <param name="sequence">The Yaw-Pitch-Roll sequence.</param>
        public AngleAxisRotation(YawPitchRoll sequence)
            : this(new EulerSequence(sequence))
        {
        }

        /// <summary>
        /// Creates a new <see cref="AngleAxisRotation"/> from an elementary rotation.
        /// </summary>
        /// <param name="rotation">The elementary rotation.</param>
        /// <exception cref="UnsupportedCaseException">The math library does not support the axis indicator.</exception>
        public AngleAxisRotation(ElementaryRotation rotation)
        {
            m_angle = rotation.Angle;
            // Elementary rotation axes map First, Second and Third to X, Y and Z; any other value
            // throws.
            switch (rotation.Axis)
            {
                case AxisIndicator.First:
                    m_axis = UnitCartesian.UnitX;
                    break;
                case AxisIndicator.Second:
                    m_axis = UnitCartesian.UnitY;
                    break;
                case AxisIndicator.Third:
                    m_axis = UnitCartesian.UnitZ;
                    break;
                default:
                    throw new UnsupportedCaseException(CoreLocalization.RotationUsesIncorrectAxis);
            }
        }

        /// <summary>
        /// Creates a new <see cref="AngleAxisRotation"/> from a unit quaternion.
        /// </summary>
        /// <param name="quaternion">The unit quaternion.</param>
        public AngleAxisRotation(UnitQuaternion quaternion)
        {
            // The identity has a zero vector part with no direction to normalize, so it gets the
            // same angle and axis as Zero. Only an exact match takes this path.
            if (quaternion == UnitQuaternion.Identity)
            {
                m_axis = new UnitCartesian(1.0, 0.0, 0.0);
                m_angle = 0.0;
                return;
            }
            
            var vector = new Cartesian(quaternion.X, quaternion.Y, quaternion.Z);
            var scalar = quaternion.W;
            var norm = vector.Magnitude;
            
            // The angle is 2 * atan2(|v|, w). Since |v| is never negative, the result lies in [0,
            // 2π]. Example: w = |v| = 0.7071 gives 2 * π/4 = π/2.
            m_angle = 2.0 * Math.Atan2(norm, scalar);
            // The axis is the direction of the vector part; a quaternion with negative w yields an
            // angle above π rather than a flipped axis.
            m_axis = vector.Normalize();
        }

        /// <summary>
        /// Creates a new <see cref="AngleAxisRotation"/> from a rotation matrix.
        /// </summary>
        /// <param name="matrix">The rotation matrix.</param>
        public AngleAxisRotation(Matrix3By3 matrix)
            : this(new UnitQuaternion(matrix))
        {
        }

        /// <summary>
        /// Returns a new <see cref="AngleAxisRotation"/> that is the inverse (negative) of this instance.
        /// </summary>
        /// <returns>The <see cref="AngleAxisRotation"/>.</returns>
        public AngleAxisRotation Invert()
        {
            // Negating the angle about the same axis gives the inverse; the axis is never flipped.
            return new AngleAxisRotation(-m_angle, m_axis);
        }

        /// <summary>
        /// Multiplies an <see cref="AngleAxisRotation"/> by a scalar.
        /// </summary>
        /// <param name="scalar">The scalar.</param>
        /// <returns>The result of the multiplication.</returns>
        public AngleAxisRotation Multiply(double scalar)
        {
            // Only the angle is scaled, and it is not wrapped. Example: an angle of π/2 times 3
            // gives 3π/2, and times 5 gives 5π/2.
            return new AngleAxisRotation(m_angle * scalar, m_axis);
        }

        /// <summary>
        /// Multiplies an <see cref="AngleAxisRotation"/> by a scalar.
        /// </summary>
        /// <param name="rotation">The AngleAxisRotation.</param>
        /// <param name="scalar">The scalar.</param>
        /// <returns>The result of the multiplication.</returns>
        public static AngleAxisRotation operator *(AngleAxisRotation rotation, double scalar)
        {
            return rotation.Multiply(scalar);
        }

        /// <summary>
        /// Multiplies an <see cref="AngleAxisRotation"/> by a scalar.
        /// </summary>
        /// <param name="scalar">The scalar.</param>
        /// <param name="rotation">The AngleAxisRotation.</param>
        /// <returns>The result of the multiplication.</returns>
        public static AngleAxisRotation operator *(double scalar, AngleAxisRotation rotation)
        {
            return rotation.Multiply(scalar);
        }

        #region Equality

        /// <summary>
        /// Determines whether an object is the same as this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>True if both objects are equal; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            return (obj is AngleAxisRotation) && Equals((AngleAxisRotation)obj);
        }

        /// <summary>
        /// Determines if two <see cref="AngleAxisRotation"/> instances are equal.
        /// </summary>
        /// <param name="other">The object.</param>
        /// <param name="epsilon">The epsilon tolerance.</param>
        /// <returns>A value indicating if the two objects are equal.</returns>
        public bool EqualsEpsilon(AngleAxisRotation other, double epsilon)
        {
            // The same epsilon bounds the angle difference and is passed on to the axis
            // comparison.
            return Math.Abs(Angle - other.Angle) < epsilon
                && Axis.EqualsEpsilon(other.Axis, epsilon);
        }

        /// <summary>
        /// Computes the hashcode for this object.
        /// </summary>
        /// <returns>The hashcode.</returns>
        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares.
            return m_angle.GetHashCode() ^ m_axis.GetHashCode();
        }

        #endregion

        #region String

        /// <summary>
        /// Returns a string representing this instance.
        /// </summary>
        /// <returns>A string representing this instance.</returns>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder(80);

            sb.Append(m_angle.ToString(CultureInfo.CurrentCulture));
            sb.Append(", ");
            sb.Append(m_axis.ToString());

            return sb.ToString();
        }

        #endregion

        #region Operators

        /// <summary>
        /// Determines if two <see cref="AngleAxisRotation"/> instances are equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns>A value indicating if the two instances are equal.</returns>
        public static bool operator ==(AngleAxisRotation left, AngleAxisRotation right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines if two <see cref="AngleAxisRotation"/> instances are not equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns>A value indicating if the two instances are not equal.</returns>
        public static bool operator !=(AngleAxisRotation left, AngleAxisRotation right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region IEquatable<AngleAxisRotation> Members

        /// <summary>
        /// Determines whether the specified object is the same as this instance.
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        /// <returns>A value indicated whether the objects are the same.</returns>
        public bool Equals(AngleAxisRotation other)
        {
            // Exact comparison: rotations that are physically equal, such as angles differing by
            // 2π or a negated angle with a negated axis, compare unequal.
            return other.Angle == Angle && other.Axis == Axis;
        }

        #endregion
    }
}
