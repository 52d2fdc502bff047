using System;
using System.Globalization;
using System.Text;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A region of longitude and latitude, in radians, bounded by two meridians and two
    /// parallels. The region runs east from <see cref="WestLongitude"/> to
    /// <see cref="EastLongitude"/>, so a west longitude greater than the east one crosses the
    /// meridian of ±π.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct CartographicExtent : IEquatable<CartographicExtent>
    {
        private readonly double m_west;
        private readonly double m_south;
        private readonly double m_east;
        private readonly double m_north;

        /// <summary>Initializes an extent from its bounding longitudes and latitudes.</summary>
        public CartographicExtent(double westLongitude, double southLatitude, double eastLongitude, double northLatitude)
        {
            m_west = westLongitude;
            m_south = southLatitude;
            m_east = eastLongitude;
            m_north = northLatitude;
        }

        /// <summary>Gets the western longitude.</summary>
        public double WestLongitude
        {
            get { return m_west; }
        }

        /// <summary>Gets the southern latitude.</summary>
        public double SouthLatitude
        {
            get { return m_south; }
        }

        /// <summary>Gets the eastern longitude.</summary>
        public double EastLongitude
        {
            get { return m_east; }
        }

        /// <summary>Gets the northern latitude.</summary>
        public double NorthLatitude
        {
            get { return m_north; }
        }

        /// <summary>
        /// Tells whether a longitude and latitude, in radians, lie within this extent, its edges
        /// included. The longitude is compared after wrapping, so it may be given in any turn.
        /// </summary>
        public bool IsInsideExtent(double longitude, double latitude)
        {
            if (latitude < m_south || latitude > m_north)
            {
                return false;
            }
            double span = Span(m_west, m_east);
            return span >= Constants.TwoPi || Trig.ZeroToTwoPi(longitude - m_west) <= span;
        }

        /// <summary>
        /// Forms the smallest extent that holds this one and <paramref name="other"/>: the latitudes
        /// are joined, and the shorter of the two ways round that covers both longitude spans is taken.
        /// </summary>
        public CartographicExtent Union(CartographicExtent other)
        {
            double south = Math.Min(m_south, other.m_south);
            double north = Math.Max(m_north, other.m_north);
            double spanThis = Span(m_west, m_east);
            double spanOther = Span(other.m_west, other.m_east);
            if (spanThis >= Constants.TwoPi || spanOther >= Constants.TwoPi)
            {
                return new CartographicExtent(-Math.PI, south, Math.PI, north);
            }

            // Start at either west edge and go east far enough to cover the other span.
            double fromThis = Math.Max(spanThis, Trig.ZeroToTwoPi(other.m_west - m_west) + spanOther);
            double fromOther = Math.Max(spanOther, Trig.ZeroToTwoPi(m_west - other.m_west) + spanThis);
            double start = fromThis <= fromOther ? m_west : other.m_west;
            double span = Math.Min(fromThis, fromOther);
            if (span >= Constants.TwoPi)
            {
                return new CartographicExtent(-Math.PI, south, Math.PI, north);
            }
            double east = start + span;
            if (east > Math.PI)
            {
                east -= Constants.TwoPi;
            }
            return new CartographicExtent(start, south, east, north);
        }

        // The eastward span from west to east, in [0, 2π]; a span of exactly 2π stays whole.
        private static double Span(double west, double east)
        {
            double span = east - west;
            if (span >= Constants.TwoPi)
            {
                return Constants.TwoPi;
            }
            return Trig.ZeroToTwoPi(span);
        }

        /// <inheritdoc/>
        public bool Equals(CartographicExtent other)
        {
            return m_west == other.m_west && m_south == other.m_south && m_east == other.m_east && m_north == other.m_north;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is CartographicExtent && Equals((CartographicExtent)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_west.GetHashCode() ^ (m_south.GetHashCode() * 397) ^ (m_east.GetHashCode() * 7919) ^ (m_north.GetHashCode() * 104729);
        }

        /// <summary>Returns the bounds as "west, south, east, north".</summary>
        public override string ToString()
        {
            var builder = new StringBuilder(80);
            builder.Append(m_west.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_south.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_east.ToString(CultureInfo.CurrentCulture));
            builder.Append(", ");
            builder.Append(m_north.ToString(CultureInfo.CurrentCulture));
            return builder.ToString();
        }
    }
}
