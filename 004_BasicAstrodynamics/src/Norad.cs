using System;
using VALLELOR.Foundation.Propagators;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// The NORAD general perturbations theory for one element set. The theory itself is the
    /// SGP4/SDP4 of the propagators library; this gives its TEME state in metres and m/s.
    /// </summary>
    public abstract class NoradBase
    {
        private readonly double m_EpochMjd;
        private readonly PeltanixSgp4Propagator m_Theory;

        protected NoradBase(TLE_Orbit orbit)
        {
            m_EpochMjd = orbit.Epoch_UTCG.Mjd;
            m_Theory = new PeltanixSgp4Propagator(m_EpochMjd + TimeConstant.JD_MJD_TimeParameter, orbit.BStarDragTerm, orbit.Inclination_Degree,
                orbit.RAAN_Degree, orbit.Eccentricity, orbit.ArgumentOfPerigee_Degree, orbit.MeanAnomaly_Degree, orbit.MeanMotion);
        }

        /// <summary>
        /// Position (m) and velocity (m/s) in TEME at the given minutes since the epoch; index 3
        /// of each vector holds its magnitude.
        /// </summary>
        public Earth_Centered_Inertial getPosition(double t_since_epoch_min)
        {
            double[] r = new double[3], v = new double[3];
            m_Theory.Propagate(t_since_epoch_min, r, v);
            Vector pos = new Vector(4), vel = new Vector(4);
            for (int i = 0; i < 3; i++)
            {
                pos[i] = r[i] * 1000.0;
                vel[i] = v[i] * 1000.0;
            }
            pos[3] = Math.Sqrt(pos[0] * pos[0] + pos[1] * pos[1] + pos[2] * pos[2]);
            vel[3] = Math.Sqrt(vel[0] * vel[0] + vel[1] * vel[1] + vel[2] * vel[2]);
            Time date = new Time(m_EpochMjd + t_since_epoch_min / 1440.0);
            return new Earth_Centered_Inertial(pos, vel, date);
        }
    }

    /// <summary>Near-earth theory (period under 225 minutes).</summary>
    public class NoradSGP4 : NoradBase
    {
        public NoradSGP4(TLE_Orbit orbit) : base(orbit) { }
    }

    /// <summary>Deep-space theory (period of 225 minutes or more).</summary>
    public class NoradSDP4 : NoradBase
    {
        public NoradSDP4(TLE_Orbit orbit) : base(orbit) { }
    }
}
