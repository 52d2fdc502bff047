namespace Basic_Astrodynamics
{
    /// <summary>
    /// Look angles of an orbit from a ground site.
    /// </summary>
    public static class Forecast
    {
        /// <summary>
        /// Azimuth, elevation (rad) and range (m) at mjd of the object whose J2000 state is
        /// orbit = {epoch MJD (UTC), x, y, z (m), vx, vy, vz (m/s)}, seen from the site
        /// LLA = {latitude, longitude (rad), height (m)}. The state is carried from its epoch to
        /// mjd on the two-body orbit.
        /// </summary>
        public static void Xyz2Aer(double[] orbit, double[] LLA, double mjd, ref double[] aer)
        {
            Matrix R = new Matrix(new double[] { orbit[1], orbit[2], orbit[3] });
            if (mjd != orbit[0])
            {
                Matrix V = new Matrix(new double[] { orbit[4], orbit[5], orbit[6] });
                Matrix R1 = new Matrix(3, 1);
                Matrix V1 = new Matrix(3, 1);
                Orbit_Computer.RV1_2_RV2_TwoBody(orbit[0], R, V, mjd, ref R1, ref V1);
                R = R1;
            }
            double[] J2000 = { R[0, 0], R[1, 0], R[2, 0] };
            ITRS.J2000_2_Aer_Facility(J2000, mjd, LLA, ref aer);
        }
    }
}
