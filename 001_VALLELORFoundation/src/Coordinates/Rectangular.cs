using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A set of rectangular (X, Y) coordinates in two-dimensional space.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct Rectangular : IEquatable<Rectangular>
    {
        private readonly double m_x;
        private readonly double m_y;

        private static readonly Rectangular s_zero = new Rectangular(0.0, 0.0);

        /// <summary>Initializes rectangular coordinates from x and y.</summary>
        public Rectangular(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        /// <summary>Gets the coordinates (0, 0).</summary>
        public static Rectangular Zero
        {
            get { return s_zero; }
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

        /// <summary>Gets the magnitude (length) of the vector.</summary>
        public double Magnitude
        {
            get { return Math.Sqrt(m_x * m_x + m_y * m_y); }
        }

        /// <summary>Forms a unit vector in the direction of this one.</summary>
        public UnitRectangular Normalize()
        {
            return new UnitRectangular(m_x, m_y);
        }

        /// <summary>Multiplies by a scalar.</summary>
        public Rectangular Multiply(double scalar)
        {
            return new Rectangular(m_x * scalar, m_y * scalar);
        }

        /// <summary>Adds another vector.</summary>
        public Rectangular Add(Rectangular other)
        {
            return new Rectangular(m_x + other.m_x, m_y + other.m_y);
        }

        /// <summary>Subtracts another vector.</summary>
        public Rectangular Subtract(Rectangular other)
        {
            return new Rectangular(m_x - other.m_x, m_y - other.m_y);
        }

        /// <summary>Converts a unit vector to a vector of length one.</summary>
        public static implicit operator Rectangular(UnitRectangular coordinates)
        {
            return new Rectangular(coordinates.X, coordinates.Y);
        }

        /// <summary>Tells whether each coordinate is within <paramref name="epsilon"/> of the other's.</summary>
        public bool EqualsEpsilon(Rectangular other, double epsilon)
        {
            return Math.Abs(m_x - other.m_x) < epsilon && Math.Abs(m_y - other.m_y) < epsilon;
        }

        /// <inheritdoc/>
        public bool Equals(Rectangular other)
        {
            return m_x == other.m_x && m_y == other.m_y;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Rectangular && Equals((Rectangular)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397);
        }

        /// <summary>Returns the coordinates as "x, y".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(80);
            builder.Append(m_x.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_y.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }
    }
}
