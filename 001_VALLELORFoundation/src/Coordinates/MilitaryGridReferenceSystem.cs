using System;
using System.Globalization;
using System.Text;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// A military grid reference system.
    /// The military grid reference system is only legally defined for distances between 80°S and 84°N, hence UTM/UPS can be
    /// converted to and from this type, but attempts to convert from values outside that range will fail. See
    /// http://mgrs-data.org/documentation/MGRS-Breakdown_v1.7.pdf for a breakdown of the legal locations and conversion
    /// relative to UTM/UPS. The technical specification can be found at http://earth-info.nima.mil/GandG/publications/tm8358.1/tr83581.html.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct MilitaryGridReferenceSystem : IEquatable<MilitaryGridReferenceSystem>
    {
        /// <summary>
        /// The 100 km x 100 km grid square designator, which is also referred to as the Gird Zone Designator (GZD).
        /// </summary>
        public string Grid
        {
            get
            {
                return m_grid;
            }
        }

        /// <summary>
        /// The within-grid designator indicates the 100-kilometer square the position resides in, and is also referred to as simply Grid.
        /// </summary>
        public string Square
        {
            get
            {
                return m_square;
            }
        }

        /// <summary>
        /// The Easting in meters.
        /// </summary>
        public double Easting
        {
            get
            {
                return m_easting;
            }
        }

        /// <summary>
        /// The Northing in meters.
        /// </summary>
        public double Northing
        {
            get
            {
                return m_northing;
            }
        }

        /// <summary>
        /// Grid and Square are kept exactly as given. Equality and hashing compare the strings, so
        /// the same position written with different letters is not equal.
        /// </summary>
        private readonly string m_grid;
        private readonly string m_square;
        private readonly double m_easting;
        private readonly double m_northing;
        /// <summary>
        /// Each square letter covers 100 km, and the 20 northing letters repeat every 2,000,000 m.
        /// UPS also puts its origin at 2,000,000 m on both axes, which is why the UPS code offsets
        /// by 20 squares.
        /// </summary>
        private static double s_oneHundredThousand = 100000;
        private static double s_twoMillion = 2000000;

        private const string s_noIO = "ABCDEFGHJKLMNPQRSTUVWXYZ"; //"ABCDEFGHJKLMNPQRSTUVWXYZ"
        /// <summary>
        /// Latitude band letters C through X. A, B, Y and Z are left out because they are kept for
        /// the polar grids.
        /// </summary>
        private static readonly string s_noABIOYZ = s_noIO.Substring(2, 20); //"CDEFGHJKLMNPQRSTUVWX"
        /// <summary>
        /// UPS easting letters, 18 in all.
        /// </summary>
        private const string s_noDEIMNOVW = "ABCFGHJKLPQRSTUXYZ"; //"ABCFGHJKLPQRSTUXYZ"

        /// <summary>
        /// Initializes a new instance of the <see cref="MilitaryGridReferenceSystem"/> struct.
        /// </summary>
        /// <param name="grid">The 100 km x 100 km grid square designator.</param>
        /// <param name="square">The 100 km square designator.</param>
        /// <param name="easting">The Easting in meters.</param>
        /// <param name="northing">The Northing in meters.</param>
        public MilitaryGridReferenceSystem(string grid,
                                           string square,
                                           double easting,
                                           double northing)
        {
            m_grid = grid;
            m_square = square;
            m_easting = easting;
            m_northing = northing;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MilitaryGridReferenceSystem"/> struct.
        /// </summary>
        /// <param name="coordinates">The coordinates.</param>
        public MilitaryGridReferenceSystem(UniversalPolarStereographic coordinates)
        {
            // Splits each coordinate into a 100 km count and the remainder inside the square, then
            // makes the count relative to the 2,000,000 m origin. Example: easting 1,850,000 gives
            // remainder 50,000 and count 18 - 20 = -2.
            double easting = coordinates.Easting;
            int easting100K = (int)(easting / s_oneHundredThousand);
            m_easting = easting - s_oneHundredThousand * (easting100K);
            easting100K -= 20;

            double northing = coordinates.Northing;
            int northing100K = (int)(northing / s_oneHundredThousand);
            m_northing = northing - s_oneHundredThousand * (northing100K);
            northing100K -= 20;

            // West of the origin the easting count is negative, so it is folded onto the letter
            // list from its end: -2 gives index 16, 'Y'. Indices must land inside the alphabets,
            // or the string indexer throws.
            int indexE = easting100K < 0 ? 18 + easting100K : easting100K;
            int indexN = northing100K;
            switch (coordinates.Hemisphere)
            {
                case PoleIndicator.South:
                    // Southern northing letters start 12 places into the 24-letter list and
                    // northern ones 7 places. Example in the north: northing 2,150,000 gives 1 + 7
                    // = 8, 'J'.
                    indexN += 12;
                    if (easting100K < 0)
                    {
                        m_grid = "A";
                    }
                    else
                    {
                        m_grid= "B"; 
                    }
                    break;
                case PoleIndicator.North:
                    indexN += 7;
                    if (easting100K < 0)
                    {
                        m_grid = "Y";
                    }
                    else
                    {
                        m_grid = "Z";
                    }
                    break;
                // Only the two poles have a UPS grid letter.
                case PoleIndicator.Neither:
                default:
                    throw new UnsupportedCaseException();
            }

            m_square = s_noDEIMNOVW[indexE].ToString() + s_noIO[indexN];
        }

        /// <summary>
        /// Converts the property instance to a <see cref="UniversalPolarStereographic"/>.
        /// </summary>
        /// <param name="ups">The resulting UniversalPolarStereographic.</param>
        /// <returns>True if conversion was succesful, otherwise false.</returns>
        public bool TryConvertToUniversalPolarStereographic(out UniversalPolarStereographic ups)
        {
            // Only the single letters A, B, Y and Z are polar grids. Any other Grid, including a
            // UTM one, fails.
            PoleIndicator polarBand = PolarBand(Grid);
            if (polarBand == PoleIndicator.Neither)
            {
                ups = UniversalPolarStereographic.Undefined;
                return false;
            }

            char hemisphereChar = Grid[0];
            int easting100K = s_noDEIMNOVW.IndexOf(Square[0]);
            int northing100K = s_noIO.IndexOf(Square[1]);

            if (easting100K == -1 || northing100K == -1)
            {
                ups = UniversalPolarStereographic.Undefined;
                return false;
            }

            // Undoes the constructor's offsets. For the west halves A and Y, letter index 16
            // becomes 16 - 18 + 20 = 18, so easting = 1,800,000 + Easting.
            int easting100Kcorrected = 20 + ((hemisphereChar == 'A' || hemisphereChar == 'Y') ? easting100K - 18 : easting100K);
            int northing100Kcorrected = 20 + (polarBand == PoleIndicator.South ? northing100K - 12 : northing100K - 7);
            double easting = easting100Kcorrected * s_oneHundredThousand + Easting;
            double northing = northing100Kcorrected * s_oneHundredThousand + Northing;

            ups = new UniversalPolarStereographic(polarBand, easting, northing);
            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MilitaryGridReferenceSystem"/> struct.
        /// </summary>
        /// <param name="coordinates">The coordinates.</param>
        /// <param name="ellipsoid">The ellipsoid to use to generate the MGRS coordinates.</param>
        public MilitaryGridReferenceSystem(UniversalTransverseMercator coordinates, Ellipsoid ellipsoid)
        {
            Cartographic cartographic = ellipsoid.UniversalTransverseMercatorToCartographic(coordinates);
            double latitude = Trig.RadiansToDegrees(cartographic.Latitude);
            // Bands are 8° wide. The cast truncates toward zero, so -5° and +5° both give 0, and
            // the offsets 9 and 10 then put them in bands M and N.
            int latitudeIndex = (int)(latitude / 8);
            latitudeIndex = latitude < 0d ? 9 + latitudeIndex : latitudeIndex + 10;

            // Clamp the latitude index to the (0, 19) interval.
            latitudeIndex = Math.Max(latitudeIndex, 0);
            latitudeIndex = Math.Min(latitudeIndex, 19);

            int zone = coordinates.Zone;
            m_grid = zone.ToString("D2", CultureInfo.InvariantCulture) + s_noABIOYZ[latitudeIndex];
            // The easting letter set repeats every three zones, and the northing letter start
            // alternates every two zones.
            int easOffset = (zone - 1) % 3;
            int norOffset = (zone - 1) % 2;

            double easting = coordinates.Easting;
            // Example: easting 450,000 in zone 31 gives remainder 50,000 and count 4. Subtracting
            // 1 because the first square starts at 100,000 m gives 3, letter 'D'.
            int easting100K = (int)(easting / s_oneHundredThousand);
            m_easting = easting - s_oneHundredThousand * easting100K;
            easting100K--;

            double northing = coordinates.Northing;
            int northing100K = (int)(northing / s_oneHundredThousand);
            m_northing = northing - s_oneHundredThousand * northing100K;
            // Northing letters repeat every 20 squares. Example: 5,340,000 gives count 53, and 53
            // % 20 = 13 gives 'P' in odd zones.
            northing100K %= 20;

            // easOffset * 8 plus a count of 0..7 stays within the 24 letters.
            int indexE = easOffset * 8 + easting100K;
            int indexN = (norOffset * 5 + northing100K) % 20;

            m_square = s_noIO[indexE].ToString() + s_noIO[indexN];
        }

        /// <summary>
        /// Converts the property instance to a <see cref="UniversalTransverseMercator"/>.
        /// </summary>
        /// <param name="ellipsoid">The ellipsoid to use do the conversion from Cartographic to UTM.</param>
        /// <param name="utm">The resulting UniversalTransverseMercator.</param>
        /// <returns>True if conversion was succesful, otherwise false.</returns>
        public bool TryConvertToUniversalTransverseMercator(Ellipsoid ellipsoid, out UniversalTransverseMercator utm)
        {
            // A UTM grid is two zone digits plus one band letter, such as "31U". Polar grids and
            // other lengths fail.
            if (PolarBand(Grid) != PoleIndicator.Neither || Grid.Length != 3)
            {
                utm = UniversalTransverseMercator.Undefined;
                return false;
            }

            string grid1 = Grid.Substring(2, 1);
            int grid1index = s_noABIOYZ.IndexOf(grid1);
            int easting100K = s_noIO.IndexOf(Square[0]);
            int northing100K = s_noIO.IndexOf(Square[1]);

            int zone;
            if (grid1index == -1 || easting100K == -1 || northing100K == -1 || !Int32.TryParse(Grid.Substring(0, 2), out zone))
            {
                utm = UniversalTransverseMercator.Undefined;
                return false;
            }

            // Bands C through M lie south of the equator.
            PoleIndicator hemisphere = grid1index < 10 ? PoleIndicator.South : PoleIndicator.North;
            int easOffset = (zone - 1) % 3;
            int norOffset = (zone - 1) % 2;

            int easting100Kcorrected = 1 + easting100K - 8 * easOffset;
            // Adding 20 keeps the operand non-negative, because % in C# keeps the sign of the
            // dividend.
            int northing100Kcorrected = (northing100K - 5 * norOffset + 20) % 20;

            double easting100Km = easting100Kcorrected * s_oneHundredThousand;
            double northing100Km = northing100Kcorrected * s_oneHundredThousand;
            double easting = easting100Km + Easting;
            double northing = northing100Km + Northing;

            // These are the band's southern and northern edges, in radians. Band C uses -81° and
            // band X uses 85° rather than the 8° grid edges of -80° and 80°.
            double latrad = grid1index != 0 ? (grid1index - 10) * Trig.DegreesToRadians(8.0) : Trig.DegreesToRadians(-81.0);
            double latrad2 = grid1index != 19 ? (grid1index - 9) * Trig.DegreesToRadians(8.0) : Trig.DegreesToRadians(85.0);

            double northingmeters = ellipsoid.CartographicToUniversalTransverseMercator(new Cartographic(0, latrad, 0)).Northing;
            // The upper edge of band M is the equator. A southern northing there is 10,000,000 m,
            // so it is set directly rather than projected.
            double northingmeters2 = latrad2 == 0 ? 10000000 : ellipsoid.CartographicToUniversalTransverseMercator(new Cartographic(0, latrad2, 0)).Northing;

            // The letters fix the northing only within a 2,000,000 m cycle. Each candidate takes
            // the cycle that one band edge falls in, and the candidate inside the band's northing
            // range, with 100 km of slack, is used. Example: edges 3,540,000 and 4,430,000 with
            // northing 150,000 give 2,150,000 and 4,150,000, and only the second fits.
            double solution1 = (int)(northingmeters / s_twoMillion) * s_twoMillion + northing;
            double solution2 = (int)(northingmeters2 / s_twoMillion) * s_twoMillion + northing;

            if (solution1 == solution2)
            {
                utm = new UniversalTransverseMercator(zone, hemisphere, easting, solution1);
                return true;
            }
            else if (solution1 <= northingmeters2 && solution1 >= northingmeters - s_oneHundredThousand)
            {
                utm = new UniversalTransverseMercator(zone, hemisphere, easting, solution1);
                return true;
            }
            else if (solution2 >= northingmeters && solution2 <= northingmeters2 + s_oneHundredThousand)
            {
                utm = new UniversalTransverseMercator(zone, hemisphere, easting, solution2);
                return true;
            }

            utm = UniversalTransverseMercator.Undefined;
            return false;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is MilitaryGridReferenceSystem && Equals((MilitaryGridReferenceSystem)obj);
        }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to the given instance.  Equality will be established if the given
        /// epsilon value is greater than the difference between the Eastings and Northings..
        /// </summary>
        /// <param name="other">The other instance to test.</param>
        /// <param name="epsilon">The maximum allowable difference between the Eastings and Northings.</param>
        /// <returns>True if the instances are approximately equal; otherwise, false.</returns>
        public bool EqualsEpsilon(MilitaryGridReferenceSystem other, double epsilon)
        {
            // Grid and Square must match exactly. The difference test is strict, so an epsilon of
            // 0 never matches.
            return (Grid == other.Grid &&
                    Square == other.Square &&
                    Math.Abs(Easting - other.Easting) < epsilon &&
                    Math.Abs(Northing - other.Northing) < epsilon);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return HashCode.Combine(m_grid.GetHashCode(),
                                    m_square.GetHashCode(),
                                    m_easting.GetHashCode(),
                                    m_northing.GetHashCode());
        }

        /// <inheritdoc />
        public override string ToString()
        {
            StringBuilder writer = new StringBuilder(80);
            writer.Append(m_grid);
            writer.Append(", ");
            writer.Append(m_square);
            writer.Append(", ");
            // Numbers follow the current culture, so the decimal separator varies by machine.
            writer.Append(m_easting.ToString(CultureInfo.CurrentCulture));
            writer.Append(", ");
            writer.Append(m_northing.ToString(CultureInfo.CurrentCulture));
            return writer.ToString();
        }

        /// <summary>
        /// Compares two instances of MilitaryGridReferenceSystem for equality.
        /// </summary>
        /// <param name="left">The instance on the left hand side of the equals operator.</param>
        /// <param name="right">The instance on the right hand side of the equals operator.</param>
        /// <returns>True if the instances are considered equivalent, otherwise false.</returns>
        public static bool operator ==(MilitaryGridReferenceSystem left, MilitaryGridReferenceSystem right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Compares two instances of MilitaryGridReferenceSystem for inequality.
        /// </summary>
        /// <param name="left">The instance on the left hand side of the not-equals operator.</param>
        /// <param name="right">The instance on the right hand side of the not-equals operator.</param>
        /// <returns>True if the instances are not considered equivalent, otherwise false.</returns>
        public static bool operator !=(MilitaryGridReferenceSystem left, MilitaryGridReferenceSystem right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Returns Neither for any grid that is not a single polar letter.
        /// </summary>
        private static PoleIndicator PolarBand(string grid)
        {
            if (grid.Length != 1)
            {
                return PoleIndicator.Neither;
            }

            char ch = grid[0];
            if (ch == 'A' || ch == 'B')
            {
                return PoleIndicator.South;
            }

            return ch == 'Y' || ch == 'Z' ? PoleIndicator.North : PoleIndicator.Neither;
        }

        /// <summary>
        /// Returns a value indicating whether this instance is equal to the given instance.
        /// </summary>
        /// <param name="other">The other instance to test.</param>
        /// <returns>True if the instances are equal; otherwise, false.</returns>
        public bool Equals(MilitaryGridReferenceSystem other)
        {
            return other.m_grid == m_grid &&
                   other.Square == m_square &&
                   other.m_easting == m_easting &&
                   other.m_northing == m_northing;
        }

    }
}
