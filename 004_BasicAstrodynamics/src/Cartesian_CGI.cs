/*
 * Holds a time-stamped Earth-centred Cartesian position in metres, as three scalar fields plus a
 * three-element array that the four-argument constructor fills from them. Dates come from the
 * stored MJD in the same way as in the azimuth-elevation-range class. YeZhi is a flag that
 * defaults to false and is only stored here.
 */
using System;

namespace Basic_Astrodynamics
{
    public class Cartesian_CGI
    {
        protected double mjd_utcg = 0;
        protected double x_metre = 0;
        protected double y_metre = 0;
        protected double z_metre = 0;
        protected double[] xyz_metre = new double[3];
        protected bool yezhi = false;
        public Cartesian_CGI() { }
        public Cartesian_CGI(double mjd_utcg_1,double x_metre_1,double y_metre_1,double z_metre_1)
        {
            mjd_utcg = mjd_utcg_1;
            x_metre = x_metre_1;
            y_metre = y_metre_1;
            z_metre = z_metre_1;
            // The array is filled from the fields just set. Cartesian_LLA reads xyz_metre right
            // after this base constructor returns.
            xyz_metre[0] = x_metre; xyz_metre[1] = y_metre; xyz_metre[2] = z_metre;
        }
        public double Mjd_UTCG { get {return mjd_utcg;} set {mjd_utcg = value;} }
        public DateTime DateTime_UTCG { get { return Time.ModifiedJulianDate2DateTime(mjd_utcg);} }
        public DateTime DateTime_UTC8 { get { return Time.ModifiedJulianDate2DateTime(mjd_utcg + 8.0 / 24.0); } }
        public double X_Metre { get { return x_metre; } set { x_metre = value; } }
        public double Y_Metre { get { return y_metre; } set { y_metre = value; } }
        public double Z_Metre { get { return z_metre; } set { z_metre = value; } }
        /// <summary>
        /// Swapping the array does not update X_Metre, Y_Metre or Z_Metre, and those setters do not
        /// touch the array.
        /// </summary>
        public double[] XYZ_Metre { get { return xyz_metre; } set { xyz_metre = value; } }
        public bool YeZhi { get { return yezhi; } set { yezhi = value; } }
    }
}
