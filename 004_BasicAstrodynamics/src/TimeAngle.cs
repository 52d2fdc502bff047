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
        /// <summary>MJD of J2000.0.</summary>
        private const double MJD_J2000 = 51544.5;

        /// <summary>Julian centuries of TT since J2000.0.</summary>
        private static double Centuries(double Mjd) { return (Mjd - MJD_J2000) / 36525.0; }

        private static double Frac(double x) { return x - Math.Floor(x); }

        /// <summary>Mean obliquity of the ecliptic, IAU 1980 (rad).</summary>
        private static double MeanObliquity(double Mjd_TT)
        {
            double T = Centuries(Mjd_TT);
            return (84381.448 - (46.8150 + (0.00059 - 0.001813 * T) * T) * T) / Arcs;
        }

        /// <summary>Nutation in longitude and obliquity, IAU 1980 (rad), and the longitude of the Moon's node: part 002's series.</summary>
        private static double[] NutAngles(double Mjd_TT)
        {
            double[] values = new double[3];
            VALLELOR.Foundation.Celestial.Iers1996Nutation.Compute(Centuries(Mjd_TT), values, new double[3]);
            return values;
        }

        /// <summary>Equation of the equinoxes Δψ·cos ε (rad).</summary>
        private static double EqnEquinox(double Mjd_TT)
        {
            return NutAngles(Mjd_TT)[0] * Math.Cos(MeanObliquity(Mjd_TT));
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
            double[] nutation = NutAngles(Mjd_TT);
            double dpsi = nutation[0], deps = nutation[1];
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
            double om = NutAngles(Mjd_UT1)[2];
            double ee = EqnEquinox(Mjd_UT1) + (0.00264 * Math.Sin(om) + 0.000063 * Math.Sin(om + om)) / Arcs;
            return Mathematical.Mod(GMST_Germany(Mjd_UT1) + ee, 2 * Math.PI);
        }
    }
}
