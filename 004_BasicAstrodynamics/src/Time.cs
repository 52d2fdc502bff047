/*
 * Holds one instant in four forms: DateTime, Julian date, modified Julian date and a packed
 * decimal integer. The Julian date is the hub. Each constructor and setter takes one form, reaches
 * the Julian date, and derives the other forms from it through the static conversions.
 * JulianDate2YMD splits a Julian date into seven integers, and both the DateTime and the packed
 * integer are built from those. Static helpers also move between Julian and modified Julian dates
 * and shift UTC to TT through a table, and instance methods give day offsets from fixed epochs and
 * sidereal angles.
 */
using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// Measurement of Time
    /// </summary>
    //              Jan 1 00h 1900                      Jan 1 00h 2000
    //              |-----------------------------------|
    //              |                                   |
    //              |--------------------+--------------|
    //              |                    |              |
    //              |   FromJan1_00h_1900|              |
    //              |------------------->|              |     
    //              |                    |              |
    //              |                    | FromJan1_12h_2000
    //              |                    |------------->|
    //

    #region Time
    public class Time
    {

        #region Fields

        /// <summary>
        /// The four fields hold one instant in four forms. Each constructor and each property
        /// setter fills all four.
        /// </summary>
        private DateTime _dateTime;
        private double   _mjd;
        private double   _jd;
        /// <summary>
        /// Packed decimal form laid out by YMD2DateTime_Int64 and read back by DateTime_Int642YMD.
        /// </summary>
        private long     _dataTime_Int64;

        #endregion

        #region Constructor

        /// <summary>
        /// The Julian date is computed first because both JulianDate2DateTime and
        /// JulianDate2DateTime_Int64 start from it. The DateTime keeps milliseconds only, while the
        /// packed form keeps microseconds.
        /// </summary>
        public Time( double mjd )
        {
            _mjd   = mjd;
            _jd    = _mjd + TimeConstant.JD_MJD_TimeParameter;
            _dateTime = JulianDate2DateTime( _jd );
            _dataTime_Int64 = JulianDate2DateTime_Int64( _jd );
        }

        public Time( DateTime dt )
        {
            _dateTime = dt;
            // Millisecond * 1000 hands microseconds to the seven-argument overload. DateTime ticks
            // finer than one millisecond are dropped from the Julian date.
            _jd = YMD2JulianDate( dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond * 1000 );
            _mjd       = _jd - TimeConstant.JD_MJD_TimeParameter;
            _dataTime_Int64 = JulianDate2DateTime_Int64( _jd );
        }

        public Time( long dataTime_Int64 )
        {
            _dataTime_Int64 = dataTime_Int64;
            // The packed value is unpacked into calendar parts first, so its year digits are read
            // as 2000 plus two digits.
            _jd = DateTime_Int642JulianDate(dataTime_Int64);
            _mjd = _jd - TimeConstant.JD_MJD_TimeParameter;
            _dateTime = JulianDate2DateTime(_jd);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Each setter stores its own form and rebuilds the other three in the same order as the
        /// matching constructor.
        /// </summary>
        public DateTime   DateTime   
        {
            get { return _dateTime; }
            set
            {
                _dateTime = value;
                _jd = DateTime2JulianDate( value );
                _mjd = _jd - TimeConstant.JD_MJD_TimeParameter;
                _dataTime_Int64 = JulianDate2DateTime_Int64( _jd );
            }
        }
        
        public double Mjd         
        {
            get { return _mjd; }
            set
            {
                _mjd = value;
                _jd = _mjd + TimeConstant.JD_MJD_TimeParameter;
                _dateTime = JulianDate2DateTime( _jd );
                _dataTime_Int64 = JulianDate2DateTime_Int64( _jd );
            }
        }
        
        public double JD
        {
            get { return _jd; }
            set
            {
                _jd = value;
                _mjd = _jd - TimeConstant.JD_MJD_TimeParameter;
                _dateTime = JulianDate2DateTime( _jd );
                _dataTime_Int64 = JulianDate2DateTime_Int64( _jd );
            }
        }

        public long DateTime_Time64
        {
            get { return _dataTime_Int64; }
            set
            {
                _dataTime_Int64 = value;
                _jd = DateTime_Int642JulianDate( value );
                _mjd = _jd - TimeConstant.JD_MJD_TimeParameter;
                _dateTime = JulianDate2DateTime( _jd );
            }

        }

        #endregion


        #region Static Function       

        #region Standards

        /// <summary>
        /// Get Julian Day value from year, month, day
        /// </summary>
        /// <param name="year" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <param name="month" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <param name="day" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <returns>
        ///     <para>a double</para>
        /// </returns>
        public static double YMD2JulianDate( int year, int month, int day )
        {
            // All terms before 1721013.5 use integer division, so each is truncated. The result is
            // the Julian date at 0h of the given day. Example for 2000-01-01: 734000 - 3500 + 30 +
            // 1 + 1721013.5 = 2451544.5.
            double jd  = 367 * year
                - 7 * (year + (month + 9)/12) / 4
                + 275 * month / 9
                + day  + 1721013.5;
            return jd;
        }

        /// <summary>
        /// Get Julian Day value from year, month, day and time of day
        /// </summary>
        /// <param name="year" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <param name="month" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <param name="day" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <param name="hour" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <param name="min" type="int">
        ///     <para>an "int" object</para>
        /// </param>
        /// <param name="sec" type="double">
        ///     <para>a "double" object</para>
        /// </param>
        /// <returns>
        ///     <para>a double</para>
        /// </returns>
        public static double YMD2JulianDate( int year, int month, int day, int hour, int min, double sec )
        {
            // Adds the time of day as a fraction of a day. The d suffix forces double division, so
            // 6 h adds 0.25.
            return YMD2JulianDate( year, month, day ) + hour / 24d + min / 1440d + sec / 86400d;
        }

        public static double YMD2JulianDate( int year, int month, int day, int hour, int min, int sec, int miu_sec )
        {
            // Converts microseconds to seconds so the six-argument overload sees one fractional
            // second value.
            double newSec = sec + miu_sec / 1e6;
            return YMD2JulianDate( year, month, day, hour, min, newSec );
        }

        public static double DateTime2JulianDate( DateTime datetime )
        {
            return YMD2JulianDate( datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond * 1000 );
        }

        public static double DateTime_Int642JulianDate(long datetime_int64)
        {
            int[] ymd = DateTime_Int642YMD(datetime_int64);
            return YMD2JulianDate(ymd[0], ymd[1], ymd[2], ymd[3], ymd[4], ymd[5], ymd[6]);
        }

        /// <summary>
        /// Get the year, month and day from the Julian Day value 
        /// </summary>
        /// <param name="jd" type="double">
        ///     <para>a "double" object</para>
        /// </param>
        /// <returns>
        ///     <para>an "int[]" object</para>
        /// </returns>
        public static int[] JulianDate2YMD( double jd )
        {
            int year, month, day, hour, min, sec, miu_sec;
            int i, j, k, l, n;
            double obj_time_in_secs;
            // Adding 0.5 moves the day boundary from noon to midnight. j becomes the civil day
            // number and d becomes the fraction since midnight.
            obj_time_in_secs = jd + 0.5;
            j = (int)obj_time_in_secs;
            double d = obj_time_in_secs - j;
            // 864e8 is the number of microseconds in a day. If rounding reaches a full day, the
            // carry moves into the next day, so the time never reads 24:00.
            long i_miu_sec = (long)Math.Round(d * 864e8);
            if (i_miu_sec == 86400000000L)
            {
                j++;
                i_miu_sec = 0;
            }

            // Peels microseconds, seconds, minutes and hours off the microsecond count in turn.
            // The remaining quotient is always below 24, because the count is below one day.
            miu_sec = (int)(i_miu_sec % 1000000);
            i_miu_sec /= 1000000;
            sec = (int)(i_miu_sec % 60);
            i_miu_sec /= 60;

            min = (int)(i_miu_sec % 60);
            i_miu_sec /= 60;

            hour = (int)(i_miu_sec % 24);

            // Integer-only conversion from day number to Gregorian date. Trace for j = 2451545: l
            // = 2520114, n = 68, l = 36465, i = 99, l = 337, k = 11, day = 1, l = 1, month = 1,
            // year = 1900 + 99 + 1 = 2000.
            l = j + 68569;
            n = 4 * l / 146097;
            l = l - (146097 * n + 3) / 4;
            i = 4000 * (l + 1) / 1461001;
            l = l - 1461 * i / 4 + 31;
            k = 80 * l / 2447;
            day = l - 2447 * k / 80;
            l = k / 11;
            month = k + 2 - 12 * l;
            year = 100 * (n - 49) + i + l;
            return new int[] { year, month, day, hour, min, sec, miu_sec };
        }

        public static DateTime JulianDate2DateTime( double jd )
        {
            int[] ymd = JulianDate2YMD( jd );
            // Integer division turns microseconds into milliseconds, so sub-millisecond parts are
            // truncated, not rounded.
            return new DateTime( ymd[0], ymd[1], ymd[2], ymd[3], ymd[4], ymd[5], ymd[6]/1000 );
        }

        public static Int64 JulianDate2DateTime_Int64(double jd)
        {
            int[] ymd = JulianDate2YMD(jd);
            // Uses the same rounded parts as the DateTime form, so both derived forms agree to the
            // millisecond.
            Int64 yyyymmddhhmmssssss = YMD2DateTime_Int64(ymd[0], ymd[1], ymd[2], ymd[3], ymd[4], ymd[5], ymd[6]);
            return yyyymmddhhmmssssss;
        }

        #endregion

        #region Related Operation

        /// <summary>
        /// Get modified Julian date
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public static double YMD2ModifiedJulianDate( int year, int month, int day )
        {
            return YMD2JulianDate( year, month, day ) - TimeConstant.JD_MJD_TimeParameter;
        }

        public static double YMD2ModifiedJulianDate( int year, int month, int day, int hour, int min, double sec )
        {
            return YMD2JulianDate( year, month, day, hour, min, sec ) - TimeConstant.JD_MJD_TimeParameter;
        }

        public static double YMD2ModifiedJulianDate( int year, int month, int day, int hour, int min, int sec, int miu_sec )
        {
            return YMD2JulianDate( year, month, day, hour, min, sec, miu_sec ) - TimeConstant.JD_MJD_TimeParameter;
        }

        public static double DateTime2ModifiedJulianDate( DateTime dt )
        {
            return DateTime2JulianDate( dt ) - TimeConstant.JD_MJD_TimeParameter;
        }

        public static double DateTime_Int642MJD(long dt)
        {
            return DateTime_Int642JulianDate(dt) - TimeConstant.JD_MJD_TimeParameter;
        }

        public static int[] ModifiedJulianDate2YMD( double mjd )
        {
            return JulianDate2YMD( mjd + TimeConstant.JD_MJD_TimeParameter );
        }

        public static DateTime ModifiedJulianDate2DateTime( double mjd )
        {
            return JulianDate2DateTime( mjd + TimeConstant.JD_MJD_TimeParameter );
        }

        public static Int64 ModifiedJulianDate2DateTime_Int64(double mjd)
        {
            return JulianDate2DateTime_Int64(mjd + TimeConstant.JD_MJD_TimeParameter);
        }

        #endregion

        #region own methods besides the standards

        /// <summary>
        /// Packs decimal digits as YY MM DD hh mm ss uuuuuu, with the year stored as year - 2000.
        /// Example: 2020-12-26 22:34:13.5 gives 20 12 26 22 34 13 500000, that is
        /// 201226223413500000.
        /// </summary>
        public static Int64 YMD2DateTime_Int64(int year, int month, int day, int hour, int min, int sec, int miu_sec)
        {
            Int64 miu = miu_sec;
            Int64 Sec = sec * 1000000; ;
            Int64 Min = min * 100000000L;
            Int64 Hour = hour * 10000000000;
            Int64 Day = day * 1000000000000;
            Int64 Month = month * 100000000000000;
            Int64 Year = (year-2000) * 10000000000000000;
            Int64 datetime= Year + Month + Day + Hour + Min + Sec + miu;
            return datetime;
        }

        public static int[] DateTime_Int642YMD(long datetime_int64)
        {

            // Unpacks in reverse order of YMD2DateTime_Int64: six microsecond digits first, then
            // two digits each for second, minute, hour, day and month.
            Int64 miu_sec = datetime_int64 % 1000000;
            datetime_int64 /= 1000000;

            Int64 sec = datetime_int64 % 100;
            datetime_int64 /= 100;

            Int64 min = datetime_int64 % 100;
            datetime_int64 /= 100;

            Int64 hour = datetime_int64 % 100;
            datetime_int64 /= 100;

            Int64 day = datetime_int64 % 100;
            datetime_int64 /= 100;

            Int64 Month = datetime_int64 % 100;
            datetime_int64 /= 100;

            // Only the last two year digits are kept, so the year always comes back in 2000 to
            // 2099.
            Int64 year = datetime_int64 % 100 + 2000;
            return new int[] { (int)year, (int)Month, (int)day, (int)hour, (int)min, (int)sec, (int)miu_sec };
        }


        public static double UTC2TT_Mjd(double Mjd_UTC)
        {
            int n = 0;
            double Mjd_TT;
            // Scans every row and keeps the last one whose column 3 is not after the input MJD. If
            // no row qualifies, row 0 is used.
            for (int i = 0; i < TimeConstant.TAI_UTC.GetLength(0); i++)
            {
                if (Mjd_UTC >= TimeConstant.TAI_UTC[i, 3]) n = i;
            }
            // Column 4 is added as seconds, together with 32.184 s, then divided by 86400 to
            // convert to days before adding to the MJD.
            Mjd_TT = Mjd_UTC + (TimeConstant.TAI_UTC[n, 4] + 32.184) / 86400d;
            return Mjd_TT;
        }

        #endregion

        #endregion

        #region Operations

        public double FromJan1_00h_1900()
        {
            // Returns the elapsed days, fractional, from the fixed Julian date 2415020.5 to this
            // instant.
            return _jd - 2415020.5;
        }

        public double FromJan1_12h_1900()
        {
            return _jd - TimeConstant.Jan1_12h_1900;
        }

        public double FromJan0_12h_1900()
        {
            return _jd - TimeConstant.Jan0_12h_1900;
        }

        /// <summary>
        /// J2000.0 is defined as 12:00 TT on January 01, 2000, which corresponds to a Julian date
        /// 2,451,545.0 TT and 2,451,544.9992570 UT1
        /// </summary>
        /// <returns></returns>
        public double FromJan1_12h_2000()
        {
            return _jd - TimeConstant.Jan1_12h_2000;
        }

        #region Based on Earth Rotation

        public double GMST()
        {
            // Passes the modified Julian date, not the Julian date, to TimeAngle.GMST_Germany.
            return TimeAngle.GMST_Germany( _mjd );
        }

        public double LMST( double Longitude_Rad )
        {
            // Adds the longitude, then corrects by one turn at most in each direction. Example:
            // GMST 6.0 plus longitude 0.5 gives 6.5, which becomes about 0.217 rad.
            double LMST = GMST() + Longitude_Rad;
            if (LMST > Mathematical.Pi2)
                LMST -= Mathematical.Pi2;
            if (LMST < 0)
                LMST += Mathematical.Pi2;
            return LMST;
        }

        #endregion

        #endregion

    }
    #endregion
}
