/*
 * Stores a ground site given as latitude, longitude and altitude, and derives from it the site's
 * ECEF position, six 3×3 rotations between ECEF and local ENU, NED and NUE axes, and four radius
 * terms. Every derived value is computed in Initialization, which each parameterized constructor
 * calls. The parameterless constructor leaves them unset until Initialization is called. The
 * getters only return stored values, so moving the site means calling Initialization again.
 */
using System;

namespace Basic_Astrodynamics
{
    public class Facility
    {
        /// <summary>
        /// Inputs as last passed to Initialization; latitude and longitude go straight into
        /// Math.Sin and Math.Cos, so they must be in radians.
        /// </summary>
        double latitude_rad, longitude_rad, altitude_metre;
        /// <summary>
        /// Radius terms set by Initialization; all stay zero after the parameterless constructor
        /// until it runs.
        /// </summary>
        double n1, n2, r0, deltar;
        /// <summary>
        /// The input triple kept both as an array and as a 3×1 column; the array getter hands out
        /// this same array, so a caller writing into it changes it without updating any derived
        /// value.
        /// </summary>
        double[] lla_Double = new double[3];
        Matrix lla_Matrix = new Matrix(3, 1);

        double[] position_ECEF_Double = new double[3];
        Matrix position_ECEF_Matrix = new Matrix(3, 1);

        Matrix Enu2Ecef_Matrix = new Matrix(3, 3);
        Matrix Ned2Ecef_Matrix = new Matrix(3, 3);
        Matrix Nue2Ecef_Matrix = new Matrix(3, 3);
        Matrix Ecef2Enu_Matrix = new Matrix(3, 3);
        Matrix Ecef2Ned_Matrix = new Matrix(3, 3);
        Matrix Ecef2Nue_Matrix = new Matrix(3, 3);
        public Facility() { }
        public Facility(double latitude_rad_1, double longitude_rad_1, double altitude_metre_1)
        {
            Initialization(latitude_rad_1, longitude_rad_1, altitude_metre_1);
        }
        /// <summary>
        /// Entries 0, 1 and 2 are read as latitude, longitude and altitude; an array shorter than
        /// three throws IndexOutOfRangeException.
        /// </summary>
        public Facility(double[] LLA)
        {
            Initialization(LLA[0], LLA[1], LLA[2]);
        }
        public Facility(Matrix LLA)
        {
            Initialization(LLA[0, 0], LLA[1, 0], LLA[2, 0]);
        }
        public void Initialization(double latitude1, double longitude1, double altitude1)
        {
            latitude_rad = latitude1;
            longitude_rad = longitude1;
            altitude_metre = altitude1;

            lla_Double[0] = latitude_rad;
            lla_Double[1] = longitude_rad;
            lla_Double[2] = altitude_metre;

            lla_Matrix[0, 0] = latitude_rad;
            lla_Matrix[1, 0] = longitude_rad;
            lla_Matrix[2, 0] = altitude_metre;

            // a is 1 at the equator and falls as |latitude| grows, so n1 = r_earth / a grows
            // toward the poles. Example: latitude 0, longitude 0 gives a = 1, n1 = r_earth and
            // position (r_earth + altitude, 0, 0), so altitude must be in r_earth's units.
            double a = Math.Sqrt(1 - 0.006694380022900787 * Math.Sin(latitude_rad) * Math.Sin(latitude_rad));
            n1 = ConstantsCollection.r_earth / a;
            position_ECEF_Double[0] = (n1 + altitude_metre) * Math.Cos(latitude_rad) * Math.Cos(longitude_rad);
            position_ECEF_Double[1] = (n1 + altitude_metre) * Math.Cos(latitude_rad) * Math.Sin(longitude_rad);
            // 0.9933056199770992 equals one minus the constant used in a, so z grows more slowly
            // with n1 than the x and y terms do.
            position_ECEF_Double[2] = (n1 * 0.9933056199770992 + altitude_metre) * Math.Sin(latitude_rad);

            position_ECEF_Matrix[0, 0] = position_ECEF_Double[0];
            position_ECEF_Matrix[1, 0] = position_ECEF_Double[1];
            position_ECEF_Matrix[2, 0] = position_ECEF_Double[2];

            // Each ECEF-to-local product applies its local-to-ECEF partner's angles negated and in
            // reverse order; 3π/2 − lat equals −(π/2 + lat) plus a full turn.
            Enu2Ecef_Matrix = AxesTransformations.Rotation_Z(-Math.PI / 2 - longitude_rad) * AxesTransformations.Rotation_X(-Math.PI / 2 + latitude_rad);
            Ecef2Enu_Matrix = AxesTransformations.Rotation_X(Math.PI / 2 - latitude_rad) * AxesTransformations.Rotation_Z(Math.PI / 2 + longitude_rad);
            Ned2Ecef_Matrix = AxesTransformations.Rotation_Z(-longitude_rad) * AxesTransformations.Rotation_Y(Math.PI / 2 + latitude_rad);
            Ecef2Ned_Matrix = AxesTransformations.Rotation_Y(3.0 * Math.PI / 2 - latitude_rad) * AxesTransformations.Rotation_Z(longitude_rad);
            Nue2Ecef_Matrix = AxesTransformations.Rotation_Z(Math.PI / 2 - longitude_rad) * AxesTransformations.Rotation_X(-latitude_rad) * AxesTransformations.Rotation_Y(Math.PI / 2);
            Ecef2Nue_Matrix = AxesTransformations.Rotation_Y(-Math.PI / 2) * AxesTransformations.Rotation_X(latitude_rad) * AxesTransformations.Rotation_Z(-Math.PI / 2 + longitude_rad);

            // n2 shrinks where n1 grows. deltar is zero at the equator and the poles, positive at
            // northern latitudes and negative at southern ones.
            n2 = ConstantsCollection.r_earth * a;
            r0 = n2 + altitude1;
            deltar = 0.006694380022900787 * Math.Sin(latitude_rad) * Math.Cos(latitude_rad) * n1;
        }
        public double Latitude_Rad
        {
            get { return latitude_rad; }
        }

