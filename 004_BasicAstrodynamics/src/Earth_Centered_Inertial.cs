/*
 * Stores an inertial position and velocity with the date they belong to. The date either comes in
 * directly or is set when the object is built from geodetic latitude, longitude and altitude. The
 * geodetic constructor places the surface point using local sidereal time, so it turns with the
 * Earth. Its velocity is the Earth's rotation about z crossed with that position. toGeo takes off
 * GMST to recover longitude, then iterates geodetic latitude and derives altitude.
 */
using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// Earth_Centered_Inertial Coordinate Transformations
    /// </summary>
    public class Earth_Centered_Inertial
    {
        private Time m_Date;
        private Vector m_Position;
        private Vector m_Velocity;

        /// <summary>
        /// ECI
        /// </summary>
        public Earth_Centered_Inertial()
        {
        }

        /// <summary>
        /// ECI
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="vel"></param>
        /// <param name="date"></param>
        public Earth_Centered_Inertial(Vector pos, Vector vel, Time date)
        {
            m_Position = pos;
            m_Velocity = vel;
            m_Date = date;
        }

        /// <summary>
        /// ECI
        /// </summary>
        /// <param name="geo"></param>
        /// <param name="date"></param>
        public Earth_Centered_Inertial(Cartesian_LLA geo, Time date)
        {
            double lat = geo.Latitude_Rad;
            double lon = geo.Longitude_Rad;
            double alt = geo.Altitude_Metre;
            // Local sidereal time replaces longitude as the angle about z, placing the fixed point
            // in the inertial frame at this date.
            double lst = date.LMST(lon);

            //https://en.wikipedia.org/wiki/Earth_radius#Geocentric_radius
            double r = ConstantsCollection.r_earth / Math.Sqrt(1 - ConstantsCollection.E_earth * Math.Sin(lat)* Math.Sin(lat));

            m_Date = date;

            m_Position = new Vector(4);
            m_Position[0] = (r + alt) * Math.Cos(lat) * Math.Cos(lst);
            m_Position[1] = (r + alt) * Math.Cos(lat) * Math.Sin(lst);
            // Same ellipsoid formula as Earth.Geodetic2Cartesian, with longitude swapped for local
            // sidereal time.
            m_Position[2] = ((r * (1 - ConstantsCollection.E_earth)) + alt) * Math.Sin(lat);
            // Index 3 holds the magnitude of the first three components; the velocity vector below
            // follows the same layout.
            m_Position[3] = Math.Sqrt(m_Position[0] * m_Position[0] + m_Position[1] * m_Position[1] + m_Position[2] * m_Position[2]);

            m_Velocity = new Vector(4);
            // Velocity is (-w·y, w·x, 0), the cross product of a z-axis rotation w_earth with the
            // position.
            m_Velocity[0] = -ConstantsCollection.w_earth * m_Position[1];
            m_Velocity[1] = +ConstantsCollection.w_earth * m_Position[0];
            m_Velocity[2] = 0;
            m_Velocity[3] = Math.Sqrt(m_Velocity[0] * m_Velocity[0] + m_Velocity[1] * m_Velocity[1]);
        }

        /// <summary>
        /// Date
        /// </summary>
        public Time Date
        {
            get { return m_Date; }
        }

        /// <summary>
        /// Position
        /// </summary>
        public Vector Position
        {
            get { return m_Position; }
        }

        /// <summary>
        /// Velocity
        /// </summary>
        public Vector Velocity
        {
            get { return m_Velocity; }
        }

        /// <summary>
        /// ToGEO
        /// </summary>
        /// <returns></returns>
        public Cartesian_LLA toGeo()
        {
            double phi = Math.Atan2(m_Position[1], m_Position[0]);
            // C# % keeps the dividend's sign, so a negative result gets 2π added. For example, phi
            // − GMST = −0.5 gives lon ≈ 5.78.
            double lon = (phi - m_Date.GMST()) % (2 * Math.PI); //GMST
            if (lon < 0) lon += 2 * Math.PI;

            // Seppelschwinger algorithm
            double r = Math.Sqrt(m_Position[0] * m_Position[0] + m_Position[1] * m_Position[1]);
            // Starts from geocentric latitude, where r is the distance from the z axis.
            double lat = Math.Atan2(m_Position[2], r);
            double latnew;

            double C;
            do
            {
                latnew = lat;
                C = 1 / Math.Sqrt(1 - ConstantsCollection.E_earth * Math.Sin(latnew) * Math.Sin(latnew));
                // Each pass raises z by r_earth·C·E_earth·sin(lat) and recomputes latitude. The
                // loop stops once the change is at most 1e-7 rad.
                lat = Math.Atan2(m_Position[2] + ConstantsCollection.r_earth * C * ConstantsCollection.E_earth * Math.Sin(latnew), r);
            } while (Math.Abs(lat - latnew) > 0.0000001);

            // C is from the last loop pass. On the z axis, altitude is |z| minus r_earth_p
            // instead.
            double alt = r == 0 ? Math.Abs(m_Position[2]) - ConstantsCollection.r_earth_p : (r / Math.Cos(lat)) - ConstantsCollection.r_earth * C;

            // The Earth-fixed position at the date, with the geodetic values found above.
            return new Cartesian_LLA(m_Date.Mjd, r * Math.Cos(lon), r * Math.Sin(lon), m_Position[2]) { Latitude_Rad = lat, Longitude_Rad = lon, Altitude_Metre = alt };
        }
    }
}
