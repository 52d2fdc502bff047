using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;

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
    public class TLE
    {
        #region Fields

        /// <summary>
        /// Line0 is the title, and Line1 and Line2 are the data lines. Initialize slices them at
        /// fixed 0-based columns and reads up to column 67, so shorter data lines make Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        protected string m_strLine0;
        protected string m_strLine1;
        protected string m_strLine2;

        /// <summary>
        /// Hashtable of Field data (keys from TLE.Field enumeration)
        /// </summary>
        protected Hashtable m_Field;

        /// <summary>
        /// Cache of TLE data that might be needed for extended iterations
        /// </summary>
        protected Hashtable m_Cache;

        #endregion

        #region Private Constant

        // Line 0
        /// <summary>
        /// Category "TLE_TLES Data"
        /// </summary>
        private const string CatTleData = "TLE_TLES Data";

        /// <summary>
        /// Category "Elements_String"
        /// </summary>
        private const string CatElements_String = "Elements_String";

        /// <summary>
        /// Category "Elements_Computer"
        /// </summary>
        private const string CatElements_Computer = "Elements_Computer";

        #endregion

        #region Protected Fields

        // Pre-parsed TLE data
        protected Int32 m_NoradNumber_Int32;
        protected double m_MeanMotionDt1;
        protected double m_MeanMotionDt2;
        protected double m_BStarDragTerm;
        protected int m_ElementNumber;
        protected double m_Inclination_Degree;
        protected double m_RAAN_Degree;
        protected double m_Eccentricity;
        protected double m_ArgumentOfPerigee_Degree;
        protected double m_MeanAnomaly_Degree;
        protected double m_MeanMotion;
        protected int m_RevolutionNumberAtEpoch;

        #endregion

        #region Constructors

        /// <summary>
        /// TLE
        /// </summary>
        /// <param name="strLine0">The name of satellite</param>
        /// <param name="strLine1">The first line code</param>
        /// <param name="strLine2">The second line code</param>
        public TLE( string strLine0, string strLine1, string strLine2 )
        {
            m_strLine0 = strLine0;
            m_strLine1 = strLine1;
            m_strLine2 = strLine2;
            Initialize();
        }

        /// <summary>
        /// TLE
        /// </summary>
        /// <param name="Kepler_TLE">Kepler_TLE[0]: mjd;
        ///                          Kepler_TLE[1]: B* Drag Term
        /// </param>
        public TLE( double[] Kepler_TLE )
        {
            // These lines are placeholders: Line1 and Line2 are rebuilt below and only the title
            // is kept. Kepler_TLE must hold ten entries: [0] epoch as MJD, [1] first derivative,
            // [2] second derivative, [3] B*, [4] inclination, [5] RAAN, [6] eccentricity, [7]
            // argument of perigee, [8] mean anomaly, [9] mean motion in revs per day.
            m_strLine0 = "0 EGS(AJISAI)";
            m_strLine1 = "1 00000U 00000A   20361.94042972 -.00000107  00000-0 -67385-4 0  9997";
            m_strLine2 = "2 00000  50.0071 171.8168 0011554 133.3478  35.3678 12.44493275231702";

            // Fixed text around the computed fields. It sets catalog number and designator,
            // ephemeris type 0, element number 0 and revolution number 0, and puts 0 in the
            // checksum column of both lines.
            String field_1 = "1 00000U 00000A   ";
            String field_11 = " 0  0000";
            String field_2 = "2 00000";
            String field_23 = "000000";

            //***********JD[0]************
            // Rounded to the eight decimals printed, so a fraction that rounds up carries into
            // the next day.
            double JD_t0 = Math.Round(Kepler_TLE[0], 8);
            // Time(double) takes an MJD. An MJD day starts at midnight, so its fractional part is
            // the time of day and becomes the fraction after the day of year.
            Time t0 = new Time(JD_t0);
            double epoch_one = Mathematical.Mod(JD_t0, 1);
            // The year is written as two digits after taking off 2000, so the epoch must fall in
            // 2000 to 2099 to keep two characters. DayOfYear counts Jan 1 as 1, which Epoch_UTCG
            // undoes with day - 1.
            int Year2Two = t0.DateTime.Year - 2000;
            int dayofyear = t0.DateTime.DayOfYear;
            // The fraction is printed without a leading zero, so 0.94042972 becomes ".94042972"
            // and the field is 2 + 3 + 9 = 14 characters.
            string JD = 
                string.Format("{0:D2}", Year2Two)       + 
                string.Format("{0:D3}", dayofyear)      +
                string.Format(CultureInfo.InvariantCulture, "{0:.00000000}", epoch_one)     ;

            //***********MMD1************
            m_MeanMotionDt1 = Kepler_TLE[1];
            // The "." format drops the integer zero. -0.00000107 prints as "-.00000107" (10
            // characters), and a positive value prints as 9 characters, padded with a leading
            // blank so column 33 always holds the sign. A magnitude of 1 or more lengthens the
            // text and shifts every later column.
            string dt1_1 = string.Format(CultureInfo.InvariantCulture, "{0:.00000000}", m_MeanMotionDt1);
            for (; dt1_1.Length < 10; dt1_1 = " " + dt1_1)
            {
                // do nothing
            }

            //*********MMD2***********

            m_MeanMotionDt2 = Kepler_TLE[2];
            // Writes exponent form: five mantissa digits with an assumed leading decimal point,
            // then a one-digit signed exponent. Magnitudes at or below 1e-10 are written as
            // "00000-0".
            string dt2_str = "00000-0";
            if (Math.Abs(m_MeanMotionDt2) > 1e-10)
            {
                int index = 0;
                // The first loop raises the magnitude to at least 0.1 and counts the exponent. The
                // second loop only adds digits until five stand before the point, without changing
                // the exponent. The exponent is never positive, and an index of -10 would print
                // three characters and break the 8-column width.
                while (Math.Abs(m_MeanMotionDt2) < 0.1)
                {
                    m_MeanMotionDt2 *= 10;
                    index--;
                }
                while (Math.Abs(m_MeanMotionDt2) < 10000)
                {
                    m_MeanMotionDt2 *= 10;
                }
                dt2_str = string.Format(CultureInfo.InvariantCulture, "{0:F0}", m_MeanMotionDt2) + string.Format(CultureInfo.InvariantCulture, "{0:D1}", index);
            }

            // "00000-0" is 7 characters, so padding gives " 00000-0" with a blank sign column.
            for (; dt2_str.Length < 8; dt2_str = " " + dt2_str)
            {
                // do nothing
            }

            //*********ESTIMATE B*************
            m_BStarDragTerm = Kepler_TLE[3];
            string b_star_str = "00000-0";
            if (Math.Abs(m_BStarDragTerm) > 1e-10)
            {
                int index = 0;
                // Example: B* = -0.000067385 reaches -0.67385 with index -4, then -67385, and is
                // written as "-67385-4".
                while (Math.Abs(m_BStarDragTerm) < 0.1)
                {
                    m_BStarDragTerm *= 10;
                    index--;
                }
                while (Math.Abs(m_BStarDragTerm) < 10000)
                {
                    m_BStarDragTerm *= 10;
                }
                b_star_str = string.Format(CultureInfo.InvariantCulture, "{0:F0}", m_BStarDragTerm) + string.Format(CultureInfo.InvariantCulture, "{0:D1}", index);

            }
            for (; b_star_str.Length < 8; b_star_str = " " + b_star_str)
            {
                // do nothing
            }

            //***********I************
            m_Inclination_Degree = Kepler_TLE[4];
            // F4 keeps an angle within 8 columns only from -99.9999 to 999.9999. The RAAN,
            // argument of perigee and mean anomaly fields below follow the same rule.
            string i_str = string.Format(CultureInfo.InvariantCulture, "{0:F4}", m_Inclination_Degree);
            for (; i_str.Length < 8; i_str = " " + i_str)
            {
                // do nothing
            }

            //***********RAAN***************
            m_RAAN_Degree = Kepler_TLE[5];
            string raan_str = string.Format(CultureInfo.InvariantCulture, "{0:F4}", m_RAAN_Degree);
            for (; raan_str.Length < 8; raan_str = " " + raan_str)
            {
                // do nothing
            }


            //**********Eccentricity ECC******************
            m_Eccentricity = Kepler_TLE[6];
            // Len 7
            string ecc_str = string.Format("{0:D7}", Convert.ToInt32(m_Eccentricity*1e7));

            //********AOP*********
            m_ArgumentOfPerigee_Degree = Kepler_TLE[7];
            string aop_str = string.Format(CultureInfo.InvariantCulture, "{0:F4}", m_ArgumentOfPerigee_Degree);
            for (; aop_str.Length < 8; aop_str = " " + aop_str)
            {
                // do nothing
            }        

            //*******************MA******************
            m_MeanAnomaly_Degree = Kepler_TLE[8];
            string ma_str = string.Format(CultureInfo.InvariantCulture, "{0:F4}", m_MeanAnomaly_Degree);
            for (; ma_str.Length < 8; ma_str = " " + ma_str)
            {
                // do nothing
            }        
            //**********************MM********
            m_MeanMotion = Kepler_TLE[9];
            // F8 fills the 11 columns only up to 99.99999999 revs per day.
            string mm_str = string.Format(CultureInfo.InvariantCulture, "{0:F8}", m_MeanMotion);
            for (; mm_str.Length < 11; mm_str = " " + mm_str)
            {
                // do nothing
            }

            // Resulting 0-based columns: epoch 18-31, first derivative 33-42, second derivative
            // 44-51, B* 53-60, ephemeris type 62, element number 64-67, checksum 68. These match
            // the constants Initialize reads.
            m_strLine1 = 
                field_1 + 
                JD + " "+
                dt1_1+ " " +      // dt1 10
                dt2_str + " " +   // dt2 8
                b_star_str +      // B_star 8
                field_11;
            // Resulting columns: inclination 8-15, RAAN 17-24, eccentricity 26-32, argument of
            // perigee 34-41, mean anomaly 43-50, mean motion 52-62, revolution number 63-67,
            // checksum 68.
            m_strLine2 =
                field_2 + " " +
                i_str + " " +     // i 8
                raan_str + " " +  // raan 8
                ecc_str + " " +   // ecc 7
                aop_str + " " +   // aop 8
                ma_str + " " +    // ma 8
                mm_str +          // mm 11
                field_23;


            // This must stay last. It reparses every value from the built lines, replacing the
            // fields the exponent loops scaled in place, so the stored numbers carry only the
            // precision printed into the text.
            Initialize();
        }

        /// <summary>
        /// The initialize method allows you to determine what data we expose 
        /// to the PropertyGrid, this is how we hide fields we don't want to show.
        /// </summary>
        private void Initialize()
        {
            m_Field = new Hashtable();
            m_Cache = new Hashtable();

            // EXPOSED FIELDS (Pre-Parsed TLE Data that will show up in you PropertyGrid's "TLE" section).
            m_Field[Field.SatelliteCatalogNumber] = m_strLine1.Substring( SCN_Col, SCN_Len ); // SATELLITE CATALOG NUMBER (NORAD NUMBER) 
            // ID_Len is 2 + 3 + 3, so columns 9 to 16 give year, launch number and piece as one
            // string.
            m_Field[Field.InternationalDesignator] = m_strLine1.Substring( ID_Col, ID_Len );
            m_Field[Field.ElementSetEpochYear] = m_strLine1.Substring( ESEY_Col, ESEY_Len );
            m_Field[Field.ElementSetEpochDay] = m_strLine1.Substring( ESED_Col, ESED_Len );

            // Mean Motion Dt1: the sign column gives the prefix, the digits after it follow
            if (m_strLine1[MMD1_Col] == '-')
            {
                // Column 33 holds the sign: '-' gives "-0" and anything else gives "0". The digits
                // after it start with the assumed decimal point, so "-.00002182" becomes
                // "-0.00002182".
                m_Field[Field.MeanMotionDt1] = "-0";
            }
            else
            {
                m_Field[Field.MeanMotionDt1] = "0";
            }
            m_Field[Field.MeanMotionDt1] = (String)m_Field[Field.MeanMotionDt1] + m_strLine1.Substring(MMD1_Col + 1, MMD1_Len); //MMD1_Len 10
             
            m_Field[Field.MeanMotionDt2] = ExpToDecimal(m_strLine1.Substring(MMD2_Col, MMD2_Len));
            m_Field[Field.BStarDragTerm] = ExpToDecimal(m_strLine1.Substring(BSDT_Col, BSDT_Len));
            m_Field[Field.ElementNumber] = m_strLine1.Substring(EN_Col, EN_Len).TrimStart();
            m_Field[Field.Inclination] = m_strLine2.Substring(I_Col, I_Len).TrimStart();
            m_Field[Field.RAAN] = m_strLine2.Substring(RAAN_Col, RAAN_Len).TrimStart();
            // The decimal point is assumed, so "0001387" becomes "0.0001387".
            m_Field[Field.Eccentricity] = "0." + m_strLine2.Substring(Ecc_Col, Ecc_Len); // ECCENTRICITY
            m_Field[Field.ArgumentOfPerigee] = m_strLine2.Substring(AOP_Col, AOP_Len).TrimStart();// ARGUMENT OF PERIGEE
            m_Field[Field.MeanAnomaly] = m_strLine2.Substring(MA_Col, MA_Len).TrimStart();
            m_Field[Field.MeanMotion] = m_strLine2.Substring(MM_Col, MM_Len).TrimStart();
            m_Field[Field.RevolutionNumberAtEpoch] = m_strLine2.Substring(RNAE_Col, RNAE_Len).TrimStart();

            // Pre-Parsed Data (Uh, we need this all for the math we need to perform, when we first start up we will parse the raw 
            // data that is in these two 70 character lines).
            m_NoradNumber_Int32 = Convert.ToInt32(getField(Field.SatelliteCatalogNumber));
            m_MeanMotionDt1 = Convert.ToDouble(getField(Field.MeanMotionDt1), CultureInfo.InvariantCulture);
            m_MeanMotionDt2 = Convert.ToDouble(getField(Field.MeanMotionDt2), CultureInfo.InvariantCulture);
            m_BStarDragTerm = Convert.ToDouble(getField(Field.BStarDragTerm), CultureInfo.InvariantCulture);
            m_ElementNumber = Convert.ToInt32(getField(Field.ElementNumber));
            m_Inclination_Degree = Convert.ToDouble(getField(Field.Inclination), CultureInfo.InvariantCulture);
            m_RAAN_Degree = Convert.ToDouble(getField(Field.RAAN), CultureInfo.InvariantCulture);
            m_Eccentricity = Convert.ToDouble(getField(Field.Eccentricity), CultureInfo.InvariantCulture);
            m_ArgumentOfPerigee_Degree = Convert.ToDouble(getField(Field.ArgumentOfPerigee), CultureInfo.InvariantCulture);
            m_MeanAnomaly_Degree = Convert.ToDouble(getField(Field.MeanAnomaly), CultureInfo.InvariantCulture);
            m_MeanMotion = Convert.ToDouble(getField(Field.MeanMotion), CultureInfo.InvariantCulture);
            m_RevolutionNumberAtEpoch = Convert.ToInt32(getField(Field.RevolutionNumberAtEpoch));
        }
        #endregion

        #region Properties

        /// <summary>
        /// TLE Line 0
        /// </summary>
        [CategoryAttribute( CatTleData )]
        public string Line0     { get { return m_strLine0; } }

        /// <summary>
        /// TLE Line 1
        /// </summary>
        [CategoryAttribute( CatTleData )]
        public string Line1     { get { return m_strLine1; } }

        /// <summary>
        /// TLE Line 2
        /// </summary>
        [CategoryAttribute( CatTleData )]
        public string Line2
        {
            get { return m_strLine2; }
        }

        #region Display Elements in String format

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.SatelliteCatalogNumber)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string SatelliteCatalogNumber_String
        {
            get { return getField( Field.SatelliteCatalogNumber ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.InternationalDesignator)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string InternationalDesignator_String
        {
            get { return getField( Field.InternationalDesignator ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.ElementSetEpoch)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string Epoch_String
        {
            // Joins the raw year and day text, for example "04" + "109.56802842". Initialize
            // stores no ElementSetEpoch entry of its own.
            get { return getField( Field.ElementSetEpochYear ).ToString() + getField( Field.ElementSetEpochDay ).ToString(); }
        }


        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.MeanMotionDt1)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string MeanMotionDt1_String
        {
            get { return getField( Field.MeanMotionDt1 ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.MeanMotionDt2)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string MeanMotionDt2_String
        {
            get { return getField( Field.MeanMotionDt2 ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.BStarDragTerm)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string BStarDragTerm_String
        {
            get { return getField( Field.BStarDragTerm ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.ElementNumber)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string ElementNumber_String
        {
            get { return getField( Field.ElementNumber ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.Inclination)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string Inclination_String
        {
            get { return getField( Field.Inclination ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.RAAN);
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string RAAN_String
        {
            get { return getField( Field.RAAN ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.Eccentricity)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string Eccentricity_String
        {
            get { return getField( Field.Eccentricity ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.ArgumentOfPerigee)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string ArgumentOfPerigee_String
        {
            get { return getField( Field.ArgumentOfPerigee ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.MeanAnomaly)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string MeanAnomaly_String
        {
            get { return getField( Field.MeanAnomaly ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.MeanMotion)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string MeanMotion_String
        {
            get { return getField( Field.MeanMotion ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.RevolutionNumberAtEpoch)
        /// </summary>
        [CategoryAttribute( CatElements_String )]
        public string RevolutionNumberAtEpoch_String
        {
            get { return getField( Field.RevolutionNumberAtEpoch ); }
        }

        #endregion


        #region Display Elements in Computer format

        /// <summary>
        /// Utility property
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public int NoradNumber_Int32
        {
            get { return Convert.ToInt32( getField( Field.SatelliteCatalogNumber ) ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.MeanMotionDt1)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double MeanMotionDt1
        {
            get { return Convert.ToDouble( getField( Field.MeanMotionDt1 ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility propertry of TLE_Orbit.getField(Field.MeanMotionDt2)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double MeanMotionDt2
        {
            get { return Convert.ToDouble( getField( Field.MeanMotionDt2 ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.BStarDragTerm)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double BStarDragTerm
        {
            get { return Convert.ToDouble( getField( Field.BStarDragTerm ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.ElementNumber)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public int ElementNumber
        {
            get { return Convert.ToInt32( getField( Field.ElementNumber ) ); }
        }

        /// <summary>
        /// Utility property C.f. getField(Field.Inclination)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double Inclination_Degree
        {
            get { return Convert.ToDouble( getField( Field.Inclination ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.RAAN)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double RAAN_Degree
        {
            get { return Convert.ToDouble( getField( Field.RAAN ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.Eccentricity)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double Eccentricity
        {
            get { return Convert.ToDouble( getField( Field.Eccentricity ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.ArgumentOfPerigee)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double ArgumentOfPerigee_Degree
        {
            get { return Convert.ToDouble( getField( Field.ArgumentOfPerigee ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.MeanAnomaly)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double MeanAnomaly_Degree
        {
            get { return Convert.ToDouble( getField( Field.MeanAnomaly ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.MeanMotion)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public double MeanMotion
        {
            get { return Convert.ToDouble( getField( Field.MeanMotion ), CultureInfo.InvariantCulture ); }
        }

        /// <summary>
        /// Utility property of TLE_Orbit.getField(Field.RevolutionNumberAtEpoch)
        /// </summary>
        [CategoryAttribute( CatElements_Computer )]
        public int RevolutionNumberAtEpoch
        {
            get { return Convert.ToInt32( getField( Field.RevolutionNumberAtEpoch ) ); }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Utility method that retrieves a TLE parameter
        /// </summary>
        /// <param name="fld">Field enumeration value</param>
        /// <returns>TLE Field value</returns>
        protected string getField( Field fld )
        {
            // A key that Initialize did not fill, such as Field.ElementSetEpoch, returns null from
            // the Hashtable, and ToString then throws NullReferenceException.
            return m_Field[fld].ToString();
        }

        /// <summary>
        /// Return a converted time/probability value from exponential to simple decimal
        /// </summary>
        /// <param name="str">STR.</param>
        /// <returns>System.String.</returns>
        protected static string ExpToDecimal( string str )
        {
            // Expects 8 characters: [0] a sign or blank, [1..5] five mantissa digits behind an
            // assumed decimal point, [6..7] a signed exponent digit. Example: "-11606-4" becomes
            // "-0.11606e-4", is parsed as -0.000011606 and is returned as "-0.00001160600000".
            int mantissa_start = 0;
            int mantissa_length = 1;

            int power_start = mantissa_start + mantissa_length;
            int power_length = 5;

            int exponentSign_start = power_start + power_length;
            int exponentSign_length = 2;

            String mantissa = str.Substring(mantissa_start, mantissa_length);
            String power = str.Substring(power_start, power_length);

            String exponent = str.Substring(exponentSign_start, exponentSign_length);

            // double.Parse accepts the leading blank of an unsigned field. The "f14" output keeps
            // every mantissa digit down to the exponent -9.
            return (double.Parse(mantissa + "0." + power + "e" + exponent, CultureInfo.InvariantCulture)).ToString("f14", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The check sum method reads each number in a TLE line, and ignores 
        /// all spaces, letters, and signs except the negative ( - ) sign that has
        /// a value of one.
        /// </summary>
        /// <param name="str">STR.</param>
        /// <returns>System.Int32 - the check sum value.</returns>
        public static int CheckSum( string str )
        {
            // we only check the 68 digits of data that we are unsure of (the 69th 
            // should be our check sum digit).
            int len = str.Length - 1;

            //total is the total sum we come up with 
            int total = 0;

            //loop for i < 68, and then examine the digit in i (we look at all
            //digits up to but not including the last digit..
            for (int i = 0; i < len; i++)
            {
                //the character at position i in string str
                char character = str[i];

                //if it's a digit...
                if (char.IsDigit(character))
                    // add on the value
                    total += character - '0';
                else if (character == '-')
                    // (for each negative sign, we add a value of 1)
                    total++;
            }
            // spit out the value (we divide by 10 since we only need the
            // ones digit, and not the whole value.
            return total % 10;
        }

        #endregion

        // CONSTANTS
        /// <summary>
        /// Fixed length of Data lines
        /// </summary>
        private const int TLE_LEN_LINE_DATA = 69;
        /// <summary>
        /// Fixed length of Name lines
        /// </summary>
        private const int TLE_LEN_LINE_NAME = 22;

        // FIELDS
        /// <summary>
        /// Satellite Catalog Number
        /// </summary>
        private const int SCN_Col = 2;    // Satellite Catalog Number starts in Column 3
        private const int SCN_Len = 5;    // Satellite Catalog Number is 5 digits long
        /// <summary>
        /// INTERNATIONAL DESIGNATOR (Last two digits of launch year)
        /// INTERNATIONAL DESIGNATOR (Launch number of the year)
        /// INTERNATIONAL DESIGNATOR (Piece of the launch)
        /// </summary>
        private const int IDLY_Col = 9;// INTERNATIONAL DESIGNATOR (Last two digits of launch year)
        private const int IDLY_Len = 2; // IDLY length 2
        private const int Id_LN_Col = 11;// INTERNATIONAL DESIGNATOR (Launch number of the year)
        private const int IDLN_Len = 3;  // IDLN_Len 3
        private const int Id_LP_Col = 14; // INTERNATIONAL DESIGNATOR (Piece of the launch)
        private const int IDLP_Len = 3;   // IDLP length 3

        private const int ID_Col = IDLY_Col; // INTERNATIONAL DESIGNATOR
        private const int ID_Len = IDLY_Len + IDLN_Len + IDLP_Len; // SAME WITH IDLY_Len + IDLN_Len + IDLP_Len

        /// <summary>
        /// Element Set Epoch Year
        /// Element Set Epoch Day
        /// </summary>
        private const int ESEY_Col = 18;// Element Set Epoch Year (Last two digits of year)
        private const int ESEY_Len = 2; // ESEY_Len
        private const int ESED_Col = 20;// Element Set Epoch Day (Day of the year and fractional portion of the day) are 12 digits long
        private const int ESED_Len = 12;// ESED_Len 12.

        /// <summary>
        /// First Time Derivative of the Mean Motion OR daily Orbit decay (/2.0)
        /// </summary>
        private const int MMD1_Col = 33; // 1) First Time Derivative of the Mean Motion OR daily Orbit decay (/2.0) starts in Column 34
        /// <summary>
        /// MMD1_Col is the sign column. Initialize reads the sign there and takes the 10 characters
        /// from MMD1_Col + 1.
        /// </summary>
        private const int MMD1_Len = 10; //     First Time Derivative of the Mean Motion OR daily Orbit decay (/2.0) are 10 digits long
        /// <summary>
        /// Second Time Derivative of Mean Motion (/6.0) (decimal point assumed)
        /// </summary>
        private const int MMD2_Col = 44; // 2) Second Time Derivative of Mean Motion (/6.0) (decimal point assumed) starts in Column 45
        private const int MMD2_Len = 8;  //    Second Time Derivative of Mean Motion (/6.0) (decimal point assumed) are 8 digits long
        /// <summary>
        /// BSTAR drag term (decimal point assumed)
        /// </summary>
        private const int BSDT_Col = 53; // 3) BSTAR drag term (decimal point assumed) starts in Column 54
        private const int BSDT_Len = 8;  //    BSTAR drag term (decimal point assumed) are 8 digits long

        /// <summary>
        /// Ephemeris type (always zero )
        /// </summary>
        private const int EST_Col = 62; // 4) Ephemeris type (always zero ) starts in Column 63
        private const int EST_Len = 1;  //    Ephemeris type (always zero ) are 1 digits long
 
        /// <summary>
        /// Element number
        /// </summary>
        private const int EN_Col = 64; // 5) Element number is in Column 65
        /// <summary>
        /// The built line 1 has " 000" in columns 64-67, which TrimStart turns into "000".
        /// </summary>
        private const int EN_Len = 4;  //    Element number are 4 digits long

        /// <summary>
        /// Inclination (degrees)
        /// </summary>
        private const int I_Col = 8; // 1) Inclination (degrees) starts in Column 9
        private const int I_Len = 8; //    Inclination (degrees) are 8  digits long
        /// <summary>
        /// Right Ascension of Ascending Node RAAN (degrees)  
        /// </summary>
        private const int RAAN_Col = 17; // 2) Right Ascension of Ascending Node RAAn (degrees) starts in Column 18
        private const int RAAN_Len = 8;  //    Right Ascension of Ascending Node RAAn (degrees) are 8  digits long
        /// <summary>
        /// Eccentricity (decimal point assumed)
        /// </summary>
        private const int Ecc_Col = 26; // 3) Eccentricity (decimal point assumed) starts in Column 27
        private const int Ecc_Len = 7;  //    Eccentricity (decimal point assumed) are 7  digits long
        /// <summary>
        /// Argument of Perigee (degrees)
        /// </summary>
        private const int AOP_Col = 34; // 4) Argument of Perigee (degrees) starts in Column 35
        private const int AOP_Len = 8;  //    Argument of Perigee (degrees) are 8  digits long
        /// <summary>
        /// Mean Anomaly (degrees)
        /// </summary>
        private const int MA_Col = 43;  // 5) Mean Anomaly (degrees) starts in Column 44
        private const int MA_Len = 8;   //    Mean Anomaly (degrees) are 8 digits long
        /// <summary>
        /// Mean Motion (revs per day)
        /// </summary>
        private const int MM_Col = 52;  // 6) Mean Motion (revs per day) starts in Column 53
        private const int MM_Len = 11;  //    Mean Motion (revs per day) are 11 digits long
        /// <summary>
        /// Revolution Number at Epoch.
        /// </summary>
        private const int RNAE_Col = 63; // 7) Revolution Number at Epoch starts in Column 64
        /// <summary>
        /// Columns 63-67, leaving column 68 for the checksum digit.
        /// </summary>
        private const int RNAE_Len = 5;  //    Revolution Number at Epoch are 5 digits long

        #region Public Structs

        /// <summary>
        /// These are the fields in a valid TLE string, plus the ElementSetEpoch field,
        /// which is actually the combination of ElementSetEpochYear and ElementSetEpochDay,
        /// used to simplify access to that data.
        /// </summary>
        public enum Field
        {
            SatelliteCatalogNumber,
            InternationalDesignator,
            /// <summary>
            /// Has no entry in m_Field; Epoch_String and Epoch_UTCG build the epoch from the year
            /// and day entries.
            /// </summary>
            ElementSetEpoch,
            ElementSetEpochYear,
            ElementSetEpochDay,
            MeanMotionDt1,
            MeanMotionDt2,
            BStarDragTerm,
            ElementNumber,
            Inclination,
            RAAN,
            Eccentricity,
            ArgumentOfPerigee,
            MeanAnomaly,
            MeanMotion,
            RevolutionNumberAtEpoch
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Epoch in UTCG format
        /// </summary>
        public Time Epoch_UTCG
        {
            get
            {
                int year = (int)Convert.ToDouble(getField(Field.ElementSetEpochYear), CultureInfo.InvariantCulture);
                double day = Convert.ToDouble(getField(Field.ElementSetEpochDay), CultureInfo.InvariantCulture);

                // TLE epoch's year can ignore the the century associated with the two digits.
                // calcs from 1957-2056.
                if (year < 57)
                    year += 2000;
                else year += 1900;

                DateTime epoch_datetime = new DateTime(year, 1, 1);
                double mjd = Time.DateTime2ModifiedJulianDate(epoch_datetime);
                // The day of year is 1-based with a fraction, so the epoch is Jan 1 0h plus day -
                // 1. For example, day 109.56802842 of 2004 is 108.56802842 days after 2004 Jan 1
                // 0h. A new Time is built on every get.
                return new Time(mjd + day - 1);
            }
        }
        #endregion
    }
}
