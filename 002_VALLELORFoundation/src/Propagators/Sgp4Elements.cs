using System;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// A class that holds the orbital data consumed by the <see cref="Sgp4Propagator"/>.
    /// This class contains all of the information needed in a Two Line Element (TLE) set,
    /// with the exception of the object name and the TLE's line numbers.
    /// </summary>
    public class Sgp4Elements : ICloneable
    {
        private JulianDate m_epoch;
        private double m_bStar;
        private double m_inclination;
        private double m_raan;
        private double m_eccentricity;
        private double m_argumentOfPerigee;
        private double m_meanAnomaly;
        /// <summary>
        /// Mean motion defaults to 1 rather than zero.
        /// </summary>
        private double m_meanMotion = 1;

        /// <summary>
        /// Gets or sets the specified epoch of the mean elements as a <see cref="JulianDate"/>.
        /// </summary>
        public virtual JulianDate Epoch
        {
            get { return m_epoch; }
            set { m_epoch = value; }
        }

        /// <summary>
        /// Gets or sets the specified epoch of the mean elements as a raw double.
        /// This double adheres to the TLE element delineation so that
        /// an epoch specified as May 21, 2005 5:14:34.6144 would be 05141.21811844.
        /// The behavior of TAI in the year 2056 is undefined, but it is assumed that this will not be an issue.
        /// </summary>
        public virtual double RawEpoch
        {
            get
            {
                // The TLE epoch field is two-digit year times 1000 plus fractional day of year.
                GregorianDate gregorianEpoch = m_epoch.ToGregorianDate();
                int year = gregorianEpoch.Year;
                // Years 2000 onward map to 00–99 by dropping a century, so 2005 becomes 5 and day
                // 141 gives 5141.x, matching the 05141 form.
                if (year >= 2000)
                {
                    year -= 100;
                }

                // Seconds of day over 86400 gives the day fraction; e.g. 18846.6144 seconds adds
                // about 0.2181.
                return (year - 1900) * 1000.0 + gregorianEpoch.DayOfYear + gregorianEpoch.SecondsOfDay / TimeConstants.SecondsPerDay;
            }
            set
            {
                // Two-digit years below 57 are read as 20xx and 57 or above as 19xx, the usual TLE
                // pivot.
                int intValue = (int)(value / 1000);
                int year = 1900 + intValue;
                if (intValue < 57)
                {
                    year += 100;
                }

                // The remainder keeps the fractional day, which the Gregorian constructor takes as
                // day of year.
                double dayOfYear = value - intValue * 1000.0;
                m_epoch = new JulianDate(new GregorianDate(year, dayOfYear));
            }
        }

        /// <summary>
        /// Gets or sets the BStar drag coefficient. BStar has the
        /// same units as 1/earthRadii.
        /// </summary>
        public double BStar
        {
            get { return m_bStar; }
            set { m_bStar = value; }
        }

        /// <summary>
        /// Gets or sets the specified inclination, in radians.
        /// </summary>
        public double Inclination
        {
            get { return m_inclination; }
            set { m_inclination = value; }
        }

        /// <summary>
        /// Gets or sets the specified right ascension of the ascending node (RAAN), in radians.
        /// </summary>
        public double RightAscensionOfAscendingNode
        {
            get { return m_raan; }
            set { m_raan = value; }
        }

        /// <summary>
        /// Gets or sets the specified eccentricity.
        /// </summary>
        public double Eccentricity
        {
            get { return m_eccentricity; }
            set { m_eccentricity = value; }
        }

        /// <summary>
        /// Gets or sets the specified argument of perigee, in radians.
        /// </summary>
        public double ArgumentOfPerigee
        {
            get { return m_argumentOfPerigee; }
            set { m_argumentOfPerigee = value; }
        }

        /// <summary>
        /// Gets or sets the specified mean anomaly, in radians.
        /// </summary>
        public double MeanAnomaly
        {
            get { return m_meanAnomaly; }
            set { m_meanAnomaly = value; }
        }

        /// <summary>
        /// Gets or sets the specified mean motion, in radians per minute.
        /// </summary>
        public double MeanMotion
        {
            get { return m_meanMotion; }
            set { m_meanMotion = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sgp4Elements"/> class.
        /// </summary>
        public Sgp4Elements()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sgp4Elements"/> class.
        /// </summary>
        /// <param name="existingInstance">The instance of <see cref="Sgp4Elements"/> to copy.</param>
        /// <exception cref="ArgumentNullException">existingInstance is null.</exception>
        public Sgp4Elements(Sgp4Elements existingInstance)
        {
            if (existingInstance == null)
            {
                throw new ArgumentNullException("existingInstance");
            }

            m_epoch = existingInstance.m_epoch;
            m_bStar = existingInstance.m_bStar;
            m_inclination = existingInstance.m_inclination;
            m_raan = existingInstance.m_raan;
            m_eccentricity = existingInstance.m_eccentricity;
            m_argumentOfPerigee = existingInstance.m_argumentOfPerigee;
            m_meanAnomaly = existingInstance.m_meanAnomaly;
            m_meanMotion = existingInstance.m_meanMotion;
        }

        #region ICloneable Members

        /// <summary>
        /// The explicit interface member forwards to the typed Clone so overrides in derived
        /// classes are used either way.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Makes a copy of this <see cref="Sgp4Elements"/>.
        /// </summary>
        /// <returns>The value copy created.</returns>
        public virtual Sgp4Elements Clone()
        {
            return new Sgp4Elements(this);
        }

        #endregion
    }
}
