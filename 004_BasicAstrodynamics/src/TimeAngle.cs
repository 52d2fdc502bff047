using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// Earth orientation angles and matrices: IAU 1976 precession, IAU 1980 nutation, the TEME
    /// frame and Greenwich sidereal time. Times are modified Julian dates; angles in radians.
    /// Matrices act on column vectors: target = M * source.
    /// </summary>
    public static class TimeAngle
    {
        private const double Arcs = 3600.0 * 180.0 / Math.PI;
        private const double Rev = 1296000.0;
        /// <summary>MJD of J2000.0.</summary>
        private const double MJD_J2000 = 51544.5;

        /// <summary>
        /// IAU 1980 nutation series: multipliers of l, l', F, D, Ω; Δψ and its rate; Δε and its
        /// rate, in 0.0001" and 0.0001" per Julian century.
        /// </summary>
        private static readonly double[,] Nut80 =
        {
            { 0, 0, 0, 0, 1,-171996,-174.2, 92025, 8.9 }, { 0, 0, 0, 0, 2,  2062, 0.2,  -895, 0.5 },
            {-2, 0, 2, 0, 1,    46, 0,  -24, 0 }, { 2, 0,-2, 0, 0,    11, 0,    0, 0 },
            {-2, 0, 2, 0, 2,    -3, 0,    1, 0 }, { 1,-1, 0,-1, 0,    -3, 0,    0, 0 },
            { 0,-2, 2,-2, 1,    -2, 0,    1, 0 }, { 2, 0,-2, 0, 1,     1, 0,    0, 0 },
            { 0, 0, 2,-2, 2,-13187,-1.6, 5736,-3.1 }, { 0, 1, 0, 0, 0,  1426,-3.4,   54,-0.1 },
            { 0, 1, 2,-2, 2,  -517, 1.2,  224,-0.6 }, { 0,-1, 2,-2, 2,   217,-0.5,  -95, 0.3 },
            { 0, 0, 2,-2, 1,   129, 0.1,  -70, 0 }, { 2, 0, 0,-2, 0,    48, 0,    1, 0 },
            { 0, 0, 2,-2, 0,   -22, 0,    0, 0 }, { 0, 2, 0, 0, 0,    17,-0.1,    0, 0 },
            { 0, 1, 0, 0, 1,   -15, 0,    9, 0 }, { 0, 2, 2,-2, 2,   -16, 0.1,    7, 0 },
            { 0,-1, 0, 0, 1,   -12, 0,    6, 0 }, {-2, 0, 0, 2, 1,    -6, 0,    3, 0 },
            { 0,-1, 2,-2, 1,    -5, 0,    3, 0 }, { 2, 0, 0,-2, 1,     4, 0,   -2, 0 },
            { 0, 1, 2,-2, 1,     4, 0,   -2, 0 }, { 1, 0, 0,-1, 0,    -4, 0,    0, 0 },
            { 2, 1, 0,-2, 0,     1, 0,    0, 0 }, { 0, 0,-2, 2, 1,     1, 0,    0, 0 },
            { 0, 1,-2, 2, 0,    -1, 0,    0, 0 }, { 0, 1, 0, 0, 2,     1, 0,    0, 0 },
            {-1, 0, 0, 1, 1,     1, 0,    0, 0 }, { 0, 1, 2,-2, 0,    -1, 0,    0, 0 },
            { 0, 0, 2, 0, 2, -2274,-0.2,  977,-0.5 }, { 1, 0, 0, 0, 0,   712, 0.1,   -7, 0 },
            { 0, 0, 2, 0, 1,  -386,-0.4,  200, 0 }, { 1, 0, 2, 0, 2,  -301, 0,  129,-0.1 },
            { 1, 0, 0,-2, 0,  -158, 0,   -1, 0 }, {-1, 0, 2, 0, 2,   123, 0,  -53, 0 },
            { 0, 0, 0, 2, 0,    63, 0,   -2, 0 }, { 1, 0, 0, 0, 1,    63, 0.1,  -33, 0 },
            {-1, 0, 0, 0, 1,   -58,-0.1,   32, 0 }, {-1, 0, 2, 2, 2,   -59, 0,   26, 0 },
            { 1, 0, 2, 0, 1,   -51, 0,   27, 0 }, { 0, 0, 2, 2, 2,   -38, 0,   16, 0 },
            { 2, 0, 0, 0, 0,    29, 0,   -1, 0 }, { 1, 0, 2,-2, 2,    29, 0,  -12, 0 },
            { 2, 0, 2, 0, 2,   -31, 0,   13, 0 }, { 0, 0, 2, 0, 0,    26, 0,   -1, 0 },
            {-1, 0, 2, 0, 1,    21, 0,  -10, 0 }, {-1, 0, 0, 2, 1,    16, 0,   -8, 0 },
            { 1, 0, 0,-2, 1,   -13, 0,    7, 0 }, {-1, 0, 2, 2, 1,   -10, 0,    5, 0 },
            { 1, 1, 0,-2, 0,    -7, 0,    0, 0 }, { 0, 1, 2, 0, 2,     7, 0,   -3, 0 },
            { 0,-1, 2, 0, 2,    -7, 0,    3, 0 }, { 1, 0, 2, 2, 2,    -8, 0,    3, 0 },
            { 1, 0, 0, 2, 0,     6, 0,    0, 0 }, { 2, 0, 2,-2, 2,     6, 0,   -3, 0 },
            { 0, 0, 0, 2, 1,    -6, 0,    3, 0 }, { 0, 0, 2, 2, 1,    -7, 0,    3, 0 },
            { 1, 0, 2,-2, 1,     6, 0,   -3, 0 }, { 0, 0, 0,-2, 1,    -5, 0,    3, 0 },
            { 1,-1, 0, 0, 0,     5, 0,    0, 0 }, { 2, 0, 2, 0, 1,    -5, 0,    3, 0 },
            { 0, 1, 0,-2, 0,    -4, 0,    0, 0 }, { 1, 0,-2, 0, 0,     4, 0,    0, 0 },
            { 0, 0, 0, 1, 0,    -4, 0,    0, 0 }, { 1, 1, 0, 0, 0,    -3, 0,    0, 0 },
            { 1, 0, 2, 0, 0,     3, 0,    0, 0 }, { 1,-1, 2, 0, 2,    -3, 0,    1, 0 },
            {-1,-1, 2, 2, 2,    -3, 0,    1, 0 }, {-2, 0, 0, 0, 1,    -2, 0,    1, 0 },
            { 3, 0, 2, 0, 2,    -3, 0,    1, 0 }, { 0,-1, 2, 2, 2,    -3, 0,    1, 0 },
            { 1, 1, 2, 0, 2,     2, 0,   -1, 0 }, {-1, 0, 2,-2, 1,    -2, 0,    1, 0 },
            { 2, 0, 0, 0, 1,     2, 0,   -1, 0 }, { 1, 0, 0, 0, 2,    -2, 0,    1, 0 },
            { 3, 0, 0, 0, 0,     2, 0,    0, 0 }, { 0, 0, 2, 1, 2,     2, 0,   -1, 0 },
            {-1, 0, 0, 0, 2,     1, 0,   -1, 0 }, { 1, 0, 0,-4, 0,    -1, 0,    0, 0 },
            {-2, 0, 2, 2, 2,     1, 0,   -1, 0 }, {-1, 0, 2, 4, 2,    -2, 0,    1, 0 },
            { 2, 0, 0,-4, 0,    -1, 0,    0, 0 }, { 1, 1, 2,-2, 2,     1, 0,   -1, 0 },
            { 1, 0, 2, 2, 1,    -1, 0,    1, 0 }, {-2, 0, 2, 4, 2,    -1, 0,    1, 0 },
            {-1, 0, 4, 0, 2,     1, 0,    0, 0 }, { 1,-1, 0,-2, 0,     1, 0,    0, 0 },
            { 2, 0, 2,-2, 1,     1, 0,   -1, 0 }, { 2, 0, 2, 2, 2,    -1, 0,    0, 0 },
            { 1, 0, 0, 2, 1,    -1, 0,    0, 0 }, { 0, 0, 4,-2, 2,     1, 0,    0, 0 },
            { 3, 0, 2,-2, 2,     1, 0,    0, 0 }, { 1, 0, 2,-2, 0,    -1, 0,    0, 0 },
            { 0, 1, 2, 0, 1,     1, 0,    0, 0 }, {-1,-1, 0, 2, 1,     1, 0,    0, 0 },
            { 0, 0,-2, 0, 1,    -1, 0,    0, 0 }, { 0, 0, 2,-1, 2,    -1, 0,    0, 0 },
            { 0, 1, 0, 2, 0,    -1, 0,    0, 0 }, { 1, 0,-2,-2, 0,    -1, 0,    0, 0 },
            { 0,-1, 2, 0, 1,    -1, 0,    0, 0 }, { 1, 1, 0,-2, 1,    -1, 0,    0, 0 },
            { 1, 0,-2, 2, 0,    -1, 0,    0, 0 }, { 2, 0, 0, 2, 0,     1, 0,    0, 0 },
            { 0, 0, 2, 4, 2,    -1, 0,    0, 0 }, { 0, 1, 0, 1, 0,     1, 0,    0, 0 },
        };

        /// <summary>Julian centuries of TT since J2000.0.</summary>
        private static double Centuries(double Mjd) { return (Mjd - MJD_J2000) / 36525.0; }

        private static double Frac(double x) { return x - Math.Floor(x); }

        /// <summary>Mean obliquity of the ecliptic, IAU 1980 (rad).</summary>
        private static double MeanObliquity(double Mjd_TT)
        {
            double T = Centuries(Mjd_TT);
            return (84381.448 - (46.8150 + (0.00059 - 0.001813 * T) * T) * T) / Arcs;
        }

        /// <summary>Nutation in longitude and obliquity, IAU 1980 (rad).</summary>
        private static void NutAngles(double Mjd_TT, out double dpsi, out double deps)
        {
            double T = Centuries(Mjd_TT), T2 = T * T, T3 = T2 * T;
            // Fundamental arguments (arcseconds): Moon's and Sun's mean anomaly, Moon's argument
            // of latitude, elongation of the Moon from the Sun, longitude of the Moon's node.
            double l = Mathematical.Mod(485866.733 + (1325.0 * Rev + 715922.633) * T + 31.310 * T2 + 0.064 * T3, Rev);
            double lp = Mathematical.Mod(1287099.804 + (99.0 * Rev + 1292581.224) * T - 0.577 * T2 - 0.012 * T3, Rev);
            double F = Mathematical.Mod(335778.877 + (1342.0 * Rev + 295263.137) * T - 13.257 * T2 + 0.011 * T3, Rev);
            double D = Mathematical.Mod(1072261.307 + (1236.0 * Rev + 1105601.328) * T - 6.891 * T2 + 0.019 * T3, Rev);
            double Om = Mathematical.Mod(450160.280 - (5.0 * Rev + 482890.539) * T + 7.455 * T2 + 0.008 * T3, Rev);
            dpsi = 0; deps = 0;
            for (int i = 0; i < Nut80.GetLength(0); i++)
            {
                double arg = (Nut80[i, 0] * l + Nut80[i, 1] * lp + Nut80[i, 2] * F + Nut80[i, 3] * D + Nut80[i, 4] * Om) / Arcs;
                dpsi += (Nut80[i, 5] + Nut80[i, 6] * T) * Math.Sin(arg);
                deps += (Nut80[i, 7] + Nut80[i, 8] * T) * Math.Cos(arg);
            }
            dpsi = 1e-4 * dpsi / Arcs;
            deps = 1e-4 * deps / Arcs;
        }

        /// <summary>Longitude of the Moon's ascending node (rad).</summary>
        private static double MoonNode(double Mjd)
        {
            double T = Centuries(Mjd);
            return Mathematical.Mod(450160.280 - (5.0 * Rev + 482890.539) * T + (7.455 + 0.008 * T) * T * T, Rev) / Arcs;
        }

        /// <summary>Equation of the equinoxes Δψ·cos ε (rad).</summary>
        private static double EqnEquinox(double Mjd_TT)
        {
            double dpsi, deps;
            NutAngles(Mjd_TT, out dpsi, out deps);
            return dpsi * Math.Cos(MeanObliquity(Mjd_TT));
        }

        /// <summary>Precession J2000 → mean of date, IAU 1976.</summary>
        public static Matrix Precession_Matrix_IAU1980(double Mjd_TT)
        {
            double T = Centuries(Mjd_TT);
            double zeta = (2306.2181 + (0.30188 + 0.017998 * T) * T) * T / Arcs;
            double z = (2306.2181 + (1.09468 + 0.018203 * T) * T) * T / Arcs;
            double theta = (2004.3109 - (0.42665 + 0.041833 * T) * T) * T / Arcs;
            return AxesTransformations.Rotation_Z(-z) * AxesTransformations.Rotation_Y(theta) * AxesTransformations.Rotation_Z(-zeta);
        }

        /// <summary>Precession mean of date → J2000.</summary>
        public static Matrix Precession_Inverse_Matrix_IAU1980(double Mjd_TT)
        {
            return Matrix.Tran(Precession_Matrix_IAU1980(Mjd_TT));
        }

        /// <summary>Nutation mean of date → true of date, IAU 1980.</summary>
        public static Matrix Nutation_Matrix_IAU1980(double Mjd_TT)
        {
            double dpsi, deps;
            NutAngles(Mjd_TT, out dpsi, out deps);
            double eps = MeanObliquity(Mjd_TT);
            return AxesTransformations.Rotation_X(-eps - deps) * AxesTransformations.Rotation_Z(-dpsi) * AxesTransformations.Rotation_X(eps);
        }

        /// <summary>Nutation true of date → mean of date.</summary>
        public static Matrix Nutation_Matrix_Inverse_IAU1980(double Mjd_TT)
        {
            return Matrix.Tran(Nutation_Matrix_IAU1980(Mjd_TT));
        }

        /// <summary>
        /// Mean of date → TEME of date: nutation, then the turn about z by the equation of the
        /// equinoxes from the true to the mean equinox.
        /// </summary>
        public static Matrix MeanOfDate2TEMEofDate_Matrix(double Mjd_TT)
        {
            return AxesTransformations.Rotation_Z(EqnEquinox(Mjd_TT)) * Nutation_Matrix_IAU1980(Mjd_TT);
        }

        /// <summary>TEME of date → mean of date.</summary>
        public static Matrix TEMEofDate2MeanOfDate_Matrix(double Mjd_TT)
        {
            return Matrix.Tran(MeanOfDate2TEMEofDate_Matrix(Mjd_TT));
        }

        /// <summary>J2000 → TEME of date.</summary>
        public static Matrix J2000_2_TEMEofDate_Matrix(double Mjd_TT)
        {
            return MeanOfDate2TEMEofDate_Matrix(Mjd_TT) * Precession_Matrix_IAU1980(Mjd_TT);
        }

        /// <summary>TEME of date → J2000.</summary>
        public static Matrix TEMEofDate_2_J2000_Matrix(double Mjd_TT)
        {
            return Matrix.Tran(J2000_2_TEMEofDate_Matrix(Mjd_TT));
        }

        /// <summary>Greenwich mean sidereal time, IAU 1982 (rad, [0, 2π)).</summary>
        public static double GMST_Germany(double Mjd_UT1)
        {
            const double Secs = 86400.0;
            double Mjd_0 = Math.Floor(Mjd_UT1);
            double UT1 = Secs * (Mjd_UT1 - Mjd_0);
            double T_0 = Centuries(Mjd_0);
            double T = Centuries(Mjd_UT1);
            double gmst = 24110.54841 + 8640184.812866 * T_0 + 1.002737909350795 * UT1 + (0.093104 - 6.2e-6 * T) * T * T;
            return 2 * Math.PI * Frac(gmst / Secs);
        }

        /// <summary>Greenwich apparent sidereal time: GMST plus Δψ·cos ε (rad, [0, 2π)).</summary>
        public static double GAST(double Mjd_UT1)
        {
            return Mathematical.Mod(GMST_Germany(Mjd_UT1) + EqnEquinox(Mjd_UT1), 2 * Math.PI);
        }

        /// <summary>
        /// Greenwich apparent sidereal time, IAU 1994: GMST plus the equation of the equinoxes
        /// with the two terms in the Moon's node (rad, [0, 2π)).
        /// </summary>
        public static double iau_GST94(double Mjd_UT1)
        {
            double om = MoonNode(Mjd_UT1);
            double ee = EqnEquinox(Mjd_UT1) + (0.00264 * Math.Sin(om) + 0.000063 * Math.Sin(om + om)) / Arcs;
            return Mathematical.Mod(GMST_Germany(Mjd_UT1) + ee, 2 * Math.PI);
        }
    }
}