        public double Longitude_Rad
        {
            get { return longitude_rad; }
        }
        public double Altitude_Metre
        {
            get { return altitude_metre; }
        }
        public double[] LLA_Double
        {
            get { return lla_Double; }
        }
        public Matrix LLA_Matrix
        {
            get { return lla_Matrix; }
        }
        public double[] Position_ECEF_Double
        {
            get { return position_ECEF_Double; }
        }
        public Matrix Position_ECEF_Matrix
        {
            get { return position_ECEF_Matrix; }
        }
        public Matrix ENU2ECEF_Matrix
        {
            get { return Enu2Ecef_Matrix; }
        }
        public Matrix ECEF2ENU_Matrix
        {
            get { return Ecef2Enu_Matrix; }
        }
        public Matrix NED2ECEF_Matrix
        {
            get { return Ned2Ecef_Matrix; }
        }
        public Matrix ECEF2NED_Matrix
        {
            get { return Ecef2Ned_Matrix; }
        }
        public Matrix NUE2ECEF_Matrix
        {
            get { return Nue2Ecef_Matrix; }
        }
        public Matrix ECEF2NUE_Matrix
        {
            get { return Ecef2Nue_Matrix; }
        }
        public double N1
        {
            get { return n1; }
        }
        public double N2
        {
            get { return n2; }
        }
        public double R0
        {
            get { return r0; }
        }
        public double DeltaR
        {
            get { return deltar; }
        }
        /// <summary>
        /// Labels set by callers; nothing in this class reads them.
        /// </summary>
        public string Facility_English
        {
            get;
            set;
        }
        public string Facility_Chinese
        {
            get;
            set;
        }
        public Int64 Facility_Int64
        {
            get;
            set;
        }
    }
}
