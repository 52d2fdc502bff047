using Basic_Astrodynamics;
using System;
using static System.Math;

namespace Basic_Astrodynamics
{
    public class Earth
    {
        /// <summary>
        /// Gravitational model of Earth using Spherical harmonic expansion of the gravitational potential for determination of the equation of motion 
        /// </summary>
        public static double[] GetGravity(double[] Cartesian_CGI)
            {
            //// Determine the earth-centered body-fixed Cartesian geodetic position to Body-fixed spherical position
            // Vector in Spherical coordinates [Latitude, Longitude, Radius]
            double[] r = new double[3];
            // The result is ordered [latitude, longitude, radius], so r[0] is latitude and r[2] is
            // distance from the centre.
            r = Cartesian2Spherical(Cartesian_CGI);

            // using expression in spherical coordinates	
            //gravitational attraction

            double r_rr = - ConstantsCollection.mu_earth / ((r[2] * r[2])) * (1 + 1.5 * ConstantsCollection.J2 * (ConstantsCollection.r_earth / r[2]) * (ConstantsCollection.r_earth / r[2]) * (1 - 5 * Sin(r[0])*Sin(r[0])));
            // The latitude term falls with 1/r^4 like the J2 part of the radial term. It is zero
            // at the equator, where Sin(r[0]) = 0.
            double r_latlat = -2 * (ConstantsCollection.mu_earth / (r[2] * r[2])) * 3 / 2 * ConstantsCollection.J2 * (ConstantsCollection.r_earth / r[2]) * (ConstantsCollection.r_earth / r[2]) * Sin(r[0]);

            double[] GravAccel_CGI = new double[3];

            // Scaling by x/r, y/r and z/r projects the radial term onto the axes. At the equator
            // the factor is mu/r^2 * (1 + 1.5*J2*(R/r)^2). Only z gets the extra latitude term.
            GravAccel_CGI[0] = r_rr * Cartesian_CGI[0] / r[2];
            GravAccel_CGI[1] = r_rr * Cartesian_CGI[1] / r[2];
            GravAccel_CGI[2] = r_rr * Cartesian_CGI[2] / r[2] + r_latlat;

            return GravAccel_CGI;
            }

        /// <summary>
        /// Gravitational model of Earth using Spherical harmonic expansion of the gravitational potential for determination of the equation of motion 
        /// </summary>
        public static Matrix GetGravity(Matrix Cartesian_CGI)
        {
            // Only the first column, rows 0..2, is read. The input must therefore be at least 3x1.
            double[] Cartesian = {Cartesian_CGI[0,0], Cartesian_CGI[1,0], Cartesian_CGI[2,0] };
            double[] Grav_Accel_CGI = new double[3]; 
            Grav_Accel_CGI = GetGravity(Cartesian);
            Matrix GravAccel_CGI = new Matrix(Grav_Accel_CGI);
            
            return GravAccel_CGI;
        }

        /// <summary>
        /// Earth radius to geocentric latitude
        /// </summary>
        public static double GeocentricRadius (double GeocentricLatitude_Radian)
        { 
            // At latitude 0 this gives r_earth_p / sqrt(1 - E_earth). At +/-90 degrees it gives
            // r_earth_p exactly.
            double Geocentric_Radius = ConstantsCollection.r_earth_p / Sqrt(Sin(GeocentricLatitude_Radian)*Sin(GeocentricLatitude_Radian) + (1 - ConstantsCollection.E_earth) * Cos(GeocentricLatitude_Radian) * Cos(GeocentricLatitude_Radian));
            
            return Geocentric_Radius;
        }

