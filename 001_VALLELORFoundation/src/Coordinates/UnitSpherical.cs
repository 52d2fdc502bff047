using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Diagnostics;
using System;
using System.Globalization;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Provides 3 dimensional coordinates based on longitude, and planetocentric latitude that is always on the unit sphere (i.e. magnitude = 1.0).
    /// Note that the values for magnitude are clamped to 1.0 on construction.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct UnitSpherical : IEquatable<UnitSpherical>
    {
        private static readonly Int32 s_length = 2; // Length needs to be defined before any static methods run.

        private readonly Double m_clock;
        private readonly Double m_cone;

        /// <summary>
        /// Gets the clock angle.
        /// </summary>
        public Double Clock
        {
            get { return m_clock; }
        }

        /// <summary>
        /// Gets the cone angle.
        /// </summary>
        public Double Cone
        {
            get { return m_cone; }
        }

        /// <summary>
        /// Gets the magnitude, which is always 1.0.
        /// </summary>
        public Double Magnitude
        {
            // Magnitude is not stored; every instance lies on the unit sphere.
            get { return 1.0; }
        }

        /// <summary>
        /// Gets the number of elements in this set of coordinates.
        /// </summary>
        public Int32 Length
        {
            // Two stored coordinates: clock and cone.
            get { return s_length; }
        }

        /// <summary>
        /// Gets the value of the specified element with <paramref name="index"/> of 0 and 1 corresponding to the coordinates
        /// <see cref="Clock"/> and <see cref="Cone"/>.
        /// </summary>
        /// <param name="index">Either 0 or 1 corresponding to the coordinates <see cref="Clock"/> or <see cref="Cone"/>.</param>
        /// <returns>The coordinate associated with the specified <paramref name="index"/>.</returns>
        public Double this[Int32 index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return Clock;
                    case 1:
                        return Cone;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        /// <summary>
        /// Creates a new instance from a sequence of elements starting at a specified location
        /// in the <paramref name="elements"/> array.
        /// </summary>
        /// <param name="elements">The sequence of elements.</param>
        /// <param name="startIndex">The start index of the sequence.</param>
        public UnitSpherical(Double[] elements, Int32 startIndex)
        {
            elements.ThrowIfNull(nameof(elements));

            // At least two elements must remain from startIndex. Example: with a length-3 array,
            // startIndex 1 reads elements 1 and 2, while startIndex 2 throws.
            if (startIndex >= elements.Length || (elements.Length - startIndex) < s_length)
            {
                throw new ArgumentOutOfRangeException(nameof(elements), String.Format(CultureInfo.CurrentCulture, CoreLocalization.MustBeConstructedFromSpecificNumberOfElements, typeof(UnitSpherical), 2));
            }

            m_clock = elements[startIndex];
            m_cone = elements[startIndex + 1];
        }

        /// <summary>
        /// Creates a new instance from the values supplied in the <paramref name="elements"/> array.
        /// </summary>
        /// <param name="elements">The sequence of elements.</param>
        public UnitSpherical(Double[] elements)
            // Chain ctor.
            : this(elements, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance from the values supplied.
        /// </summary>
        /// <param name="clock">The clock.</param>
        /// <param name="cone">The cone.</param>
        public UnitSpherical(Double clock, Double cone)
        {
            // The angles are stored as given, with no wrapping into a range.
            m_clock = clock;
            m_cone = cone;
        }

        /// <summary>
        /// Initializes a new instance from the given <paramref name="coordinates"/>.
        /// </summary>
        /// <param name="coordinates">The cartesian coordinates from which to create this instance of <see cref="UnitSpherical"/>.</param>
        public UnitSpherical(UnitCartesian coordinates)
        {
            double x = coordinates.X;
            double y = coordinates.Y;
            double z = coordinates.Z;

            // The clock comes from Atan2(y, x), in (-π, π]. The cone is measured from +Z, in [0,
            // π]. Example: (0, 1, 0) gives clock π/2, cone π/2; (0, 0, 1) gives clock 0, cone 0.
            double xAndYsqrd = x * x + y * y;

            m_clock = Math.Atan2(y, x);
            m_cone = Math.Atan2(Math.Sqrt(xAndYsqrd), z);
        }

        /// <summary>
        /// Initializes a new instance from the given <paramref name="coordinates"/>.
        /// </summary>
        public UnitSpherical(Spherical coordinates)
        {
            // The source's magnitude is dropped; only its two angles are kept.
            m_clock = coordinates.Clock;
            m_cone = coordinates.Cone;
        }



        #region IEquatable<UnitSpherical>

        /// <summary>
        /// Compares this instance to another of its own type and returns a 'value equality' result.
        /// Two instances of this type are considered equal if all their members are equal.
        /// </summary>
        /// <param name="other">The other instance of this type to compare to this one.</param>
        /// <returns>
        /// 	<c>true</c> if <paramref name="other"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public Boolean Equals(UnitSpherical other)
        {
            // Exact comparison: angles that differ by 2π, or differing clocks at cone 0, compare
            // unequal even though they give the same direction. A NaN angle makes an instance
            // unequal to itself.
            return (Clock == other.Clock) &&
                (Cone == other.Cone);
        }

        #endregion

        /// <summary>
        /// Compares the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <param name="epsilon">The epsilon.</param>
        public Boolean EqualsEpsilon(UnitSpherical other, Double epsilon)
        {
            // The comparison is strict, so an epsilon of 0 never matches.
            return (Math.Abs(Clock - other.Clock) < epsilon) &&
                (Math.Abs(Cone - other.Cone) < epsilon);
        }

        /// <summary>
        /// Compares this instance to another object and returns a 'value equality' result.
        /// Two instances of this type are considered equal if all their members are equal.
        /// </summary>
        /// <param name="obj">The other instance of this type to compare to this one.</param>
        /// <returns><c>true</c> if <paramref name="obj"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override Boolean Equals(Object obj)
        {
            return (obj is UnitSpherical) && Equals((UnitSpherical)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "GetHashCode exception prohibits readonly fields.")]
        public override Int32 GetHashCode()
        {
            // XOR makes swapped clock and cone values hash alike. Equal instances still always
            // hash alike.
            return m_clock.GetHashCode() ^
                m_cone.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>
        /// A string that represents this instance.
        /// </returns>
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder(80);
            // Uses the current culture, so the text differs between cultures, for example in the
            // decimal separator.
            builder.Append(m_clock.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_cone.ToString(CultureInfo.CurrentCulture));

            return builder.ToString();
        }

        /// <summary>
        /// Implements the == operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static Boolean operator ==(UnitSpherical left, UnitSpherical right)
        {
            // Both operators share Equals, so they follow the same exact-comparison rule.
            return left.Equals(right);
        }

        /// <summary>
        /// Implements the != operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static Boolean operator !=(UnitSpherical left, UnitSpherical right)
        {
            return !left.Equals(right);
        }

    }
}
