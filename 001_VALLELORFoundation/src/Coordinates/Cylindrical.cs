using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A type representing coordinates in a right-handed cylindrical coordinate
    /// system.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Cylindrical : IEquatable<Cylindrical>
    {
        #region Static Fields
        /// <summary>
        /// Fixed count of components, matching the indexer and the array constructors.
        /// </summary>
        private static readonly int s_length = 3;
        /// <summary>
        /// default(Cylindrical) holds the same three zeros, so it compares equal to Zero.
        /// </summary>
        private static readonly Cylindrical s_zero = new Cylindrical(0.0, 0.0, 0.0);
        #endregion

        #region Fields
        private readonly double m_clock;
        private readonly double m_radial;
        private readonly double m_z;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the zero <see cref="Cylindrical"/> coordinates.
        /// </summary>
        public static Cylindrical Zero
        {
            get { return s_zero; }
        }

        /// <summary>
        /// Gets the clock angle in radians.
        /// </summary>
        public double Clock
        {
            get { return m_clock; }
        }

        /// <summary>
        /// Gets the radial magnitude.
        /// </summary>
        public double Radial
        {
            get { return m_radial; }
        }

        /// <summary>
        /// Gets the Z.
        /// </summary>
        public double Z
        {
            get { return m_z; }
        }

        /// <summary>
        /// Gets the number of elements in the type.
        /// </summary>
        public int Length
        {
            get
            {
                return s_length;
            }
        }

        /// <summary>
        /// Gets the value at the given index.
        /// </summary>
        /// <value/>
        public double this[int index]
        {
            get
            {
                // The index order clock, radial, z matches the element order expected by the array
                // constructors.
                switch (index)
                {
                    case 0:
                        return Clock;

                    case 1:
                        return Radial;

                    case 2:
                        return Z;

                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A type representing coordinates in a right-handed cylindrical coordinate
        /// system.
        /// </summary>
        /// <param name="elements">
        /// An array of elements ordered [clock angle,radial,z].
        /// </param>
        /// <param name="startIndex">
        /// The index into the array where the element list begins.
        /// </param>
        public Cylindrical(double[] elements, int startIndex)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            // At least three values must remain from startIndex onward. Example: with 5 elements,
            // startIndex 2 reads indexes 2 to 4, while startIndex 3 leaves only two and throws.
            if (startIndex >= elements.Length ||
                ((elements.Length - startIndex) < s_length))
            {
                throw
                    new ArgumentOutOfRangeException(
                        "elements",
                        String.Format(
                            CultureInfo.CurrentCulture,
                            CoreLocalization.MustBeConstructedFromSpecificNumberOfElements,
                            typeof(Cylindrical),
                            3));
            }

            m_clock = elements[startIndex];
            m_radial = elements[startIndex + 1];
            m_z = elements[startIndex + 2];
        }

        /// <summary>
        /// A type representing coordinates in a right-handed cylindrical coordinate
        /// system.
        /// </summary>
        /// <param name="elements">
        /// An array of elements ordered [clock,radial,z].
        /// </param>
        public Cylindrical(double[] elements)
            : this(elements, 0)
        {
        }

        /// <summary>
        /// A type representing coordinates in a right-handed cylindrical coordinate
        /// system.
        /// </summary>
        /// <param name="clock">The clock angle in radians.</param>
        /// <param name="radial">The radial magnitude.</param>
        /// <param name="z">The z.</param>
        public Cylindrical(double clock, double radial, double z)
        {
            m_clock = clock;
            m_radial = radial;
            m_z = z;
        }

        /// <summary>
        /// A type representing coordinates in a right-handed cylindrical coordinate
        /// system.
        /// </summary>
        /// <param name="coordinates">The spherical coordinates.</param>
        public Cylindrical(Spherical coordinates)
        {
            // Cone is measured from the +Z axis. Example: cone π/2 with magnitude 5 gives radial 5
            // and z 0.
            double cone = coordinates.Cone;
            double magnitude = coordinates.Magnitude;

            // The clock angle carries over unchanged, because both forms measure it the same way.
            m_clock = coordinates.Clock;
            m_radial = magnitude * Math.Sin(cone);
            m_z = magnitude * Math.Cos(cone);
        }

        /// <summary>
        /// A type representing coordinates in a right-handed cylindrical coordinate
        /// system.
        /// </summary>
        /// <param name="coordinates">The longitude-latitude-radius coordinates.</param>
        public Cylindrical(LongitudeLatitudeRadius coordinates)
            : this(new Spherical(coordinates))
        {
        }

        /// <summary>
        /// A type representing coordinates in a right-handed cylindrical coordinate
        /// system.
        /// </summary>
        /// <param name="coordinates">The cartesian coordinates.</param>
        public Cylindrical(Cartesian coordinates)
        {
            double x = coordinates.X;
            double y = coordinates.Y;

            // Atan2 keeps the quadrant and returns values in (-π, π]. At x = y = 0 it returns 0.
            // Example: x 0, y 2 gives clock π/2 and radial 2.
            m_clock = Math.Atan2(y, x);
            m_radial = Math.Sqrt((x * x) + (y * y));
            m_z = coordinates.Z;
        }

        /// <summary>
        /// A type representing coordinates in a right-handed cylindrical coordinate
        /// system.
        /// </summary>
        /// <param name="coordinates">The azimuth-elevation-range coordinates.</param>
        public Cylindrical(AzimuthElevationRange coordinates)
        {
            m_clock = coordinates.Azimuth;
            // Positive elevation yields negative Z. Example: range 10 at elevation π/2 gives z -10
            // and radial close to 0.
            m_z = -coordinates.Range * Math.Sin(coordinates.Elevation);
            m_radial = coordinates.Range * Math.Cos(coordinates.Elevation);
        }

        #endregion

        #region Object Overloads

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the
        /// current <see cref="Cylindrical"/>.
        /// </summary>
        /// <param name="obj">The object to compare against.</param>
        /// <returns>Whether the objects are equal.</returns>
        public override bool Equals(object obj)
        {
            return obj is Cylindrical && Equals((Cylindrical)obj);
        }

        /// <summary>
        /// Compares another cylindrical against this one for an approximate
        /// equality.
        /// </summary>
        /// <param name="other">A Cylindrical structure to compare with current structure.</param>
        /// <param name="epsilon">The epsilon factor for comparing the floating-point values.</param>
        /// <returns>true if the current object is approximate equals to the other parameter; otherwise, false.</returns>
        public bool EqualsEpsilon(Cylindrical other, double epsilon)
        {
            // Each component must differ by strictly less than epsilon, so an epsilon of 0 never
            // matches. Clock angles are compared as raw numbers, so values 2π apart do not match.
            return Math.Abs(Clock - other.Clock) < epsilon &&
                   Math.Abs(Radial - other.Radial) < epsilon &&
                   Math.Abs(Z - other.Z) < epsilon;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // XOR of the component hashes; coordinates that differ only by swapped components
            // share a hash.
            return m_clock.GetHashCode() ^
                m_radial.GetHashCode() ^
                m_z.GetHashCode();
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>
        /// A string representation of this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(80);
            // Output depends on the current culture, so the decimal separator varies with the
            // thread's settings.
            sb.Append(m_clock.ToString(CultureInfo.CurrentCulture));
            sb.Append(", ");
            sb.Append(m_radial.ToString(CultureInfo.CurrentCulture));
            sb.Append(", ");
            sb.Append(m_z.ToString(CultureInfo.CurrentCulture));

            return sb.ToString();
        }
        #endregion

        #region Equality Operators
        /// <summary>
        /// Determines whether the specified instances are equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns>
        /// <c>true</c> if the specified instances are equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(Cylindrical left, Cylindrical right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified instances are not equal.
        /// </summary>
        /// <param name="left">The left instance.</param>
        /// <param name="right">The right instance.</param>
        /// <returns>
        /// <c>true</c> if the specified instances are not equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(Cylindrical left, Cylindrical right)
        {
            return !left.Equals(right);
        }
        #endregion

        #region Equals

        /// <summary>
        /// Compares two cylindrical elements for a strict equality.
        /// </summary>
        /// <param name="other">A Cylindrical structure to compare with current structure.</param>
        /// <returns>true if the current object is equal to other; otherwise, false.</returns>
        public bool Equals(Cylindrical other)
        {
            // Exact comparison: a NaN component makes a value unequal even to itself.
            return (Clock == other.Clock) &&
                   (Radial == other.Radial) &&
                   (Z == other.Z);
        }
        #endregion
    }
}
