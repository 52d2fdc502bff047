using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Defines the location of a single point in the two-dimensional polar coordinate
    /// system.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Polar :
        IEquatable<Polar>
    {
        /// <summary>
        /// Gets the zero polar.
        /// </summary>
        public static Polar Zero
        {
            get { return s_zero; }
        }

        /// <summary>
        /// The angle measuring around the reference axis.
        /// </summary>
        public double Clock
        {
            get
            {
                return m_clock;
            }
        }

        /// <summary>
        /// The distance from the point to the origin.
        /// </summary>
        public double Radial
        {
            get
            {
                return m_radial;
            }
        }

        /// <summary>
        /// Gets the number of elements in a <see cref="Polar"/>.
        /// </summary>
        public int Length
        {
            // An instance property that returns the fixed count of 2, the number of elements the
            // array constructors read.
            get { return s_length; }
        }


        /// <summary>
        /// Gets an element of this <see cref="Polar" /> using indexed access.
        /// </summary>
        /// <param name="index">The index of the element to access; a value of 0 returns <see cref="Clock"/> and a value of 1 returns <see cref="Radial"/>.</param>
        /// <returns>The element.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The index is less than 0 or greater than 1.</exception>
        public double this[int index]
        {
            get
            {
                // The index order matches the array constructor: 0 is clock and 1 is radial.
                switch (index)
                {
                    case 0:
                        return Clock;

                    case 1:
                        return Radial;

                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        }


        /// <summary>
        /// Initializes a new instance of <see cref="Polar" />.
        /// </summary>
        /// <param name="elements">Array of elements to copy two elements from.</param>
        /// <param name="startIndex">The index in the array at which to start copying.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elements"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="startIndex"/> is
        /// greater than or equal to the length of <paramref name="elements"/>, or there are fewer than
        /// <seealso cref="Length"/> elements starting at <paramref name="startIndex"/>.</exception>
        public Polar(double[] elements, int startIndex)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // At least two elements are needed from startIndex on. An array of 3 accepts
            // startIndex 1 but not 2, since 3 - 2 = 1. A negative startIndex passes this check and
            // throws at the array read below.
            if (startIndex >= elements.Length || elements.Length - startIndex < s_length)
            {
                throw new ArgumentOutOfRangeException("elements",
                    String.Format(
                        CultureInfo.CurrentCulture,
                        CoreLocalization.MustBeConstructedFromSpecificNumberOfElements,
                        typeof(Polar),
                        2));
            }

            m_clock = elements[startIndex];
            m_radial = elements[startIndex + 1];
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Polar" />.  The first element is
        /// the clock angle and the second is the radial distance.
        /// </summary>
        /// <param name="elements">Array of elements to copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elements"/> is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="elements"/> has fewer than 2 elements.</exception>
        public Polar(double[] elements)
            : this(elements, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Polar" />.
        /// </summary>
        /// <param name="clock">The angle measuring around the reference axis.</param>
        /// <param name="radial">The distance from the point to the origin.</param>
        public Polar(double clock, double radial)
        {
            m_clock = clock;
            m_radial = radial;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Polar" />.
        /// </summary>
        /// <param name="coordinates">The rectangular coordinates from which to copy.</param>
        public Polar(Rectangular coordinates)
        {
            // Atan2 gives a clock angle in [-pi, pi], measured from the X axis. For example, (0,
            // 2) gives pi/2 and (-1, 0) gives pi. The origin gives a clock of 0.
            m_clock = Math.Atan2(coordinates.Y, coordinates.X);
            m_radial = coordinates.Magnitude;
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public override bool Equals(Object obj)
        {
            // Null and objects of any other type compare unequal.
            return ((obj is Polar) && Equals((Polar)obj));
        }

        /// <summary>
        /// Determines whether this <see cref="Polar" /> instance is equal to another with
        /// a different tolerance.
        /// </summary>
        /// <param name="other">The other instance to compare.</param>
        /// <param name="epsilon">The tolerance.</param>
        /// <returns>True, if the difference in clock and radial components is less than epsilon.</returns>
        public bool EqualsEpsilon(Polar other,
            double epsilon)
        {
            // The comparison is strict, so an epsilon of 0 never matches. Clock is compared
            // without wrapping, so angles of -pi and pi differ by 2*pi here.
            return Math.Abs(Clock - other.Clock) < epsilon &&
                Math.Abs(Radial - other.Radial) < epsilon;
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public override int GetHashCode()
        {
            // With an XOR hash, swapping clock and radial gives the same hash. This only costs
            // collisions, not correctness.
            return m_clock.GetHashCode() ^ m_radial.GetHashCode();
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public override string ToString()
        {
            // Both numbers are formatted with the current culture, so the decimal separator
            // depends on machine settings. The text is meant for display.
            StringBuilder sb = new StringBuilder(80);
            sb.Append(m_clock.ToString(CultureInfo.CurrentCulture));
            sb.Append(", ");
            sb.Append(m_radial.ToString(CultureInfo.CurrentCulture));

            return sb.ToString();
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public static bool operator ==(Polar left,
                                       Polar right)
        {
            return left.Equals(right);
        }

        /// <inheritdoc/>
        [DebuggerStepThrough]
        public static bool operator !=(Polar left,
                                       Polar right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Determines where another <see cref="Polar"/> is Equal to this one.
        /// </summary>
        /// <param name="other">The other <see cref="Polar"/>.</param>
        /// <returns>True if they are equal; otherwise, false.</returns>
        [DebuggerStepThrough]
        public bool Equals(Polar other)
        {
            // Exact double comparison, so NaN never equals itself here and 0.0 equals -0.0.
            return other.m_clock == m_clock && other.m_radial == m_radial;
        }

        private readonly double m_clock;
        private readonly double m_radial;

        private static readonly int s_length = 2;
        private static readonly Polar s_zero = new Polar(0.0, 0.0);
    }
}
