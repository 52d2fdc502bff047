/*
 * Extends the Cartesian position with latitude, longitude and altitude, which
 * Earth.Cartesian2Geodetic computes once in the constructor from the base array. The default
 * constructor leaves all three at zero.
 */
namespace Basic_Astrodynamics
{
    public class Cartesian_LLA : Cartesian_CGI
    {
        //纬度，经度，高度 LLA
        private double latitude_rad;
        private double longitude_rad;
        private double altitude_metre;
        private double[] lla_radradmetre = new double[3];
        public Cartesian_LLA() {}
        public Cartesian_LLA(double mjd_utcg_1, double x_metre_1, double y_metre_1, double z_metre_1)
            : base(mjd_utcg_1, x_metre_1, y_metre_1, z_metre_1)
        {
            // The base constructor has already run, so xyz_metre holds the position. The result
            // array is read back in latitude, longitude, altitude order. Setting these properties
            // later does not recompute XYZ, and changing XYZ does not recompute them.
            Earth.Cartesian2Geodetic(xyz_metre,ref lla_radradmetre);
            latitude_rad = lla_radradmetre[0];
            longitude_rad = lla_radradmetre[1];
            altitude_metre = lla_radradmetre[2];
        }
        public double Latitude_Rad { get { return latitude_rad; } set { latitude_rad = value; } }
        public double Longitude_Rad { get { return longitude_rad; } set { longitude_rad = value; } }
        public double Altitude_Metre { get { return altitude_metre; } set { altitude_metre = value; } }
    }
}
