/*
 * Holds one azimuth, elevation and range measurement stamped with a Modified Julian Date in UTC.
 * The four-argument constructor stores each value twice: as a scalar field and in a three-element
 * array. Calendar times are produced on demand by Time.ModifiedJulianDate2DateTime, so only the
 * MJD is stored. After construction, the scalar setters change only their own field, and the array
 * setter changes only the array.
 */
using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// 常规地心座标系下的方位角-高低角-距离
    /// </summary>
    public class AzimuthElevationRange_CGI
    {
        //mjd_utcg 就俱有很好的简洁性，简单加减就可以了而不需要闰秒
        protected double mjd_utcg = 0;
        protected double azimuth_rad = 0;
        protected double elevation_rad = 0;
        protected double range_metre = 0;
        /// <summary>
        /// Order is azimuth, elevation, range. The default constructor leaves all three at zero.
        /// </summary>
        protected double[] azimuthelevationrange_radradmetre = new double[3];
        public AzimuthElevationRange_CGI() { }
        public AzimuthElevationRange_CGI(double mjd_utcg_1,double azimuth_rad_1,double elevation_rad_1,double range_metre_1)
        {
            mjd_utcg = mjd_utcg_1;
            azimuth_rad = azimuth_rad_1;
            elevation_rad = elevation_rad_1;
            range_metre = range_metre_1;
            azimuthelevationrange_radradmetre[0] = azimuth_rad_1;
            azimuthelevationrange_radradmetre[1] = elevation_rad_1;
            azimuthelevationrange_radradmetre[2] = range_metre_1;
        }
        public double Mjd_UTCG { get { return mjd_utcg; } set { mjd_utcg = value; } }
        public DateTime DateTime_UTCG { get { return Time.ModifiedJulianDate2DateTime(mjd_utcg); } }
        /// <summary>
        /// Adds 8/24 of a day before converting, so an MJD ending in .5 (noon UTC) comes out as
        /// 20:00 local on the same day.
        /// </summary>
        public DateTime DateTime_UTC8 { get { return Time.ModifiedJulianDate2DateTime(mjd_utcg + 8.0 / 24.0); } }
        public double Azimuth_Rad { get { return azimuth_rad; } set { azimuth_rad = value; } }
        public double Elevation_Rad { get { return elevation_rad; } set { elevation_rad = value; } }
        public double Range_Metre { get { return range_metre; } set { range_metre = value; } }
        /// <summary>
        /// Replaces the array reference itself; Azimuth_Rad, Elevation_Rad and Range_Metre keep
        /// their old values.
        /// </summary>
        public double[] AzimuthElevationRange_RadRadMetre { get { return azimuthelevationrange_radradmetre; } set { azimuthelevationrange_radradmetre = value; } }
    }
}
