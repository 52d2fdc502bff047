using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// Earth constants of the WGS84 ellipsoid and gravity field, SI units.
    /// </summary>
    public static class ConstantsCollection
    {
        /// <summary>Gravitational parameter GM (m³/s²).</summary>
        public const double mu_earth = 3.986004418e14;
        /// <summary>Second zonal harmonic.</summary>
        public const double J2 = 1.08262668e-3;
        /// <summary>Equatorial radius (m).</summary>
        public const double r_earth = 6378137.0;
        /// <summary>Flattening.</summary>
        private const double f_earth = 1.0 / 298.257223563;
        /// <summary>Polar radius (m).</summary>
        public const double r_earth_p = r_earth * (1.0 - f_earth);
        /// <summary>First eccentricity squared, e² = f(2 - f).</summary>
        public const double E_earth = f_earth * (2.0 - f_earth);
        /// <summary>Rotation rate (rad/s).</summary>
        public const double w_earth = 7.292115e-5;
        /// <summary>Equatorial radius (km).</summary>
        public const double Earth_radius_km = r_earth / 1000.0;
    }

    /// <summary>
    /// The canonical units of the orbit determination: length in Earth radii (R) and time in T =
    /// sqrt(R³/GM), so that GM is 1.
    /// </summary>
    public static class EarthConstant
    {
        /// <summary>Gravitational parameter GM (m³/s²) used by the two-body formulas.</summary>
        private const double GM = 3.986004356e14;
        /// <summary>Length unit: equatorial radius (m).</summary>
        public const double R = 6378137.0;
        /// <summary>Time unit (s): sqrt(R³/GM), about 806.8 s.</summary>
        public static readonly double T = Math.Sqrt(R * R * R / GM);
    }

    /// <summary>
    /// Epochs and the leap second table.
    /// </summary>
    public static class TimeConstant
    {
        /// <summary>JD - MJD.</summary>
        public const double JD_MJD_TimeParameter = 2400000.5;
        /// <summary>Julian date of 1900 Jan 0, 12h (1899 Dec 31 12h).</summary>
        public const double Jan0_12h_1900 = 2415020.0;
        /// <summary>Julian date of 1900 Jan 1, 12h.</summary>
        public const double Jan1_12h_1900 = 2415021.0;
        /// <summary>Julian date of J2000.0, 2000 Jan 1, 12h.</summary>
        public const double Jan1_12h_2000 = 2451545.0;

        /// <summary>
        /// TAI - UTC since 1972: year, month, day, MJD from which it holds, seconds.
        /// </summary>
        public static readonly double[,] TAI_UTC =
        {
            { 1972,  1, 1, 41317, 10 }, { 1972,  7, 1, 41499, 11 }, { 1973,  1, 1, 41683, 12 },
            { 1974,  1, 1, 42048, 13 }, { 1975,  1, 1, 42413, 14 }, { 1976,  1, 1, 42778, 15 },
            { 1977,  1, 1, 43144, 16 }, { 1978,  1, 1, 43509, 17 }, { 1979,  1, 1, 43874, 18 },
            { 1980,  1, 1, 44239, 19 }, { 1981,  7, 1, 44786, 20 }, { 1982,  7, 1, 45151, 21 },
            { 1983,  7, 1, 45516, 22 }, { 1985,  7, 1, 46247, 23 }, { 1988,  1, 1, 47161, 24 },
            { 1990,  1, 1, 47892, 25 }, { 1991,  1, 1, 48257, 26 }, { 1992,  7, 1, 48804, 27 },
            { 1993,  7, 1, 49169, 28 }, { 1994,  7, 1, 49534, 29 }, { 1996,  1, 1, 50083, 30 },
            { 1997,  7, 1, 50630, 31 }, { 1999,  1, 1, 51179, 32 }, { 2006,  1, 1, 53736, 33 },
            { 2009,  1, 1, 54832, 34 }, { 2012,  7, 1, 56109, 35 }, { 2015,  7, 1, 57204, 36 },
            { 2017,  1, 1, 57754, 37 },
        };
    }
}
