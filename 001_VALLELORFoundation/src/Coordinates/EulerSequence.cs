namespace VALLELOR.Foundation.Coordinates
{
    using System;
    using System.Text;
    using VALLELOR.Foundation;
    using VALLELOR.Foundation.Geometry;

    /// <summary>
    /// Represents a transformation from the space of one coordinate system to another via the sequential rotation of three
    /// angles about each rotation axis in succession.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct EulerSequence : IEquatable<EulerSequence>
    {
        #region Fields
        /// <summary>
        /// The rotations are applied in field order. The element constructor does not check their
        /// axes, so only reading Sequence shows whether they form one of the supported orders.
        /// </summary>
        private readonly ElementaryRotation m_first;
        private readonly ElementaryRotation m_second;
        private readonly ElementaryRotation m_third;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the first rotation.
        /// </summary>
        public ElementaryRotation FirstRotation
        {
            get { return m_first; }
        }

        /// <summary>
        /// Gets the second rotation.
        /// </summary>
        public ElementaryRotation SecondRotation
        {
            get { return m_second; }
        }

        /// <summary>
        /// Gets the third rotation.
        /// </summary>
        public ElementaryRotation ThirdRotation
        {
            get { return m_third; }
        }

        /// <summary>
        /// Gets a value indicating the axis order for the three rotations of the transformation.
        /// The value will be a constant of the form <c>Euler<i>abc</i></c>, where <i>a</i>, <i>b</i>, and <i>c</i> are the
        /// digits 1, 2, or 3, indicating the x, y, or z axis, respectively.
        /// </summary>
        public EulerSequenceIndicator Sequence
        {
            // This is recomputed from the stored axes on every read. It throws
            // UnsupportedCaseException when the rotations were supplied directly with a
            // combination such as x, x, y.
            get { return Indicator(m_first.Axis, m_second.Axis, m_third.Axis); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Computes a value indicating the axis order for a transformation consisting of three rotations about the specified axes.
        /// </summary>
        /// <param name="first">The axis for the first rotation in the transformation.</param>
        /// <param name="second">The axis for the second rotation in the transformation.</param>
        /// <param name="third">The axis for the third rotation in the transformation.</param>
        /// <returns>An indicator for the axes of the transformation.</returns>
        /// <exception cref="UnsupportedCaseException">The specified combination of axes is not supported.</exception>
        public static EulerSequenceIndicator Indicator(AxisIndicator first, AxisIndicator second, AxisIndicator third)
        {
            // Only the twelve orders with no two consecutive axes equal are mapped. Six of them
            // repeat the first axis as the third, and six use all three axes. Any other
            // combination leaves the nested switches through a break and reaches the throw at the
            // end.
            switch (first)
            {
                // x
                case AxisIndicator.First:
                {
                    switch (second)
                    {
                        // x, y
                        case AxisIndicator.Second:
                        {
                            switch (third)
                            {
                                // x, y, x
                                case AxisIndicator.First:
                                    return EulerSequenceIndicator.Euler121;

                                // x, y, z
                                case AxisIndicator.Third:
                                    return EulerSequenceIndicator.Euler123;
                            }
                            break;
                        }

                        // x, z
                        case AxisIndicator.Third:
                        {
                            switch (third)
                            {
                                // x, z, x
                                case AxisIndicator.First:
                                    return EulerSequenceIndicator.Euler131;

                                // x, z, y
                                case AxisIndicator.Second:
                                    return EulerSequenceIndicator.Euler132;
                            }
                            break;
                        }
                    }
                    break;
                }

                // y
                case AxisIndicator.Second:
                {
                    switch (second)
                    {
                        // y, x
                        case AxisIndicator.First:
                        {
                            switch (third)
                            {
                                // y, x, y
                                case AxisIndicator.Second:
                                    return EulerSequenceIndicator.Euler212;

                                // y, x, z
                                case AxisIndicator.Third:
                                    return EulerSequenceIndicator.Euler213;
                            }
                            break;
                        }

                        // y, z
                        case AxisIndicator.Third:
                        {
                            switch (third)
                            {
                                // y, z, x
                                case AxisIndicator.First:
                                    return EulerSequenceIndicator.Euler231;

                                // y, z, y
                                case AxisIndicator.Second:
                                    return EulerSequenceIndicator.Euler232;
                            }
                            break;
                        }
                    }
                    break;
                }

                // z
                case AxisIndicator.Third:
                {
                    switch (second)
                    {
                        // z, x
                        case AxisIndicator.First:
                        {
                            switch (third)
                            {
                                // z, x, y
                                case AxisIndicator.Second:
                                    return EulerSequenceIndicator.Euler312;

                                // z, x, z
                                case AxisIndicator.Third:
                                    return EulerSequenceIndicator.Euler313;
                            }
                            break;
                        }

                        // z, y
                        case AxisIndicator.Second:
                        {
                            switch (third)
                            {
                                // z, y, x
                                case AxisIndicator.First:
                                    return EulerSequenceIndicator.Euler321;

                                // z, y, z
                                case AxisIndicator.Third:
                                    return EulerSequenceIndicator.Euler323;
                            }
                            break;
                        }
                    }
                    break;
                }
            }

            // Reached for consecutive repeats such as x, x, z and for axis values other than
            // First, Second and Third.
            throw new UnsupportedCaseException();
        }

        /// <summary>
        /// Gets the axis of the first rotation in the transformation.
        /// </summary>
        /// <param name="sequence">The rotation axis indicator.</param>
        /// <returns>One of the constants <c>First</c>, <c>Second</c>, and <c>Third</c>, if the conversion is supported.</returns>
        /// <exception cref="UnsupportedCaseException">The specified conversion is not supported.</exception>
        public static AxisIndicator FirstAxis(EulerSequenceIndicator sequence)
        {
            // The digits of the constant name give the axes in order, with 1 = First, 2 = Second
            // and 3 = Third. This returns the first digit, so Euler231 gives Second. SecondAxis
            // and ThirdAxis read the other digits the same way, and all three must stay consistent
            // with Indicator.
            switch (sequence)
            {
                case EulerSequenceIndicator.Euler121:
                case EulerSequenceIndicator.Euler123:
                case EulerSequenceIndicator.Euler131:
                case EulerSequenceIndicator.Euler132:
                    return AxisIndicator.First;

                case EulerSequenceIndicator.Euler212:
                case EulerSequenceIndicator.Euler213:
                case EulerSequenceIndicator.Euler231:
                case EulerSequenceIndicator.Euler232:
                    return AxisIndicator.Second;

                case EulerSequenceIndicator.Euler312:
                case EulerSequenceIndicator.Euler313:
                case EulerSequenceIndicator.Euler321:
                case EulerSequenceIndicator.Euler323:
                    return AxisIndicator.Third;
            }

            throw new UnsupportedCaseException();
        }

        /// <summary>
        /// Gets the axis of the second rotation in the transformation.
        /// </summary>
        /// <param name="sequence">The rotation axis indicator.</param>
        /// <returns>One of the constants <c>First</c>, <c>Second</c>, and <c>Third</c>, if the conversion is supported.</returns>
        /// <exception cref="UnsupportedCaseException">The specified conversion is not supported.</exception>
        public static AxisIndicator SecondAxis(EulerSequenceIndicator sequence)
        {
            // This reads the middle digit, so Euler132 gives Third and Euler312 gives First.
            switch (sequence)
            {
                case EulerSequenceIndicator.Euler121:
                case EulerSequenceIndicator.Euler123:
                case EulerSequenceIndicator.Euler321:
                case EulerSequenceIndicator.Euler323:
                    return AxisIndicator.Second;

                case EulerSequenceIndicator.Euler131:
                case EulerSequenceIndicator.Euler132:
                case EulerSequenceIndicator.Euler231:
                case EulerSequenceIndicator.Euler232:
                    return AxisIndicator.Third;

                case EulerSequenceIndicator.Euler212:
                case EulerSequenceIndicator.Euler213:
                case EulerSequenceIndicator.Euler312:
                case EulerSequenceIndicator.Euler313:
                    return AxisIndicator.First;
            }

            throw new UnsupportedCaseException();
        }

        /// <summary>
        /// Gets the axis of the third rotation in the transformation.
        /// </summary>
        /// <param name="sequence">The rotation axis indicator.</param>
        /// <returns>One of the constants <c>First</c>, <c>Second</c>, and <c>Third</c>, if the conversion is supported.</returns>
        /// <exception cref="UnsupportedCaseException">The specified conversion is not supported.</exception>
        public static AxisIndicator ThirdAxis(EulerSequenceIndicator sequence)
        {
            // This reads the last digit, so Euler213 gives Third and Euler312 gives Second.
            switch (sequence)
            {
                case EulerSequenceIndicator.Euler121:
                case EulerSequenceIndicator.Euler131:
                case EulerSequenceIndicator.Euler231:
                case EulerSequenceIndicator.Euler321:
                    return AxisIndicator.First;

                case EulerSequenceIndicator.Euler123:
                case EulerSequenceIndicator.Euler213:
                case EulerSequenceIndicator.Euler323:
                    return AxisIndicator.Third;

                case EulerSequenceIndicator.Euler132:
                case EulerSequenceIndicator.Euler212:
                case EulerSequenceIndicator.Euler232:
                case EulerSequenceIndicator.Euler312:
                    return AxisIndicator.Second;

                case EulerSequenceIndicator.Euler313:
                    return AxisIndicator.Third;
            }

            throw new UnsupportedCaseException();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EulerSequence"/> structure.
        /// </summary>
        /// <param name="angle1">The angle around the first coordinate axis, in radians.</param>
        /// <param name="angle2">The angle around the second coordinate axis, in radians.</param>
        /// <param name="angle3">The angle around the third coordinate axis, in radians.</param>
        /// <param name="sequence">A value indicating the sequence of rotations.</param>
        /// <exception cref="UnsupportedCaseException">The specified sequence is not supported.</exception>
        public EulerSequence(double angle1, double angle2, double angle3, EulerSequenceIndicator sequence)
        {
            // Angles pair with axes by position: angle1 with the first digit of sequence, angle2
            // with the second and angle3 with the third. An unsupported sequence throws at the
            // first lookup.
            m_first = new ElementaryRotation(FirstAxis(sequence), angle1);
            m_second = new ElementaryRotation(SecondAxis(sequence), angle2);
            m_third = new ElementaryRotation(ThirdAxis(sequence), angle3);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EulerSequence"/> structure.
        /// </summary>
        /// <param name="firstRotation">The first rotation in the sequence.</param>
        /// <param name="secondRotation">The second rotation in the sequence.</param>
        /// <param name="thirdRotation">The third rotation in the sequence.</param>
        public EulerSequence(ElementaryRotation firstRotation, ElementaryRotation secondRotation, ElementaryRotation thirdRotation)
        {
            // No axis check is made here. An unsupported combination is only reported when
            // Sequence is read.
            m_first = firstRotation;
            m_second = secondRotation;
            m_third = thirdRotation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EulerSequence"/> structure from the equivalent heading-pitch-roll sequence.
        /// </summary>
        /// <param name="sequence">The heading-pitch-roll sequence.</param>
        public EulerSequence(YawPitchRoll sequence)
        {
            // The order is reversed: the heading-pitch-roll third rotation becomes this sequence's
            // first, and its first becomes this sequence's third.
            m_first = sequence.ThirdRotation;
            m_second = sequence.SecondRotation;
            m_third = sequence.FirstRotation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EulerSequence"/> structure from the given matrix.
        /// </summary>
        /// <param name="matrix">A right-handed rotation matrix.</param>
        /// <param name="sequence">A value indicating the sequence of rotations.</param>
        /// <exception cref="UnsupportedCaseException">The specified sequence is not supported.</exception>
        /// <remarks>
        /// The rotations are
        /// positive from +x to +y, from +y to +z, and from +z to +x.  The angles are all from -180 degrees to +180 degrees
        /// </remarks>
        public EulerSequence(Matrix3By3 matrix, EulerSequenceIndicator sequence)
        {
            double angle1;
            double angle2;
            double angle3;

            // Each case reads its angles from matrix elements by formulas specific to that order.
            // Atan2 returns values in (-π, π], so the first and third angles cover a full turn.
            // The middle angle comes from Acos when the first and third axes match, giving [0, π],
            // and from Asin otherwise, giving [-π/2, π/2]. An element pushed just past ±1 by
            // rounding makes Acos or Asin return NaN.
            switch (sequence)
            {
                case EulerSequenceIndicator.Euler121:
                    angle1 = +Math.Atan2(matrix.M12, -matrix.M13);
                    m_first = new ElementaryRotation(AxisIndicator.First, angle1);

                    // When M11 is ±1 (angle2 is 0 or π), M12, M13, M21 and M31 are all zero. Both
                    // Atan2 calls then see two zeros, and the matrix fixes only a combination of
                    // the first and third angles, not each one.
                    angle2 = +Math.Acos(matrix.M11);
                    m_second = new ElementaryRotation(AxisIndicator.Second, angle2);

                    angle3 = +Math.Atan2(matrix.M21, matrix.M31);
                    m_third = new ElementaryRotation(AxisIndicator.First, angle3);
                    break;

                case EulerSequenceIndicator.Euler123:
                    angle1 = +Math.Atan2(-matrix.M32, matrix.M33);
                    m_first = new ElementaryRotation(AxisIndicator.First, angle1);

                    // When M31 is ±1 (angle2 is ±π/2), M32, M33, M21 and M11 are all zero. The
                    // first and third angles are then no longer separately determined by the
                    // matrix.
                    angle2 = +Math.Asin(matrix.M31);
                    m_second = new ElementaryRotation(AxisIndicator.Second, angle2);

                    angle3 = +Math.Atan2(-matrix.M21, matrix.M11);
                    m_third = new ElementaryRotation(AxisIndicator.Third, angle3);
                    break;

                case EulerSequenceIndicator.Euler131:
                    angle1 = +Math.Atan2(matrix.M13, matrix.M12);
                    m_first = new ElementaryRotation(AxisIndicator.First, angle1);

                    angle2 = +Math.Acos(matrix.M11);
                    m_second = new ElementaryRotation(AxisIndicator.Third, angle2);

                    angle3 = +Math.Atan2(matrix.M31, -matrix.M21);
                    m_third = new ElementaryRotation(AxisIndicator.First, angle3);
                    break;

                case EulerSequenceIndicator.Euler132:
                    angle1 = +Math.Atan2(matrix.M23, matrix.M22);
                    m_first = new ElementaryRotation(AxisIndicator.First, angle1);

                    angle2 = +Math.Asin(-matrix.M21);
                    m_second = new ElementaryRotation(AxisIndicator.Third, angle2);

                    angle3 = +Math.Atan2(matrix.M31, matrix.M11);
                    m_third = new ElementaryRotation(AxisIndicator.Second, angle3);
                    break;

                case EulerSequenceIndicator.Euler212:
                    angle1 = +Math.Atan2(matrix.M21, matrix.M23);
                    m_first = new ElementaryRotation(AxisIndicator.Second, angle1);

                    angle2 = +Math.Acos(matrix.M22);
                    m_second = new ElementaryRotation(AxisIndicator.First, angle2);

                    angle3 = +Math.Atan2(matrix.M12, -matrix.M32);
                    m_third = new ElementaryRotation(AxisIndicator.Second, angle3);
                    break;

                case EulerSequenceIndicator.Euler213:
                    angle1 = +Math.Atan2(matrix.M31, matrix.M33);
                    m_first = new ElementaryRotation(AxisIndicator.Second, angle1);

                    angle2 = +Math.Asin(-matrix.M32);
                    m_second = new ElementaryRotation(AxisIndicator.First, angle2);

                    angle3 = +Math.Atan2(matrix.M12, matrix.M22);
                    m_third = new ElementaryRotation(AxisIndicator.Third, angle3);
                    break;

                case EulerSequenceIndicator.Euler231:
                    angle1 = +Math.Atan2(-matrix.M13, matrix.M11);
                    m_first = new ElementaryRotation(AxisIndicator.Second, angle1);

                    angle2 = +Math.Asin(matrix.M12);
                    m_second = new ElementaryRotation(AxisIndicator.Third, angle2);

                    angle3 = +Math.Atan2(-matrix.M32, matrix.M22);
                    m_third = new ElementaryRotation(AxisIndicator.First, angle3);
                    break;

                case EulerSequenceIndicator.Euler232:
                    angle1 = +Math.Atan2(matrix.M23, -matrix.M21);
                    m_first = new ElementaryRotation(AxisIndicator.Second, angle1);

                    angle2 = +Math.Acos(matrix.M22);
                    m_second = new ElementaryRotation(AxisIndicator.Third, angle2);

                    angle3 = +Math.Atan2(matrix.M32, matrix.M12);
                    m_third = new ElementaryRotation(AxisIndicator.Second, angle3);
                    break;

                case EulerSequenceIndicator.Euler312:
                    angle1 = +Math.Atan2(-matrix.M21, matrix.M22);
                    m_first = new ElementaryRotation(AxisIndicator.Third, angle1);

                    angle2 = +Math.Asin(matrix.M23);
                    m_second = new ElementaryRotation(AxisIndicator.First, angle2);

                    angle3 = +Math.Atan2(-matrix.M13, matrix.M33);
                    m_third = new ElementaryRotation(AxisIndicator.Second, angle3);
                    break;

                case EulerSequenceIndicator.Euler313:
                    angle1 = +Math.Atan2(matrix.M31, -matrix.M32);
                    m_first = new ElementaryRotation(AxisIndicator.Third, angle1);

                    angle2 = +Math.Acos(matrix.M33);
                    m_second = new ElementaryRotation(AxisIndicator.First, angle2);

                    angle3 = +Math.Atan2(matrix.M13, matrix.M23);
                    m_third = new ElementaryRotation(AxisIndicator.Third, angle3);
                    break;

                case EulerSequenceIndicator.Euler321:
                    // Example: with M11 = M22 = 0.8, M12 = 0.6, M21 = -0.6, M33 = 1 and every
                    // other element zero, this gives angle1 = atan2(0.6, 0.8) ≈ 0.6435 rad, angle2
                    // = asin(0) = 0 and angle3 = atan2(0, 1) = 0.
                    angle1 = +Math.Atan2(matrix.M12, matrix.M11);
                    m_first = new ElementaryRotation(AxisIndicator.Third, angle1);

                    angle2 = +Math.Asin(-matrix.M13);
                    m_second = new ElementaryRotation(AxisIndicator.Second, angle2);

                    angle3 = +Math.Atan2(matrix.M23, matrix.M33);
                    m_third = new ElementaryRotation(AxisIndicator.First, angle3);
                    break;

                case EulerSequenceIndicator.Euler323:
                    angle1 = +Math.Atan2(matrix.M32, matrix.M31);
                    m_first = new ElementaryRotation(AxisIndicator.Third, angle1);

                    angle2 = +Math.Acos(matrix.M33);
                    m_second = new ElementaryRotation(AxisIndicator.Second, angle2);

                    angle3 = +Math.Atan2(matrix.M23, -matrix.M13);
                    m_third = new ElementaryRotation(AxisIndicator.Third, angle3);
                    break;

                default:
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EulerSequence"/> structure from the given quaternion.
        /// </summary>
        /// <param name="quaternion">The rotation quaternion.</param>
        /// <param name="sequence">A value indicating the sequence of rotations.</param>
        /// <exception cref="UnsupportedCaseException">The specified sequence is not supported.</exception>
        public EulerSequence(UnitQuaternion quaternion, EulerSequenceIndicator sequence)
            : this(new Matrix3By3(quaternion), sequence)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EulerSequence"/> structure from the given rotation.
        /// </summary>
        /// <param name="rotation">The angle-axis rotation.</param>
        /// <param name="sequence">A value indicating the sequence of rotations.</param>
        /// <exception cref="UnsupportedCaseException">The specified sequence is not supported.</exception>
        public EulerSequence(AngleAxisRotation rotation, EulerSequenceIndicator sequence)
            : this(new Matrix3By3(rotation), sequence)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates an <see cref="EulerSequence"/> that represents the inverse of this sequence.
        /// </summary>
        /// <returns>The inverse sequence.</returns>
        public EulerSequence Invert()
        {
            // Reversing the order and inverting each rotation follows (ABC)⁻¹ = C⁻¹B⁻¹A⁻¹. For
            // example, a 123 sequence becomes a 321 sequence whose rotations are the inverses of
            // the third, second and first rotations, in that order.
            return new EulerSequence(ThirdRotation.Invert(), SecondRotation.Invert(), FirstRotation.Invert());
        }
        #endregion

        #region Equality
        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this <see cref="EulerSequence" />.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this <see cref="EulerSequence" />.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="obj" /> is a <see cref="EulerSequence" /> and this instance is the
        /// same instance or is equal to (as determined by <see cref="Equals(EulerSequence)" />) <paramref name="obj" />.
        /// Otherwise, <c>false</c>.
        /// </returns>
        public override Boolean Equals(Object obj)
        {
            return (obj is EulerSequence) && Equals((EulerSequence)obj);
        }

        /// <summary>
        /// Indicates whether each rotation of this instance is within the given tolerance of the corresponding
        /// rotation of another instance.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <param name="epsilon">The amount by which each element may differ for the elements to be considered equal.</param>
        /// <returns><c>true</c> if the instances are equal within the tolerance; otherwise, <c>false</c>.</returns>
        public Boolean EqualsEpsilon(EulerSequence other, Double epsilon)
        {
            // Stops at the first rotation outside the tolerance. What counts as within epsilon for
            // a single rotation is decided by ElementaryRotation.EqualsEpsilon.
            if (m_first.EqualsEpsilon(other.FirstRotation, epsilon))
            {
                if (m_second.EqualsEpsilon(other.SecondRotation, epsilon))
                {
                    return m_third.EqualsEpsilon(other.ThirdRotation, epsilon);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override Int32 GetHashCode()
        {
            // Multiplying by 397 before each xor makes the hash depend on rotation order, so a
            // sequence and its reversed order usually hash differently. Overflow wraps in the
            // default unchecked context. The hash covers the same three fields that Equals
            // compares.
            var hash = m_first.GetHashCode();

            hash = (hash * 397) ^ m_second.GetHashCode();
            hash = (hash * 397) ^ m_third.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override String ToString()
        {
            var builder = new StringBuilder();

            builder.Append(m_first);
            builder.Append(", ");
            builder.Append(m_second);
            builder.Append(", ");
            builder.Append(m_third);

            return builder.ToString();
        }

        /// <summary>
        /// Compares two instances of <see cref="EulerSequence" /> and returns a value indicating whether they are exactly equal.
        /// </summary>
        /// <param name="left">The first instance to compare.</param>
        /// <param name="right">The second instance to compare.</param>
        /// <returns><c>true</c> if the instances are equal; otherwise, <c>false</c>.</returns>
        public static Boolean operator ==(EulerSequence left, EulerSequence right)
        {
            // This is an exact comparison, so angles that differ only by rounding compare unequal.
            // Compare computed values with EqualsEpsilon.
            return left.Equals(right);
        }

        /// <summary>
        /// Compares two instances of <see cref="EulerSequence" /> and returns a value indicating whether they are not exactly equal.
        /// </summary>
        /// <param name="left">The first instance to compare.</param>
        /// <param name="right">The second instance to compare.</param>
        /// <returns><c>true</c> if the instances are not equal; otherwise, <c>false</c>.</returns>
        public static Boolean operator !=(EulerSequence left, EulerSequence right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Indicates whether this instance is exactly equal to another instance of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns><c>true</c> if the instances are equal; otherwise, <c>false</c>.</returns>
        public Boolean Equals(EulerSequence other)
        {
            // Each pair of rotations is compared exactly and in order, so the same three rotations
            // in a different order are not equal.
            if (m_first.Equals(other.m_first))
            {
                if (m_second.Equals(other.m_second))
                {
                    return m_third.Equals(other.m_third);
                }
            }

            return false;
        }
        #endregion
    }
}
