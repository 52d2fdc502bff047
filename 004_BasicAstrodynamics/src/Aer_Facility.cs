/*
 * Pairs an azimuth-elevation-range sample with the station that produced it and extra
 * per-detection values. All of these are plain settable properties; nothing here computes or
 * checks them.
 */
using System;

namespace Basic_Astrodynamics
{
    public class Aer_Facility : AzimuthElevationRange_CGI
    {
        /*
         * 为了便于查询雷达发现目标的所有信息,需做如下字段
         * 测站
         * 编批号
         * 径向速度
         * 接收信噪比
         * RCS-雷达散射截面积(㎡)
         */
        protected Facility facility = new Facility();
        public Aer_Facility() { }
        public Aer_Facility(double mjd_utcg_1, double azimuth_rad_1,double elevation_rad_1,double range_metre_1) : base(mjd_utcg_1, azimuth_rad_1, elevation_rad_1, range_metre_1) { }
        /// <summary>
        /// Only this constructor replaces the default facility. The other two keep the new Facility
        /// created at the field, so Facility is non-null unless a caller sets it to null.
        /// </summary>
        public Aer_Facility(double mjd_utcg_1, double azimuth_rad_1, double elevation_rad_1, double range_metre_1, Facility facility_1) : base(mjd_utcg_1, azimuth_rad_1, elevation_rad_1, range_metre_1)
        {
            facility = facility_1;
        }
        public Facility Facility { get { return facility; } set { facility = value; } }
        public Int64 Lsh { get; set; }
        public int PiHao { get; set; }
        public double Velocity_Radial { get; set; }
        public double NSR { get; set; }
        public double RCS { get; set; } //雷达散射截面（RCS）是度量雷达照射下目标散射强弱的量度

    }
}
