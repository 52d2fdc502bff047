using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Represents the yaw/pitch/roll (aka Y-P-R) angle sequence relating two coordinate frames
    /// using three angles and an indicator of the position and rotation direction of each.
    /// </summary>
    [CSToJavaImmutableValueType]
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes",
        Justification=
            "Overrides Object.Equals, IEquatable<T>.Equals, ==, and !=.  Fxcop and VS2005 fails to recognize Object.Equals and IEquatable<T>.Equals as candidate methods to override.")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible",
        Justification="Nested types do not come into play with our upcoming big change (MMHCB).")]
    public struct YawPitchRoll : IEquatable<YawPitchRoll>
    {
        /// <summary>
        /// Gets an elementary rotation about one of the axes in the first position.
        /// </summary>
        public ElementaryRotation FirstRotation
        {
            get
            {
                return m_first;
            }
        }

        /// <summary>
        /// Gets an elementary rotation about one of the axes in the second position.
        /// </summary>
        public ElementaryRotation SecondRotation
        {
            get
            {
                return m_second;
            }
        }

        /// <summary>
        /// Gets an elementary rotation about one of the axes in the third position.
        /// </summary>
        public ElementaryRotation ThirdRotation
        {
            get
            {
                return m_third;
            }
        }

        /// <summary>
        /// Gets the rotation sequence indicator that defines this rotation sequence.
        /// </summary>
        public YawPitchRollIndicator Sequence
        {
            get
            {
                // Computed from the three axes on each read. An instance built from
                // ElementaryRotations that repeat an axis in adjacent positions has no indicator,
                // and this read throws UnsupportedCaseException.
                return Indicator(m_first.Axis, m_second.Axis, m_third.Axis);
            }
        }

        #region

        /// <summary>
        /// Gets the rotation sequence indication a particular sequence of rotation axes.
        /// </summary>
        /// <param name="first">the first axis in the sequence.</param>
        /// <param name="second">the second axis in the sequence.</param>
        /// <param name="third">the third axis in the sequence.</param>
        /// <returns>the corresponding rotation sequence indicator.</returns>
        public static YawPitchRollIndicator Indicator(AxisIndicator first, AxisIndicator second, AxisIndicator third)
        {
            // Axis First stands for roll, Second for pitch and Third for yaw, as the case comments
            // show. Adjacent axes must differ, while the first and third may repeat, which gives
            // twelve valid sequences.
            switch (first)
            {
                case AxisIndicator.First:
                    switch (second)
                    {
                        case AxisIndicator.Second:
                            // r, p, r/y
                            switch (third)
                            {
                                case AxisIndicator.First:
                                    return YawPitchRollIndicator.RPR;
                                case AxisIndicator.Third:
                                    return YawPitchRollIndicator.RPY;
                                // Reached when the third axis equals the second.
                                default:
                                    // Case statement is exhaustive
                                    throw new UnsupportedCaseException();
                            }
                        case AxisIndicator.Third:
                            // r, y, r/p                            
                            switch (third)
                            {
                                case AxisIndicator.First:
                                    return YawPitchRollIndicator.RYR;
                                case AxisIndicator.Second:
                                    return YawPitchRollIndicator.RYP;
                                default:
                                    // Case statement is exhaustive
                                    throw new UnsupportedCaseException();
                            }
                        // Reached when the second axis equals the first.
                        default:
                            // Case statements are exhaustive
                            throw new UnsupportedCaseException();
                    }
                case AxisIndicator.Second:
                    switch (second)
                    {
                        case AxisIndicator.First:
                            // p, r, p/y
                            switch (third)
                            {
                                case AxisIndicator.Second:
                                    return YawPitchRollIndicator.PRP;
                                case AxisIndicator.Third:
                                    return YawPitchRollIndicator.PRY;
                                default:
                                    // Case statements are exhaustive
                                    throw new UnsupportedCaseException();
                            }
                        case AxisIndicator.Third:
                            // p, y, p/r
                            switch (third)
                            {
                                case AxisIndicator.First:
                                    return YawPitchRollIndicator.PYR;
                                case AxisIndicator.Second:
                                    return YawPitchRollIndicator.PYP;
                                default:
                                    // Case statements are exhaustive
                                    throw new UnsupportedCaseException();
                            }
                        default:
                            // Case statement is exhaustive
                            throw new UnsupportedCaseException();
                    }
                case AxisIndicator.Third:
                    switch (second)
                    {
                        case AxisIndicator.First:
                            // y, r, y/p                     
                            switch (third)
                            {
                                case AxisIndicator.Second:
                                    return YawPitchRollIndicator.YRP;
                                case AxisIndicator.Third:
                                    return YawPitchRollIndicator.YRY;
                                default:
                                    // Case statements are exhaustive
                                    throw new UnsupportedCaseException();
                            }
                        case AxisIndicator.Second:
                            // y, p, y/r
                            switch (third)
                            {
                                case AxisIndicator.First:
                                    return YawPitchRollIndicator.YPR;
                                case AxisIndicator.Third:
                                    return YawPitchRollIndicator.YPY;
                                default:
                                    // Case statement is exhaustive
                                    throw new UnsupportedCaseException();
                            }
                        default:
                            // Case statement is exhaustive
                            throw new UnsupportedCaseException();
                    }
                default:
                    // Case statement is exhaustive
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Get the axis indicator that indicates which is the first axis in a rotation sequence.
        /// </summary>
        /// <param name="sequence"> the rotation sequence indicator of interest.</param>
        /// <returns> the desired <see cref="AxisIndicator"/> for the first position.</returns>
        public static AxisIndicator FirstAxis(YawPitchRollIndicator sequence)
        {
            // Picks the axis named by the leading letter. FirstAxis, SecondAxis and ThirdAxis
            // invert Indicator and must stay consistent with it.
            switch (sequence)
            {
                case YawPitchRollIndicator.RPR:
                case YawPitchRollIndicator.RPY:
                case YawPitchRollIndicator.RYR:
                case YawPitchRollIndicator.RYP:
                    return AxisIndicator.First;
                case YawPitchRollIndicator.PRP:
                case YawPitchRollIndicator.PRY:
                case YawPitchRollIndicator.PYR:
                case YawPitchRollIndicator.PYP:
                    return AxisIndicator.Second;
                case YawPitchRollIndicator.YRP:
                case YawPitchRollIndicator.YRY:
                case YawPitchRollIndicator.YPR:
                case YawPitchRollIndicator.YPY:
                    return AxisIndicator.Third;
                default:
                    // Case statement is exhaustive
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Get the axis indicator that indicates which is the second axis in a rotation sequence.
        /// </summary>
        /// <param name="sequence"> the rotation sequence indicator of interest.</param>
        /// <returns> the desired <see cref="AxisIndicator"/> for the second position.</returns>
        public static AxisIndicator SecondAxis(YawPitchRollIndicator sequence)
        {
            // Picks the axis named by the middle letter.
            switch (sequence)
            {
                case YawPitchRollIndicator.RPR:
                case YawPitchRollIndicator.RPY:
                case YawPitchRollIndicator.YPR:
                case YawPitchRollIndicator.YPY:
                    return AxisIndicator.Second;
                case YawPitchRollIndicator.PRP:
                case YawPitchRollIndicator.PRY:
                case YawPitchRollIndicator.YRP:
                case YawPitchRollIndicator.YRY:
                    return AxisIndicator.First;
                case YawPitchRollIndicator.RYR:
                case YawPitchRollIndicator.RYP:
                case YawPitchRollIndicator.PYR:
                case YawPitchRollIndicator.PYP:
                    return AxisIndicator.Third;
                default:
                    // Case statement is exhaustive
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// Get the axis indicator that indicates which is the third axis in a rotation sequence.
        /// </summary>
        /// <param name="sequence"> the rotation sequence indicator of interest.</param>
        /// <returns> the desired <see cref="AxisIndicator"/> for the third position.</returns>
        public static AxisIndicator ThirdAxis(YawPitchRollIndicator sequence)
        {
            // Picks the axis named by the last letter.
            switch (sequence)
            {
                case YawPitchRollIndicator.RPR:
                case YawPitchRollIndicator.RYR:
                case YawPitchRollIndicator.PYR:
                case YawPitchRollIndicator.YPR:
                    return AxisIndicator.First;
                case YawPitchRollIndicator.PRP:
                case YawPitchRollIndicator.PYP:
                case YawPitchRollIndicator.RYP:
                case YawPitchRollIndicator.YRP:
                    return AxisIndicator.Second;
                case YawPitchRollIndicator.RPY:
                case YawPitchRollIndicator.PRY:
                case YawPitchRollIndicator.YRY:
                case YawPitchRollIndicator.YPY:
                    return AxisIndicator.Third;
                default:
                    // Case statement is exhaustive
                    throw new UnsupportedCaseException();
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance with values specified by the parameters.
        /// </summary>
        /// <param name="angle1"> the first angle in the yaw/pitch/roll sequence (yaw, pitch, or
        /// roll) specified by the sequence indicator.</param>
        /// <param name="angle2"> the second angle in the yaw/pitch/roll sequence (yaw, pitch, or
        /// roll) specified by the sequence indicator.</param>
        /// <param name="angle3"> the third angle in the yaw/pitch/roll sequence (yaw, pitch, or
        /// roll) specified by the sequence indicator.</param>
        /// <param name="sequence"> specified the particular sequence of angles that are specified 
        /// through angle1, angle2, and angle3.</param>
        public YawPitchRoll(double angle1, double angle2, double angle3, YawPitchRollIndicator sequence)
        {
            // The axis lookups validate the sequence: an unknown indicator throws
            // UnsupportedCaseException before any field is set.
            this.m_first = new ElementaryRotation(FirstAxis(sequence), angle1);
            this.m_second = new ElementaryRotation(SecondAxis(sequence), angle2);
            this.m_third = new ElementaryRotation(ThirdAxis(sequence), angle3);
        }

        /// <summary>
        /// Initializes a new instance from a combination of elementary rotations.
        /// </summary>
        /// <param name="firstRotation">ElementaryRotation with Axis indicating first position.</param>
        /// <param name="secondRotation">ElementaryRotation with Axis indicating second position.</param>
        /// <param name="thirdRotation">ElementaryRotation with Axis indicating third position.</param>
        public YawPitchRoll(ElementaryRotation firstRotation, ElementaryRotation secondRotation, ElementaryRotation thirdRotation)
        {
            // Nothing checks that the axes form a valid sequence. Sequence throws later if they do
            // not.
            this.m_first = firstRotation;
            this.m_second = secondRotation;
            this.m_third = thirdRotation;
        }

        /// <summary>
        /// Initializes a new instance that is equivalent to a given EulerSequence instance.
        /// </summary>
        /// <param name="sequence">the EulerSequence.</param>
        public YawPitchRoll(EulerSequence sequence)
        {
            // Yaw/pitch/roll positions are the Euler positions in reverse order, so this first
            // rotation is the Euler third, and the reverse.
            m_first = sequence.ThirdRotation;
            m_second = sequence.SecondRotation;
            m_third = sequence.FirstRotation;
        }

        /// <summary>
        /// Initializes a new instance that represents the effect of a particular Matrix3By3.
        /// </summary>
        /// <param name="matrix">the Matrix3By3 of interest.</param>
        /// <param name="sequence">the Yaw/Pitch/Roll sequence that this instance should represent,
        /// which may defer from the canonical sequence for the given matrix.
        /// <seealso cref="Matrix3By3{T}.YawPitchRoll(YawPitchRollIndicator)"/></param>
        public YawPitchRoll(Matrix3By3 matrix, YawPitchRollIndicator sequence)
            :
            this(new EulerSequence(matrix, EulerSequence.Indicator(ThirdAxis(sequence), SecondAxis(sequence), FirstAxis(sequence))))
        {
        }

        /// <summary>
        /// Initializes a new instance that describes the transformation represented by a particular
        /// UnitQuaternion instance.
        /// </summary>
        /// <param name="quaternion">the UnitQuaternion of interest.</param>
        /// <param name="sequence">the Yaw/Pitch/Roll sequence that this instance should represent,
        /// which may defer from the canonical sequence for the given quaternion.
        /// <seealso cref="UnitQuaternion.YawPitchRoll(YawPitchRollIndicator)"/></param>
        public YawPitchRoll(UnitQuaternion quaternion, YawPitchRollIndicator sequence)
            :
            this(new Matrix3By3(quaternion), sequence)
        {
        }

        /// <summary>
        /// Initializes a new instance that describes the transformation represented by a particular
        /// AngleAxis instance.
        /// </summary>
        /// <param name="rotation">the AngleAxis of interest.</param>
        /// <param name="sequence">The Yaw/Pitch/Roll sequence that this instance should represent,
        /// which may defer from the canonical sequence for the given angle/axis.</param>
        public YawPitchRoll(AngleAxisRotation rotation, YawPitchRollIndicator sequence)
            :
            this(new Matrix3By3(rotation), sequence)
        {
        }

        /// <summary>
        /// Inverts the yaw/pitch/roll sequence.
        /// </summary>
        public YawPitchRoll Invert()
        {
            // The inverse applies the inverted rotations in reverse order: (A, B, C) becomes (C⁻¹,
            // B⁻¹, A⁻¹). The axis sequence reverses too, so YPR becomes RPY.
            return new YawPitchRoll(ThirdRotation.Invert(), SecondRotation.Invert(), FirstRotation.Invert());
        }

        /// <summary>
        /// Tests for equality between this instance and another.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null or a boxed value of another type is never equal.
            return (obj is YawPitchRoll) && Equals((YawPitchRoll)obj);
        }

        /// <summary>
        /// Tests for approximate equality between this instance and another.  Yaw/Pitch/Roll
        /// sequences are equivalent if their respective ElementaryRotations are equivalent
        /// within tolerance epsilon.
        /// </summary>
        public bool EqualsEpsilon(YawPitchRoll other, double epsilon)
        {
            // Compares position by position. Two instances that give the same overall rotation
            // through different sequences are not equal.
            return m_first.EqualsEpsilon(other.FirstRotation, epsilon)
                && m_second.EqualsEpsilon(other.SecondRotation, epsilon)
                && m_third.EqualsEpsilon(other.ThirdRotation, epsilon);
        }

        /// <summary>
        /// Gets the hash code for this YawPitchRoll.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap on overflow rather than throw in a checked
            // build. Multiplying by 397 makes the hash depend on position, so swapping rotations
            // usually changes it.
            unchecked
            {
                int result = m_first.GetHashCode();
                result = (result * 397) ^ m_second.GetHashCode();
                return (result * 397) ^ m_third.GetHashCode();
            }
        }

        /// <summary>
        /// Gets a string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            StringBuilder myString = new StringBuilder();
            // The three rotations in position order, separated by ", ".
            myString.Append(m_first);
            myString.Append(", ");
            myString.Append(m_second);
            myString.Append(", ");
            myString.Append(m_third);
            return myString.ToString();
        }

        /// <summary>
        /// Overloads the equality operator for two YawPitchRoll instances.
        /// </summary>
        public static bool operator ==(YawPitchRoll left, YawPitchRoll right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Overloads the inequality operator for two YawPitchRoll instances.
        /// </summary>
        public static bool operator !=(YawPitchRoll left, YawPitchRoll right)
        {
            return !left.Equals(right);
        }

        #region IEquatable<YawPitchRoll> Members

        /// <summary>
        /// Compares this YawPitchRoll for equality with another.
        /// </summary>
        /// <param name="other">The YawPitchRoll</param>
        /// <returns>true if the specified YawPitchRoll is equal to this one else false.</returns>
        public bool Equals(YawPitchRoll other)
        {
            // Exact comparison of all three positions. Computed angles usually need EqualsEpsilon
            // instead.
            return m_first.Equals(other.m_first)
                && m_second.Equals(other.m_second)
                && m_third.Equals(other.m_third);
        }

        #endregion

        #region Fields

        /// <summary>
        /// The elementary rotations that define this sequence.
        /// </summary>
        private readonly ElementaryRotation m_first;
        private readonly ElementaryRotation m_second;
        private readonly ElementaryRotation m_third;

        #endregion
    }
}
