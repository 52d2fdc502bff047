using System;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Represents the Earth Orientation Parameters for a specific date. This is a
    /// immutable type.
    /// </summary>
    public class EarthOrientationParametersData : IEquatable<EarthOrientationParametersData>
    {
        /// <summary>
        /// The date is always held in TAI, whatever standard the caller passed in, so every stored
        /// entry in a parameter list compares and subtracts in one time standard.
        /// </summary>
        readonly JulianDate                  m_date;

        /// <summary>
        /// Seconds from the date as given to the same instant in TAI: day difference times seconds
        /// per day plus the seconds-of-day difference. Two entries with different values straddle a
        /// TAI-UTC step, which is how the interpolation code spots a leap second.
        /// </summary>
        readonly double                      m_secondsDifference;
        // In radians
        readonly double                      m_poleWanderX;
        // In radians
        readonly double                      m_poleWanderY;
        // In seconds
        readonly double                      m_ut1MinusUtc;

        /// <summary>
        /// In milliseconds, unlike the other fields here.
        /// </summary>
        readonly double                      m_lengthOfDay;
        // In radians
        readonly double                      m_deltaPsi;
        // In radians
        readonly double                      m_deltaEpsilon;
        /// <summary>
        /// TAI minus UTC in seconds; it stays zero when the four-value constructor is used.
        /// </summary>
        readonly double                      m_leapSeconds;
        // In radians
        readonly double                      m_celestialPoleX;
        // In radians
        readonly double                      m_celestialPoleY;


        /// <summary>
        /// Gets the date for which these parameters are valid.
        /// </summary>
        /// <value>
        /// The date for which these parameters are valid.
        /// </value>
        public JulianDate Date
        {
            get { return m_date; }
        }

        /// <summary>
        /// Gets the seconds difference from 2000-1-1T11:58:55.816 UTC and this date in
        /// the time standard in which it was provided.  The seconds include fractional seconds.
        /// </summary>
        /// <value>
        /// The difference, in seconds, from 2000-1-1T11:58:55.816 UTC to <see cref="Date"/> in
        /// the time standard in which it was provided.
        /// </value>
        public double SecondsDifference
        {
            get { return m_secondsDifference; }
        }

        /// <summary>
        /// Gets the x coordinate of the pole wander.  That is, the angle, in radians,
        /// about the Greenwich meridian.  Its absolute value is less
        /// than 0.0000001, or 0.07  arcsecond.
        /// </summary>
        /// <value>
        /// The x coordinate of the pole wander.  That is, the angle, in
        /// radians, about the Greenwich meridian.  Its absolute value is less
        /// than 0.0000001, or 0.07  arcsecond.
        /// </value>
        public double PoleWanderX
        {
            get { return m_poleWanderX; }
        }

        /// <summary>
        /// Gets the y coordinate of the pole wander.  That is, the angle, in radians,
        /// about the 90 degree west meridian.  Its absolute value is less
        /// than 0.0000001, or 0.07  arcsecond.
        /// </summary>
        /// <value>
        /// The y coordinate of the pole wander.  That is, the angle, in
        /// radians, about the 90 degree west meridian.  Its absolute value is less
        /// than 0.0000001, or 0.07  arcsecond.
        /// </value>
        public double PoleWanderY
        {
            get { return m_poleWanderY; }
        }

        /// <summary>
        /// Gets the difference between UT1 and UTC.  Its absolute value is
        /// less than 0.9 seconds.
        /// </summary>
        /// <value>
        /// The difference between UT1 and UTC.  Its absolute value is
        /// less than 0.9 seconds.
        /// </value>
        public double Ut1MinusUtc
        {
            get { return m_ut1MinusUtc; }
        }

        /// <summary>
        /// Gets the excess duration of the length of day in
        /// milliseconds.  Its absolute value is less than 20 milliseconds.
        /// </summary>
        /// <value>
        /// The excess duration of the length of day in
        /// milliseconds.  Its absolute value is less than 20 milliseconds.
        /// </value>
        public double LengthOfDayCorrection
        {
            get { return m_lengthOfDay; }
        }

        /// <summary>
        /// Gets the correction to the cip's delta_psi - a_i value in radians.
        /// </summary>
        /// <value>
        /// The correction to the cip's delta_psi - a_i value in radians.
        /// </value>
        public double DeltaPsiCorrection
        {
            get { return m_deltaPsi; }
        }

        /// <summary>
        /// Gets the correction to the cip's delta_epsilon - a_i value in radians.
        /// </summary>
        /// <value>
        /// The correction to the cip's delta_epsilon - a_i value in radians.
        /// </value>
        public double DeltaEpsilonCorrection
        {
            get { return m_deltaEpsilon; }
        }

        /// <summary>
        /// Gets the difference between TAI and UTC in seconds.
        /// </summary>
        /// <value>
        /// The difference between TAI and UTC in seconds.
        /// </value>
        public double TaiOffsetFromUtc
        {
            get { return m_leapSeconds; }
        }

        /// <summary>
        /// Gets the celestial pole offset to the x axis, in radians.
        /// </summary>
        /// <value>
        /// The celestial pole offset to the x axis, in radians.
        /// </value>
        public double CelestialPoleOffsetX
        {
            get { return m_celestialPoleX; }
        }

        /// <summary>
        /// Gets the celestial pole offset to the y axis, in radians.
        /// </summary>
        /// <value>
        /// The celestial pole offset to the y axis, in radians.
        /// </value>
        public double CelestialPoleOffsetY
        {
            get { return m_celestialPoleY; }
        }

        /// <summary>
        /// Only builds a search key for the binary search. The date is taken as already converted,
        /// and every other field is left at zero.
        /// </summary>
        internal EarthOrientationParametersData(JulianDate date)
        {
            m_date = date;
        }

        /// <summary>
        /// Initializes a new instance of the EarthOrientationParametersData class
        /// from only the values required in the previous version of STK's finals data
        /// format.
        /// </summary>
        /// <param name="date">
        /// The date for which the parameters are valid.
        /// </param>
        /// <param name="poleWanderX">
        /// The x coordinate of the pole wander.  That is, the angle, in radians,
        /// about the Greenwich meridian.  Its absolute value is less than 1.2 arcseconds.
        /// </param>
        /// <param name="poleWanderY">
        /// The y coordinate of the pole wander.  That is, the angle, in radians,
        /// about the 90 degree west meridian.  Its absolute value is less than 1.2 arcseconds.
        /// </param>
        /// <param name="ut1MinusUtc">
        /// The difference between UT1 and UTC, in seconds.   Its absolute value is
        /// less than 0.9 seconds.
        /// </param>
        /// <remarks>
        /// <para>
        /// Since these parameters are typically collected from published sources,
        /// some fields may not be available immediately.  When such parameters are
        /// needed, they must always be provided.  Length of day (LOD), pole wander Y,
        /// pole wander X, and UT1 minus UTC are typically available immediately, but
        /// some times are not up-to-date. In contrast, celestial pole offsets, TAI minus UTC,
        /// length of day correction, delta psi, and delta epsilon are typically available late.
        /// </para>
        /// </remarks>
        public EarthOrientationParametersData(JulianDate date, double poleWanderX, double poleWanderY, double ut1MinusUtc)
        {
            // The conversion must run first, because the next line measures how far it moved the
            // date.
            m_date = date.ToTimeStandard(TimeStandard.InternationalAtomicTime);
            // Worked example: a UTC date with TAI-UTC of 37 s converts to the same day with
            // seconds of day 37 larger, giving 37. A date already in TAI gives 0.
            m_secondsDifference = (m_date.Day - date.Day) * TimeConstants.SecondsPerDay + (m_date.SecondsOfDay - date.SecondsOfDay);
            m_poleWanderX = poleWanderX;
            m_poleWanderY = poleWanderY;
            m_ut1MinusUtc = ut1MinusUtc;
        }

        /// <summary>
        /// Initializes a new instance of the EarthOrientationParametersData class.
        /// </summary>
        /// <param name="date">
        /// The date for which the parameters are valid.
        /// </param>
        /// <param name="poleWanderX">
        /// The x coordinate of the pole wander.  That is, the angle, in radians, about the
        /// Greenwich meridian.  This value is typically available immediately.
        /// </param>
        /// <param name="poleWanderY">
        /// The y coordinate of the pole wander.  That is, the angle, in radians, about the 90
        /// degree west meridian.  This value is typically available immediately.
        /// </param>
        /// <param name="ut1MinusUtc">
        /// The difference between UT1 and UTC, in seconds.  This value is typically available immediately.
        /// </param>
        /// <param name="lengthOfDay">
        /// The excess duration of the length of day in milliseconds.  This value is typically available immediately.
        /// </param>
        /// <param name="dPsi">
        /// The correction to the CIP's Delta Psi.  This value is typically available late.
        /// </param>
        /// <param name="dEpsilon">
        /// The correction to the CIP's Delta Epsilon.  This value is typically available late.
        /// </param>
        /// <param name="celestialPoleOffsetX">
        /// The correction to the X axis of the task dependent model.  This value is typically available late.
        /// </param>
        /// <param name="celestialPoleOffsetY">
        /// The correction to the Y axis of the task dependent model.  This value is typically available late.
        /// </param>
        /// <param name="taiOffsetToUtc">
        /// The difference between TAI and UTC.  This value is typically available late.
        /// </param>
        public EarthOrientationParametersData(JulianDate date,
            double poleWanderX, double poleWanderY, double ut1MinusUtc,
            double lengthOfDay, double dPsi, double dEpsilon, double celestialPoleOffsetX, double celestialPoleOffsetY,
            double taiOffsetToUtc) :
            this(date, poleWanderX, poleWanderY, ut1MinusUtc)
        {
            // The other four values are already set by the chained constructor; these
            // late-arriving fields stay zero unless passed here.
            m_lengthOfDay = lengthOfDay;
            m_deltaPsi = dPsi;
            m_deltaEpsilon = dEpsilon;
            m_celestialPoleX = celestialPoleOffsetX;
            m_celestialPoleY = celestialPoleOffsetY;
            m_leapSeconds = taiOffsetToUtc;
        }

        ///<summary>
        /// Determines whether the specified EarthOrientationParametersData is equal to this
        /// EarthOrientationParametersData.
        ///</summary>
        ///
        ///<param name="other">The EarthOrientationParametersData to compare with this EarthOrientationParametersData.</param>
        ///
        ///<returns>
        /// True if the specified EarthOrientationParametersData is equal to this EarthOrientationParametersData
        /// instance, false if it is not.
        ///</returns>
        public bool Equals(EarthOrientationParametersData other)
        {
            if (other != null)
            {
                // Only the date and the three always-present values take part, so two entries
                // differing only in the late fields compare equal. GetHashCode uses the same four
                // fields and must keep matching this set.
                return Date.IsIdentical(other.Date) &&
                       PoleWanderX == other.PoleWanderX &&
                       PoleWanderY == other.PoleWanderY &&
                       Ut1MinusUtc == other.Ut1MinusUtc;
                // The other fields are not important
            }

            return false;
        }

        ///<summary>
        /// Determines whether the specified object is equal to the EarthOrientationParametersData.
        ///</summary>
        ///
        ///<param name="obj">The object to compare with this EarthOrientationParametersData.</param>
        ///
        ///<returns>
        /// True if the specified object is equal to this EarthOrientationParametersData
        /// instance, false if it is not.
        ///</returns>
        public override bool Equals(Object obj)
        {
            EarthOrientationParametersData eopData = obj as EarthOrientationParametersData;
            return eopData != null && Equals(eopData);
        }

        /// <summary>
        /// Equality operator for EarthOrientationParametersData.
        /// </summary>
        /// <param name="left">First value</param>
        /// <param name="right">Second value</param>
        public static bool operator ==(EarthOrientationParametersData left, EarthOrientationParametersData right)
        {
            // Handles a null left side here, so Equals is never called on a null reference.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Inequality operator for EarthOrientationParametersData.
        /// </summary>
        /// <param name="left">First value</param>
        /// <param name="right">Second value</param>
        public static bool operator !=(EarthOrientationParametersData left, EarthOrientationParametersData right)
        {
            if (ReferenceEquals(left, null))
            {
                return !ReferenceEquals(right, null);
            }

            return !left.Equals(right);
        }

        /// <summary>
        /// Gets a hash code for this instance of EarthOrientationParametersData.
        /// </summary>
        /// <returns>
        /// 32-bit signed hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            // HashCodes from fields that don't matter are left out.
            return m_date.GetHashCode() ^ m_poleWanderX.GetHashCode() ^ m_poleWanderY.GetHashCode() ^ m_ut1MinusUtc.GetHashCode();
        }
    }
}