        /// <summary>
        /// Earth radius to geodetic latitude
        /// </summary>
        public static double GeodeticRadius(double GeodeticLatitude_Radian)
        {
            double Geodetic_Radius;
            // This is the ellipsoid normal radius. It equals r_earth at latitude 0 and grows
            // toward the poles.
            double Geocentric_Radius = ConstantsCollection.r_earth / Sqrt(1 - ConstantsCollection.E_earth * Sin(GeodeticLatitude_Radian) * Sin(GeodeticLatitude_Radian));

            // At latitude 0 the result is r_earth. At 90 degrees it is r_earth * sqrt(1 -
            // E_earth).
            Geodetic_Radius = Geocentric_Radius * Sqrt(Cos(GeodeticLatitude_Radian) * Cos(GeodeticLatitude_Radian) + (1 - ConstantsCollection.E_earth) * (1 - ConstantsCollection.E_earth)  * Sin(GeodeticLatitude_Radian) * Sin(GeodeticLatitude_Radian));

            return Geodetic_Radius;
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to spherical coordinates
        /// </summary>
        public static void Cartesian2Spherical(double x_Cartesian_Metre, double y_Cartesian_Metre, double z_Cartesian_Metre, ref double GeocentricLatitude_Radian, ref double GeocentricLongitude_Radian, ref double Radius_Metre)
        {
            // Latitude comes out in [-pi/2, pi/2] and longitude in (-pi, pi]. At the origin,
            // Atan2(0,0) gives 0 for both.
            GeocentricLatitude_Radian = Atan2(z_Cartesian_Metre, Sqrt(x_Cartesian_Metre * x_Cartesian_Metre + y_Cartesian_Metre * y_Cartesian_Metre));
            GeocentricLongitude_Radian = Atan2(y_Cartesian_Metre, x_Cartesian_Metre);
            Radius_Metre = Sqrt(x_Cartesian_Metre * x_Cartesian_Metre + y_Cartesian_Metre * y_Cartesian_Metre + z_Cartesian_Metre * z_Cartesian_Metre);
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to spherical coordinates
        /// </summary>
        public static void Cartesian2Spherical (double[] Cartesian_CGI, ref double[] Spherical)
        {
            double x = Cartesian_CGI[0];
            double y = Cartesian_CGI[1];
            double z = Cartesian_CGI[2];
            // The output order is latitude, longitude, radius, matching what GetGravity indexes.
            double GCL = 0, GCLo = 0, Rad = 0;

            Cartesian2Spherical(x, y, z, ref GCL, ref GCLo, ref Rad);

            // The caller's array is filled in place and must have at least three elements.
            Spherical[0] = GCL;
            Spherical[1] = GCLo;
            Spherical[2] = Rad;           
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to spherical coordinates
        /// </summary>
        public static double[] Cartesian2Spherical(double[] Cartesian_CGI)
        {
            double[] Spherical = new double[3];
            Cartesian2Spherical(Cartesian_CGI, ref Spherical);
            
            return Spherical;
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to spherical coordinates
        /// </summary>
        public static void Cartesian2Spherical(Matrix Cartesian_CGI, ref Matrix Spherical)
        {
            double[] Cartesian_Position = { Cartesian_CGI[0, 0], Cartesian_CGI[1, 0], Cartesian_CGI[2, 0] };
            double[] Spherical_Position = new double[3];

            Spherical_Position = Cartesian2Spherical(Cartesian_Position);
            Spherical = new Matrix (Spherical_Position);
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to spherical coordinates
        /// </summary>
        public static Matrix Cartesian2Spherical(Matrix Cartesian_CGI)
        {
            Matrix Spherical = new Matrix(3, 1);

            Cartesian2Spherical(Cartesian_CGI, ref Spherical );
            
            return Spherical;
        }

        /// <summary>
        /// Spherical to Earth-centered body-fixed Cartesian position
        /// </summary>
        public static void Spherical2Cartesian(double GeocentricLatitude_Radian, double GeocentricLongitude_Radian, double Radius_Metre, ref double x_Cartesian_Metre, ref double y_Cartesian_Metre, ref double z_Cartesian_Metre)
        {
            x_Cartesian_Metre = Radius_Metre * Cos(GeocentricLatitude_Radian) * Cos(GeocentricLongitude_Radian);
            y_Cartesian_Metre = Radius_Metre * Cos(GeocentricLatitude_Radian) * Sin(GeocentricLongitude_Radian);
            z_Cartesian_Metre = Radius_Metre * Sin(GeocentricLatitude_Radian);
        }

        /// <summary>
        /// Spherical to Earth-centered body-fixed Cartesian position
        /// </summary>
        public static void Spherical2Cartesian(double[] Spherical, ref double[] Cartesian_CGI)
        {
            // Despite the names, x, y and z hold latitude, longitude and radius, in the order
            // Cartesian2Spherical returns them.
            double x = Spherical[0];
            double y = Spherical[1];
            double z = Spherical[2];

            double x_Cartesian_Metre = 0, y_Cartesian_Metre = 0, z_Cartesian_Metre = 0;

            Spherical2Cartesian(x, y, z, ref x_Cartesian_Metre, ref y_Cartesian_Metre, ref z_Cartesian_Metre);

            // This fills the caller's array in place. It must have at least three elements.
            Cartesian_CGI[0] = x_Cartesian_Metre;
            Cartesian_CGI[1] = y_Cartesian_Metre;
            Cartesian_CGI[2] = z_Cartesian_Metre;
        }

        /// <summary>
        /// Spherical to Earth-centered body-fixed Cartesian position
        /// </summary>
        public static double[] Spherical2Cartesian(double[] Spherical)
        {
            double[] Cartesian_CGI = new double[3];
            Spherical2Cartesian(Spherical, ref Cartesian_CGI);

            return Cartesian_CGI;
        }

        /// <summary>
        /// Spherical to Earth-centered body-fixed Cartesian position
        /// </summary>
        public static void Spherical2Cartesian(Matrix Spherical, ref Matrix Cartesian_CGI)
        {
            // Only rows 0..2 of column 0 are read.
            double[] Spherical_Position = { Spherical[0, 0], Spherical[1, 0], Spherical[2, 0] };
            double[] ECEF_Position = new double[3];

            ECEF_Position = Spherical2Cartesian(Spherical_Position);
            Cartesian_CGI = new Matrix(ECEF_Position);
        }


        /// <summary>
        /// Spherical to Earth-centered body-fixed Cartesian position
        /// </summary>
        public static Matrix Spherical2Cartesian(Matrix Spherical)
        {
            Matrix Cartesian_CGI = new Matrix(3, 1);
            
            Spherical2Cartesian(Spherical, ref Cartesian_CGI);

            return Cartesian_CGI;
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to geodetic coordinate (non-spherical Earth)
        /// </summary>
        public static void Cartesian2Geodetic(double x_Cartesian_Metre, double y_Cartesian_Metre, double z_Cartesian_Metre, ref double GeodeticLatitude_Radian, ref double GeodeticLongitude_Radian, ref double GeodeticAltitude_Metre)
        {
            double F_old, F_Radius, F_Eccent;

            // Geodetic and geocentric longitude are the same, so no iteration is needed for it.
            GeodeticLongitude_Radian = Atan2(y_Cartesian_Metre, x_Cartesian_Metre);
            if (x_Cartesian_Metre == 0 && y_Cartesian_Metre == 0)
            {
                GeodeticLatitude_Radian = Atan2(z_Cartesian_Metre, 0);
                GeodeticAltitude_Metre = Abs(z_Cartesian_Metre) - ConstantsCollection.r_earth_p;
                return;
            }
            // The geocentric latitude is the first guess. The ellipsoid correction then moves it
            // toward the geodetic value.
            F_old = Atan2(z_Cartesian_Metre, Sqrt(x_Cartesian_Metre * x_Cartesian_Metre + y_Cartesian_Metre * y_Cartesian_Metre)); // first approximation

            // 'Seppelschwinger algorithm' to determine geodetic coordinates (non-spherical Earth) 
            F_Radius = ConstantsCollection.r_earth / Sqrt(1 - ConstantsCollection.E_earth * Sin(F_old) * Sin(F_old));
            GeodeticAltitude_Metre = Sqrt(x_Cartesian_Metre * x_Cartesian_Metre + y_Cartesian_Metre * y_Cartesian_Metre) / Cos(F_old) - F_Radius;
            // The effective eccentricity term shrinks with altitude, so the correction to latitude
            // is largest at the surface.
            F_Eccent = F_Radius * ConstantsCollection.E_earth / (F_Radius + GeodeticAltitude_Metre);
            GeodeticLatitude_Radian = Atan2((z_Cartesian_Metre / (1 - F_Eccent)), Sqrt(x_Cartesian_Metre * x_Cartesian_Metre + y_Cartesian_Metre * y_Cartesian_Metre));

            // The loop runs until successive latitudes differ by no more than 1e-15 rad, with no
            // fixed iteration count.
            while (Abs(GeodeticLatitude_Radian - F_old) > 1e-15)
            {
                F_old = GeodeticLatitude_Radian;
                F_Radius = ConstantsCollection.r_earth / Sqrt(1 - ConstantsCollection.E_earth * Sin(GeodeticLatitude_Radian) * Sin(GeodeticLatitude_Radian));
                GeodeticAltitude_Metre = Sqrt(x_Cartesian_Metre * x_Cartesian_Metre + y_Cartesian_Metre * y_Cartesian_Metre) / Cos(GeodeticLatitude_Radian) - F_Radius;
                F_Eccent = F_Radius * ConstantsCollection.E_earth / (F_Radius + GeodeticAltitude_Metre);
                // Atan returns values only in (-pi/2, pi/2), which is the valid range for
                // latitude.
                GeodeticLatitude_Radian = Atan((z_Cartesian_Metre / Sqrt(x_Cartesian_Metre * x_Cartesian_Metre + y_Cartesian_Metre * y_Cartesian_Metre)) / (1 - F_Eccent));
            }
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to geodetic coordinate (non-spherical Earth)
        /// </summary>
        public static void Cartesian2Geodetic(double[] Cartesian_CGI, ref double[] Geodetic)
        {            
            double x = Cartesian_CGI[0];
            double y = Cartesian_CGI[1];
            double z = Cartesian_CGI[2];
            double GL = 0, GLo = 0, GA = 0;

            Cartesian2Geodetic(x, y, z, ref GL, ref GLo, ref GA);

            // The output order is latitude, longitude, altitude, and the caller's array is filled
            // in place.
            Geodetic[0] = GL;
            Geodetic[1] = GLo;
            Geodetic[2] = GA;
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to geodetic coordinate (non-spherical Earth)
        /// </summary>
        public static double[] Cartesian2Geodetic(double[] Cartesian_CGI)
        {
            double[] Geodetic = new double[3];
            Cartesian2Geodetic(Cartesian_CGI, ref Geodetic);

            return Geodetic;
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to geodetic coordinate (non-spherical Earth)
        /// </summary>
        public static void Cartesian2Geodetic(Matrix Cartesian_CGI, ref Matrix Geodetic)
        {
            double[] Cartesian_Position = { Cartesian_CGI[0, 0], Cartesian_CGI[1, 0], Cartesian_CGI[2, 0] };
            double[] Geodetic_Position = new double[3];

            Geodetic_Position = Cartesian2Geodetic(Cartesian_Position);
            Geodetic = new Matrix(Geodetic_Position);
        }

        /// <summary>
        /// Earth-centered body-fixed Cartesian position to geodetic coordinate (non-spherical Earth)
        /// </summary>
        public static Matrix Cartesian2Geodetic(Matrix Cartesian_CGI)
        {
            Matrix Geodetic = new Matrix(3,1);

            Cartesian2Geodetic(Cartesian_CGI, ref Geodetic);

            return Geodetic;
        }

        /// <summary>
        /// Geodetic coordinates to Earth-centered body-fixed Cartesian position (non-spherical Earth)
        /// </summary>
        public static void Geodetic2Cartesian(double GeodeticLatitude_Radian, double GeodeticLongitude_Radian, double GeodeticAltitude_Metre, ref double x_Cartesian_Metre, ref double y_Cartesian_Metre, ref double z_Cartesian_Metre)
        {
            double F_Radius;

            // This is the normal radius at the geodetic latitude. The z component below uses it
            // scaled by (1 - E_earth).
            F_Radius = ConstantsCollection.r_earth / Sqrt(1 - ConstantsCollection.E_earth * Sin(GeodeticLatitude_Radian) * Sin(GeodeticLatitude_Radian));

            x_Cartesian_Metre = (F_Radius + GeodeticAltitude_Metre) * Cos(GeodeticLatitude_Radian) * Cos(GeodeticLongitude_Radian);
            y_Cartesian_Metre = (F_Radius + GeodeticAltitude_Metre) * Cos(GeodeticLatitude_Radian) * Sin(GeodeticLongitude_Radian);
            // At latitude 90 degrees and zero altitude, z = r_earth * sqrt(1 - E_earth), matching
            // GeodeticRadius at the pole.
            z_Cartesian_Metre = ((F_Radius * (1 - ConstantsCollection.E_earth)) + GeodeticAltitude_Metre) * Sin(GeodeticLatitude_Radian);
        }

        /// <summary>
        /// Geodetic coordinates to Earth-centered body-fixed Cartesian position (non-spherical Earth)
        /// </summary>
        public static void Geodetic2Cartesian(double[] Geodetic, ref double[] Cartesian_CGI)
        {
            double GeL = Geodetic[0];
            double GeLo = Geodetic[1];
            double GA = Geodetic[2];

            double x = 0, y = 0, z = 0;

            Geodetic2Cartesian(GeL, GeLo, GA, ref x, ref y, ref z);

            // The caller's array is filled in place and needs at least three elements.
            Cartesian_CGI[0] = x;
            Cartesian_CGI[1] = y;
            Cartesian_CGI[2] = z;
        }

        /// <summary>
        /// Geodetic coordinates to Earth-centered body-fixed Cartesian position (non-spherical Earth)
        /// </summary>
        public static double[] Geodetic2Cartesian(double[] Geodetic)
        {
            double[] Cartesian_CGI = new double[3];
            Geodetic2Cartesian(Geodetic, ref Cartesian_CGI);

            return Cartesian_CGI;
        }

        /// <summary>
        /// Geodetic coordinates to Earth-centered body-fixed Cartesian position (non-spherical Earth)
        /// </summary>
        public static void Geodetic2Cartesian(Matrix Geodetic, ref Matrix Cartesian_CGI)
        {
            // Only rows 0..2 of column 0 are read, in the order latitude, longitude, altitude.
            double[] Gedetic_Position = { Geodetic[0, 0], Geodetic[1, 0], Geodetic[2, 0] };
            double[] Cartesian_Position = new double[3];

            Cartesian_Position = Geodetic2Cartesian(Gedetic_Position);
            Cartesian_CGI = new Matrix(Cartesian_Position);
        }

        /// <summary>
        /// Geodetic coordinates to Earth-centered body-fixed Cartesian position (non-spherical Earth)
        /// </summary>
        public static Matrix Geodetic2Cartesian(Matrix Geodetic)
        {
            Matrix Cartesian_CGI = new Matrix(3, 1);
            
            Geodetic2Cartesian(Geodetic, ref Cartesian_CGI);

            return Cartesian_CGI;
        }
    }
}
