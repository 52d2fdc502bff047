using System;
using System.Security.Permissions;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// This class is to read and perform computations based on Two Line Element Sets (TLE).
    /// 
    /// LINE 0: TLE Title Line
    /// LINE 1:
    /// Field    Columns  Content                  Example     
    /// ----     -------  -------                  ------------------
    /// TLE0     1        Line Number of Element Data
    /// TLE1     3-7      Satellite Number          25544
    /// TLE2     8        Classification (U=Unclassified)  U
    /// TLE3     10-11    International Designator (Last two digits of launch year)  98
    /// TLE4     12-14    International Designator (Launch number of the year)  067
    /// TLE5     15-17    International Designator (piece of the launch)  A
    /// TLE6     19-20    Epoch Year (Last two digits of year)  04
    /// TLE7     21-32   Epoch Year (Day of the year and fractional portion of the day)  109.56802842
    /// TLE8     34-43   First Time Derivative of the Mean Motion OR daily Orbit decay (/2.0) -.00002182
    /// TLE9     45-52   Second Time Derivative of Mean Motion (/6.0) (decimal point assumed) 00000-0
    /// TLE10    54-61   BSTAR drag term (decimal point assumed) -11606-4
    /// TLE11    63      Ephemeris type (always zero ) 0
    /// TLE12    65-68   Element number 292
    /// TLE13    69      Checksum (mod 10)     7
    /// 
    /// LINE 2:
    /// TLE0     1        Line Number of Element Data
    /// TLE1     3-7      Satellite Number     25544
    /// TLE2     9-16     Inclination (degrees) 51.6355
    /// TLE3     18-25    Right Ascension of Ascending Node RAAN (degrees) 268.8298
    /// TLE4     27-33    Eccentricity (decimal point assumed) 0001387
    /// TLE5     35-42    Argument of Perigee (degrees) 319.2366
    /// TLE6     44-51    Mean Anomaly (degrees) 80.5387
    /// TLE7     53-63    Mean Motion (revs per day) 15.72125958
    /// TLE8     63-68    Revolution Number at Epoch 28291
    /// TLE9     69       Checksum (mod 10) 3
    /// 
    /// </summary>
    
    public class TLE_Orbit : TLE
    {
        #region Properties

        #region Based on Celestial Plane

        /// <summary>
        /// The angle properties here are in radians, converted once in the constructor. The _Degree
        /// properties of TLE give degrees.
        /// </summary>
        public double Inclination
        {
            get { return m_Inclination; }
        }

        public double RAAN
        {
            get { return m_RAAN; }
        }

        public double ArgumentOfPerigee
        {
            get { return m_ArgumentOfPerigee; }
        }

        public double MeanAnomaly
        {
            get { return m_MeanAnomaly; }
        }

        public double MeanMotion_RadPerMin
        {
            get { return m_MeanMotion_RadPerMin; }
        }
        public double MeanMotion_RadPerSec
        {
            get { return m_MeanMotion_RadPerSec; }
        }
        public double Semimajor_Axis_Ae
        {
            get { return m_Semimajor_Axis_Ae; }
        }
        #endregion


        #region Based on NGPP

        public double MeanMotion_Rad_Per_Min_NGPP
        {
            get { return m_MeanMotion_Rad_Per_Min_NGPP; }
        }
        public double MeanMotion_Rad_Per_Sec_NGPP
        {
            get { return m_MeanMotion_Rad_Per_Sec_NGPP; }
        }
        public double Period_Sec_NGPP
        {
            get { return m_Period_Sec_NGPP; }
        }


        /// <summary>
        /// Compute the semiminor axis of ellipse to Earth radii (Ae)
        /// </summary>
        public double Semiminor_Axis_NGPP_Ae
        {
            get { return m_Semiminor_Axis_NGPP_Ae; }
        }

        /// <summary>
        /// Compute the semimajor axis of ellipse to Earth radii (Ae)
        /// </summary>
        public double Semimajor_Axis_NGPP_Ae
        {
            get { return m_Semimajor_Axis_NGPP_Ae; }
        }
        public double Perigee_Altitude_Km_NGPP
        {
            get { return m_Perigee_Altitude_Km_NGPP; }
        }
        public double Apogee_Altitude_Km_NGPP
        {
            get { return m_Apogee_Altitude_Km_NGPP; }

        }

        #endregion

        /// <summary>
        /// Utility property
        /// </summary>
        public string SatName
        {
            get { return m_strLine0 + " #" + SatelliteCatalogNumber_String; }
        }

        #endregion



        #region Fields

        private NoradBase m_NoradModel;

        private double m_Inclination;
        private double m_RAAN;
        private double m_ArgumentOfPerigee;
        private double m_MeanAnomaly;
        private double m_MeanMotion_RadPerMin;
        private double m_MeanMotion_RadPerSec;
        private double m_Semimajor_Axis;
        private double m_Semimajor_Axis_Ae;
        private double m_MeanMotion_Rad_Per_Min_NGPP;
        private double m_MeanMotion_Rad_Per_Sec_NGPP;
        private double m_Period_Sec_NGPP;
        private double m_Semiminor_Axis_NGPP;
        private double m_Semimajor_Axis_NGPP;
        private double m_Semimajor_Axis_NGPP_Ae;
        private double m_Semiminor_Axis_NGPP_Ae;
        private double m_Perigee_Altitude_Km_NGPP;
        private double m_Apogee_Altitude_Km_NGPP;

        #endregion


        #region Constructor

        /// <summary>
        /// TLE_Orbit
        /// </summary>
        /// <param name="strLine0"></param>
        /// <param name="strLine1"></param>
        /// <param name="strLine2"></param>
        public TLE_Orbit( string strLine0, string strLine1, string strLine2 )
            : base( strLine0, strLine1, strLine2 )
        {
            m_Inclination = Inclination_Degree * Mathematical.RadPerDeg;
            m_RAAN = RAAN_Degree * Mathematical.RadPerDeg;
            m_ArgumentOfPerigee = ArgumentOfPerigee_Degree * Mathematical.RadPerDeg;
            m_MeanAnomaly = MeanAnomaly_Degree * Mathematical.RadPerDeg;
            m_NoradModel = null;
            m_Period_Sec_NGPP = -1;

            //-----------Refrence Frame : Original---------

            // Original with TLE::MeanMotion
            m_MeanMotion_RadPerSec = MeanMotion * (2 * Math.PI / 86400);
            // The rad/s value above is revs per day times 2π/86400. For example, 15.72125958
            // rev/day gives about 0.0011433 rad/s, or about 0.0686 rad/min.
            m_MeanMotion_RadPerMin = m_MeanMotion_RadPerSec * 60;

            // This is Kepler's third law, a = (√μ / n)^(2/3), with μ in m³/s², so a is in metres.
            // 0.0011433 rad/s gives about 6.73e6 m, which is about 1.055 Ae.
            m_Semimajor_Axis = Math.Pow(Math.Sqrt(3.986004356e+14) / m_MeanMotion_RadPerSec, 2.0 / 3.0);
            m_Semimajor_Axis_Ae = m_Semimajor_Axis / ConstantsCollection.r_earth;

            //-----------Refrence Frame: NGPP------------
            //Compute Mean Motion: TLE Theory and Notations

            #region Compute Mean Motion

            double e = Eccentricity;
            double i = m_Inclination;

            // These steps follow the SGP4 start-up, which recovers the propagator's mean motion
            // and axis from the element-set mean motion. Both deltas use the axis in Earth radii,
            // not metres.
            double J2Ae2Term = 0.0008119724917875 * (3 * Math.Cos(i) * Math.Cos(i) - 1) / Math.Pow(1 - e * e, 1.5);


            double delta0 = J2Ae2Term / (m_Semimajor_Axis_Ae * m_Semimajor_Axis_Ae);
            // 1.0 / 3 and 134.0 / 81 keep the divisions in floating point; with integer literals
            // they would give 0 and 1. The expression is 1 - δ/3 - δ² - (134/81)δ³.
            double eccentricityTerm = (1 - delta0 * (1.0 / 3 + delta0 * (1 + 134.0 / 81 * delta0)));

            // a1 is in metres and a1Dep is the same axis in Earth radii. The corrected axis below,
            // a1 / (1 - δ1), is turned into Ae by dividing by the radius in metres.
            double a1 = eccentricityTerm * m_Semimajor_Axis;
            double a1Dep = eccentricityTerm * m_Semimajor_Axis_Ae;
            // δ1 drives the corrections below: mean motion n / (1 + δ1) and axis a1 / (1 - δ1).
            // Perigee and apogee altitudes are a(1 ∓ e) - 1 in Ae, scaled to km. For example, a =
            // 1.055 Ae and e = 0.0011554 give a perigee of about 343 km.
            double delta1 = J2Ae2Term / (a1Dep * a1Dep);
            
            //Compute Mean Motion Rad Per Sec (NGPP)
            m_MeanMotion_Rad_Per_Sec_NGPP = m_MeanMotion_RadPerSec / (1 + delta1);
            
            //Compute Mean Motion Rad Per Min (NGPP)
            m_MeanMotion_Rad_Per_Min_NGPP = m_MeanMotion_Rad_Per_Sec_NGPP * 60;

            #endregion End of Compute Mean Motion

            #region Compute Semimajor SemiMinor Perige Apogee


            //Compute semimajor axis of ellipse to Earth radii (Ae)
            m_Semimajor_Axis_NGPP_Ae = a1 / (1 - delta1) / ConstantsCollection.r_earth;

            //Compute semiminor axis of ellipse to Earth radii (Ae)
            m_Semiminor_Axis_NGPP_Ae = m_Semimajor_Axis_NGPP_Ae * Math.Sqrt(1 - e * e);

            //Compute semimajor axis of ellipse (km)
            m_Semimajor_Axis_NGPP = m_Semimajor_Axis_NGPP_Ae * ConstantsCollection.Earth_radius_km;

            //Compute semiminor axis of ellipse (km)
            m_Semiminor_Axis_NGPP = m_Semiminor_Axis_NGPP_Ae * ConstantsCollection.Earth_radius_km;

            //Compute perigee (km = alt-Ae)
            m_Perigee_Altitude_Km_NGPP = ConstantsCollection.Earth_radius_km * (m_Semimajor_Axis_NGPP_Ae * (1.0 - e) - 1.0);

            //Compute apogee (km = alt-Ae)
            m_Apogee_Altitude_Km_NGPP = ConstantsCollection.Earth_radius_km * (m_Semimajor_Axis_NGPP_Ae * (1.0 + e) - 1.0);

            // This guard covers only the period. The model choice below still divides, and a zero
            // motion gives +∞ in double arithmetic, which selects SDP4. Otherwise 2π over rad/min
            // is the period in minutes, times 60 for seconds. A period of 225 minutes or more,
            // which is 6.4 revs per day or fewer, selects the deep-space model.
            if (m_MeanMotion_Rad_Per_Min_NGPP == 0.0)
                m_Period_Sec_NGPP = 0;

            else
                m_Period_Sec_NGPP = Mathematical.Pi2 / m_MeanMotion_Rad_Per_Min_NGPP * 60;

            #endregion

            //-----------------Compute Period-----------

            //Compute Period: Checks time of flight of satellite and determine whether to use
            //the deep space near-earth perturbation theory (SDP4) or near-earth theory (SGP4).
            //Name the class that will be used acccordingly

            if(Mathematical.Pi2 / m_MeanMotion_Rad_Per_Min_NGPP >= 225.0)
            {
                // The model receives this object before the constructor ends, so every field it
                // may read has to be set above this step.
                m_NoradModel = new NoradSDP4( this );
            }

            else
            {
                m_NoradModel = new NoradSGP4( this );
            } 
        }


        #endregion

        #region Methods

        /// <summary>
        /// Compute the mean anomaly (rad) at the given time.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public double Get_MeanAnomaly(DateTime dateTime)
        {
            double t_Plus = T_Plus_From_Epoch(dateTime);
            double T = m_Period_Sec_NGPP;
            // t_Plus and T are both in seconds. C# % keeps the sign of the left side, so a
            // negative sum, as from a time well before the epoch, gives an angle in (-2π, 0].
            double MA = (m_MeanAnomaly + Mathematical.Pi2 * t_Plus / T)%Mathematical.Pi2;
            return MA;
        }


        public double T_Plus_From_Epoch(DateTime dateTime)
        {
            // Epoch_UTCG is rebuilt on each call, and its DateTime is cut to whole milliseconds,
            // so the epoch side of the difference has millisecond granularity.
            TimeSpan a = (dateTime - this.Epoch_UTCG.DateTime);
            return a.TotalSeconds;
        }

        /// <summary>
        /// Compute the orbit position (m) in the ECI system
        /// This will determine which code to use (SDP4 or SGP4).
        /// </summary>
        /// <param name="t_since_epoch_min"></param>
        /// <returns></returns>
        public Earth_Centered_Inertial getPosition(double t_since_epoch_min)
        {

            // The argument is minutes since the epoch. The constructor always sets m_NoradModel to
            // SGP4 or SDP4 before this can run.
            Earth_Centered_Inertial ECIPos = m_NoradModel.getPosition( t_since_epoch_min );
            return ECIPos;
        }

        #endregion
    }
}
