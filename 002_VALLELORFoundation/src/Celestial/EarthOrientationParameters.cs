using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Provides access to, and interpolation of, the Earth orientation parameters
    /// (EOP) collected from U.S. Naval Observatory and the U.S. Naval
    /// Oceanography Command or the International Earth Rotation Service sources.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Values from the EOP data are linearly interpolated.
    /// This class is reentrant and thread-safe for multiple readers,
    /// however it is not safe for a reader and a writer simultaneously accessing the
    /// sequence.  Changing the data while another simultaneous calculation is
    /// occurring may lead to data corruption or undefined behavior in the library.
    /// </para>
    /// </remarks>
    /// <seealso cref="EarthOrientationParametersData" />
    public class EarthOrientationParameters : IEquatableDefinition
    {
        /// <summary>
        /// Zero means not yet computed. The hash is computed once and kept, so later changes to the
        /// list do not update it.
        /// </summary>
        private int m_hashCode;
        /// <summary>
        /// Lookups binary search this list by date, so it must be in ascending TAI date order.
        /// Neither constructor sorts it; the caller must supply the order.
        /// </summary>
        private readonly List<EarthOrientationParametersData> m_data;

        /// <summary>
        /// Gets the collection of Earth orientation parameter data contained in this
        /// object.
        /// </summary>
        /// <value>
        /// The collection of Earth orientation parameter data contained in this
        /// object.
        /// </value>
        public ReadOnlyCollection<EarthOrientationParametersData> Data
        {
            get { return m_data.AsReadOnly(); }
        }

        /// <summary>
        /// One cached index per thread, shared by all instances, so readers on different threads do
        /// not disturb each other's cache. It can point into a different instance's list, which is
        /// why each use is bounds-checked first.
        /// </summary>
        [ThreadStatic]
        static int ts_lastIndex;
        private static readonly IComparer<EarthOrientationParametersData> s_compareDataTai;

        static EarthOrientationParameters()
        {
            // Must be assigned before registering conversions, since those conversions can call
            // back into lookups that use the comparer.
            s_compareDataTai = new CompareDataTai();

            // By default, set-up UT1-UTC conversions to use these parameters.
            UseForTimeStandardConversions(false);
        }

        /// <summary>
        /// Initializes a new instance of the EarthOrientationParameters class.
        /// </summary>
        public EarthOrientationParameters()
        {
            m_data = new List<EarthOrientationParametersData>();
        }

        /// <summary>
        /// Initializes a new instance of the EarthOrientationParameters class.
        /// </summary>
        public EarthOrientationParameters(IEnumerable<EarthOrientationParametersData> data)
        {
            // Takes a copy of the sequence, so later changes to the source do not affect this
            // instance.
            m_data = new List<EarthOrientationParametersData>(data);
        }

        #region IEquatableDefinition

        ///<summary>
        /// Determines whether the specified object specifies the same definition as this
        /// object.
        ///</summary>
        ///
        ///<param name="other">The object to compare with this object.</param>
        ///
        ///<returns>
        ///True if the specified object specifies the same definition as this
        ///instance, false if it is not.
        ///</returns>
        public bool IsSameDefinition(Object other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            EarthOrientationParameters eop = other as EarthOrientationParameters;
            // Two distinct instances match only when both are empty; non-empty lists are the same
            // definition only by reference.
            return eop != null && m_data.Count == 0 && eop.m_data.Count == 0;
        }

        /// <summary>
        /// Gets a hash code based on the definition of this
        /// object. Objects determined to be equal using the IsSameDefinition or
        /// IsIdentical method must return the same value for this method.
        /// </summary>
        /// <returns>
        /// 32-bit signed hash code based on the definition of this object.
        /// </returns>
        public int GetDefinitionHashCode()
        {
            if (m_hashCode == 0)
            {
                if (m_data.Count == 0)
                {
                    m_hashCode = 937153862;
                }
                else
                {
                    // Combines with the list reference's own hash, in line with IsSameDefinition
                    // treating non-empty lists as equal only by reference.
                    m_hashCode = VALLELOR.Foundation.Infrastructure.HashCode.Combine(937153862, m_data.GetHashCode());
                }
            }
            return m_hashCode;
        }

        #endregion

        /// <summary>
        /// Computes the difference between UT1 and UTC.  Its absolute value is
        /// less than 0.9 seconds.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the difference between UT1 and UTC.
        /// </param>
        /// <returns>
        /// The difference between UT1 and UTC.  Its absolute value is
        /// less than 0.9 seconds.
        /// </returns>
        public double ComputeUt1MinusUtc(JulianDate date)
        {
            int beforeIndex;
            int afterIndex;
            // Turns date into TAI in place, and the interpolation below relies on that.
            FindIndicesForDate(ref date, out beforeIndex, out afterIndex);

            // When afterIndex is past the end, the date was exactly on an entry or outside the
            // table, so there is no pair to interpolate.
            if (afterIndex < m_data.Count)
            {
                double before = m_data[beforeIndex].Ut1MinusUtc;
                double after = m_data[afterIndex].Ut1MinusUtc;

                double difference = after - before;
                // A jump of more than half a second between neighbours is taken as a leap second
                // inside the interval, not real UT1 drift.
                if (difference > 0.5 || difference < -0.5)
                {
                    if (m_data[beforeIndex].SecondsDifference != m_data[afterIndex].SecondsDifference)
                    {
                        // If the date is exactly the later entry, its own value is returned so
                        // that the leap-second shift below is not applied.
                        JulianDate afterDate = m_data[afterIndex].Date; // cache to improve speed.
                        if (afterDate.Equals(date))
                        {
                            return m_data[afterIndex].Ut1MinusUtc;
                        }
                        // Shifts the later value back by the leap step so the line runs through
                        // continuous values. For example, -0.6 before and +0.4 after with
                        // SecondsDifference 36 and 37 gives an after of -0.6 and no false
                        // one-second ramp.
                        after -= (m_data[afterIndex].SecondsDifference - m_data[beforeIndex].SecondsDifference);
                    }
                }

                return Interpolate(m_data[beforeIndex], before, m_data[afterIndex], after, date);
            }

            if (beforeIndex < m_data.Count)
            {
                if (m_data[beforeIndex].Date.IsIdentical(date))
                {
                    return m_data[beforeIndex].Ut1MinusUtc;
                }
            }

            // Outside the table, and not exactly on its last entry, the result is zero, not an
            // extrapolation.
            return 0.0;
        }

        /// <summary>
        /// Computes the difference between TAI and UTC.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the difference between TAI and UTC.
        /// </param>
        /// <returns>
        /// The difference between TAI and UTC at the specified date.
        /// </returns>
        public double ComputeTaiMinusUtc(JulianDate date)
        {
            int beforeIndex;
            int afterIndex;
            FindIndicesForDate(ref date, out beforeIndex, out afterIndex);
            // Takes the value stepwise from the earlier entry, with no interpolation. An empty
            // list makes this index fail.
            return m_data[beforeIndex].TaiOffsetFromUtc;
        }

        /// <summary>
        /// Computes the current pole wander, namely the x and y angles about the
        /// Greenwich and 90 degree west meridians, respectively.  Its absolute
        /// value is less than 0.0000001, or 0.07  arcseconds.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the pole wander.
        /// </param>
        /// <returns>
        /// The x and y angles, in radians, about the Greenwich and 90 degree west
        /// meridians, respectively.  Its absolute value is less than 0.0000001, or
        /// 0.07  arcseconds.
        /// </returns>
        public Rectangular ComputePoleWander(JulianDate date)
        {
            int beforeIndex;
            int afterIndex;
            FindIndicesForDate(ref date, out beforeIndex, out afterIndex);

            double x;
            double y;
            if (afterIndex < m_data.Count)
            {
                // X and Y are interpolated separately with the same weight, because both come from
                // the same pair of entries.
                x = Interpolate(m_data[beforeIndex], m_data[beforeIndex].PoleWanderX, m_data[afterIndex], m_data[afterIndex].PoleWanderX, date);
                y = Interpolate(m_data[beforeIndex], m_data[beforeIndex].PoleWanderY, m_data[afterIndex], m_data[afterIndex].PoleWanderY, date);
            }
            else if (beforeIndex < m_data.Count && m_data[beforeIndex].Date.IsIdentical(date))
            {
                x = m_data[beforeIndex].PoleWanderX;
                y = m_data[beforeIndex].PoleWanderY;
            }
            else
            {
                // With no data at this date the pole wander is zero.
                x = 0.0;
                y = 0.0;
            }

            return new Rectangular(x, y);
        }

        /// <summary>
        /// Computes the offset of the poles for the current task's model.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the offset.
        /// </param>
        /// <returns>
        /// The x and y offsets, in radians, for the current task's model.
        /// </returns>
        public Rectangular ComputeCelestialPoleOffset(JulianDate date)
        {
            int beforeIndex;
            int afterIndex;
            FindIndicesForDate(ref date, out beforeIndex, out afterIndex);

            double x;
            double y;
            if (afterIndex < m_data.Count)
            {
                x = Interpolate(m_data[beforeIndex], m_data[beforeIndex].CelestialPoleOffsetX, m_data[afterIndex], m_data[afterIndex].CelestialPoleOffsetX, date);
                y = Interpolate(m_data[beforeIndex], m_data[beforeIndex].CelestialPoleOffsetY, m_data[afterIndex], m_data[afterIndex].CelestialPoleOffsetY, date);
            }
            else if (beforeIndex < m_data.Count && m_data[beforeIndex].Date.IsIdentical(date))
            {
                x = m_data[beforeIndex].CelestialPoleOffsetX;
                y = m_data[beforeIndex].CelestialPoleOffsetY;
            }
            else
            {
                x = 0.0;
                y = 0.0;
            }

            return new Rectangular(x, y);
        }

        /// <summary>
        /// Computes the excess duration of the length of day in
        /// milliseconds.  Its absolute value is less than 20 milliseconds.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the length of day correction.
        /// </param>
        /// <returns>
        /// The excess duration of the length of day in
        /// milliseconds.  Its absolute value is less than 20 milliseconds.
        /// </returns>
        public double ComputeLengthOfDayCorrection(JulianDate date)
        {
            int beforeIndex;
            int afterIndex;
            FindIndicesForDate(ref date, out beforeIndex, out afterIndex);

            if (afterIndex < m_data.Count)
            {
                double before = m_data[beforeIndex].LengthOfDayCorrection;
                double after = m_data[afterIndex].LengthOfDayCorrection;

                double difference = after - before;
                // Uses the same half-unit leap test as UT1-UTC even though these values are in
                // milliseconds or radians, so keep that in mind before changing the threshold in
                // only one place.
                if (difference > 0.5 || difference < -0.5)
                {
                    if (m_data[beforeIndex].SecondsDifference != m_data[afterIndex].SecondsDifference)
                    {
                        after -= (m_data[afterIndex].SecondsDifference - m_data[beforeIndex].SecondsDifference);
                    }
                }

                return Interpolate(m_data[beforeIndex], before, m_data[afterIndex], after, date);
            }

            if (beforeIndex < m_data.Count)
            {
                if (m_data[beforeIndex].Date.IsIdentical(date))
                {
                    return m_data[beforeIndex].LengthOfDayCorrection;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Computes the correction to the celestial intermediate pole's - delta psi value in
        /// radians.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the delta psi correction.
        /// </param>
        /// <returns>
        /// The correction to the celestial intermediate pole's - delta psi value in
        /// radians.
        /// </returns>
        public double ComputeDeltaPsiCorrection(JulianDate date)
        {
            int beforeIndex;
            int afterIndex;
            FindIndicesForDate(ref date, out beforeIndex, out afterIndex);

            if (afterIndex < m_data.Count)
            {
                double before = m_data[beforeIndex].DeltaPsiCorrection;
                double after = m_data[afterIndex].DeltaPsiCorrection;

                double difference = after - before;
                if (difference > 0.5 || difference < -0.5)
                {
                    if (m_data[beforeIndex].SecondsDifference != m_data[afterIndex].SecondsDifference)
                    {
                        after -= (m_data[afterIndex].SecondsDifference - m_data[beforeIndex].SecondsDifference);
                    }
                }

                return Interpolate(m_data[beforeIndex], before, m_data[afterIndex], after, date);
            }

            if (beforeIndex < m_data.Count)
            {
                if (m_data[beforeIndex].Date.IsIdentical(date))
                {
                    return m_data[beforeIndex].DeltaPsiCorrection;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Computes the correction to the celestial intermediate pole's - delta epsilon 
        /// value in radians.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the delta epsilon correction.
        /// </param>
        /// <returns>
        /// The correction to the celestial intermediate pole's - delta epsilon 
        /// value in radians.
        /// </returns>
        public double ComputeDeltaEpsilonCorrection(JulianDate date)
        {
            int beforeIndex;
            int afterIndex;
            FindIndicesForDate(ref date, out beforeIndex, out afterIndex);

            if (afterIndex < m_data.Count)
            {
                double before = m_data[beforeIndex].DeltaEpsilonCorrection;
                double after = m_data[afterIndex].DeltaEpsilonCorrection;

                double difference = after - before;
                if (difference > 0.5 || difference < -0.5)
                {
                    if (m_data[beforeIndex].SecondsDifference != m_data[afterIndex].SecondsDifference)
                    {
                        after -= (m_data[afterIndex].SecondsDifference - m_data[beforeIndex].SecondsDifference);
                    }
                }

                return Interpolate(m_data[beforeIndex], before, m_data[afterIndex], after, date);
            }

            if (beforeIndex < m_data.Count)
            {
                if (m_data[beforeIndex].Date.IsIdentical(date))
                {
                    return m_data[beforeIndex].DeltaEpsilonCorrection;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Computes all of the Earth orientation parameters for a specified time.
        /// </summary>
        /// <param name="date">
        ///  The date at which to retrieve the data.
        /// </param>
        /// <returns>
        /// All of the Earth orientation parameters for a specified time.
        /// </returns>
        public EarthOrientationParametersData ComputeEopData(JulianDate date)
        {
            // Each component does its own index search, and each one resets the per-thread cache
            // the next one starts from.
            Rectangular poleWander = ComputePoleWander(date);
            Rectangular celestialPoleOffset = ComputeCelestialPoleOffset(date);

            return new EarthOrientationParametersData(date,
                poleWander.X,
                poleWander.Y,
                ComputeUt1MinusUtc(date),
                ComputeLengthOfDayCorrection(date),
                ComputeDeltaPsiCorrection(date),
                ComputeDeltaEpsilonCorrection(date),
                celestialPoleOffset.X,
                celestialPoleOffset.Y,
                ComputeTaiMinusUtc(date));
        }

        /// <summary>
        /// Sets before and after to bracketing indices. after equals before when the date exactly
        /// matches an entry, and after equals Count when the date is past the end. date is passed
        /// by ref so callers get the TAI instant.
        /// </summary>
        private void FindIndicesForDate(ref JulianDate date, out Int32 before, out Int32 after)
        {
            // Performance is improved when the same TimeStandard on all dates.
            // TAI is chosen as the standard in which the stored dates are kept.
            if (!ReferenceEquals(date.Standard, TimeStandard.InternationalAtomicTime))
            {
                // Chooses the route that needs fewer conversion steps. Going through UT1 means the
                // UTC step is replaced by relabelling below.
                if (TimeStandardConverter.GetConversionDistance(date.Standard, TimeStandard.CoordinatedUniversalTime) >
                    TimeStandardConverter.GetConversionDistance(date.Standard, TimeStandard.UniversalTime1))
                {
                    // The conversion from TAI-UTC is discontinuous (because UTC is discrete), so first we need to
                    // convert to continuous UT1, then to TAI, avoiding the conversion through discontinuous UTC
                    date = date.ToTimeStandard(TimeStandard.UniversalTime1);
                    // Relabels the UT1 day and seconds as UTC without shifting them, so that the
                    // following TAI conversion does not go through UT1-UTC again.
                    date = new JulianDate(date.Day, date.SecondsOfDay, TimeStandard.CoordinatedUniversalTime);
                    date = date.ToTimeStandard(TimeStandard.InternationalAtomicTime);
                }
                else
                {
                    date = date.ToTimeStandard(TimeStandard.InternationalAtomicTime);
                }
            }

            // Most invocations to this method will request successive parameters.
            // Caching the previous index greatly speeds repeated calls.
            if (ts_lastIndex < m_data.Count && m_data[ts_lastIndex].Date <= date)
            {
                // The cached index is still valid when its entry is at or before the date and the
                // next one is at or after it.
                if (ts_lastIndex == m_data.Count - 1 || m_data[ts_lastIndex + 1].Date >= date)
                {
                    before = ts_lastIndex;

                    // special case for a boundary between two bulletins.
                    // we want to select the bulletin after the boundary.
                    if (before < m_data.Count - 1)
                    {
                        JulianDate after2Date = m_data[before + 1].Date; // cache to improve speed.
                        if (after2Date.IsIdentical(date))
                        {
                            // If an entry shares the same instant as the next, the later one wins,
                            // so a duplicate date at a bulletin boundary gives the newer bulletin.
                            before = before + 1;
                        }
                    }

                    // This can equal Count when the cache hit is on the last entry, and the
                    // compute methods treat that as having no later neighbour.
                    after = before + 1;
                    return;
                }
            }

            EarthOrientationParametersData searchKey = new EarthOrientationParametersData(date);
            // BinarySearch needs m_data sorted by the comparer. For duplicates it may land on
            // either one, which the check below fixes.
            int indexBinarySearch = m_data.BinarySearch(searchKey, s_compareDataTai);

            if (indexBinarySearch >= 0)
            {
                if (indexBinarySearch < m_data.Count - 1)
                {
                    JulianDate after2Date = m_data[indexBinarySearch + 1].Date; // cache to improve speed.
                    if (after2Date.IsIdentical(date))
                    {
                        // Moves to the later of two identical dates to match the cache path.
                        ++indexBinarySearch;
                    }
                }
                before = indexBinarySearch;
                // Both indices are set to the match. The compute methods then interpolate with
                // equal values or weights, which gives that entry back.
                after = indexBinarySearch;
            }
            else
            {
                // index not found.
                after = ~indexBinarySearch;
                // For a date before the first entry, before is clamped to 0 and after is also 0,
                // so the first entry is used.
                before = after - 1;
                if (before < 0)
                {
                    before = 0;
                }
            }

            // Caching happens only after a binary search, since the fast path above already holds
            // the same index.
            ts_lastIndex = before;
        }

        private static double Interpolate(EarthOrientationParametersData before, double beforeValue, EarthOrientationParametersData after, double afterValue, JulianDate desired)
        {
            // Equal endpoints return at once. This also avoids dividing by zero when before and
            // after are the same entry.
            if (beforeValue == afterValue)
            {
                return beforeValue;
            }

            double normalizedValue;
            if (after.SecondsDifference == before.SecondsDifference)
            {
                // Equal SecondsDifference means both entries keep the same offset to TAI, so a
                // plain time-standard-aware difference works. When they differ, raw day and
                // seconds are compared instead so the leap second does not distort the fraction.
                normalizedValue = desired.SecondsDifference(before.Date) / after.Date.SecondsDifference(before.Date);
            }
            else
            {
                normalizedValue = SecondsDifferenceIgnoringTimeStandard(desired, before.Date) /
                                  SecondsDifferenceIgnoringTimeStandard(after.Date, before.Date);
            }
            // Fraction 0 gives the earlier value and fraction 1 gives the later one. Fractions
            // outside 0 to 1 extrapolate.
            return beforeValue + normalizedValue * (afterValue - beforeValue);
        }

        private static Double SecondsDifferenceIgnoringTimeStandard(JulianDate minuend, JulianDate subtrahend)
        {
            // Compares the stored day and seconds directly, with no time-standard conversion.
            return (minuend.Day - subtrahend.Day) * TimeConstants.SecondsPerDay + (minuend.SecondsOfDay - subtrahend.SecondsOfDay);
        }

        private class CompareDataTai : IComparer<EarthOrientationParametersData>
        {
            public int Compare(EarthOrientationParametersData x, EarthOrientationParametersData y)
            {
                // Stored dates are all in TAI, so comparing them compares instants.
                return x.Date.CompareTo(y.Date);
            }
        }

        /// <summary>
        /// Configures Foundation to use Earth orientation parameters in the context to perform
        /// conversions between UTC and UT1.
        /// </summary>
        /// <remarks>
        /// This method is called automatically.  Calling it manually is only required if some
        /// other code has changed Foundation's conversion between UTC and UT1 and needs
        /// to restore it to using Earth orientation parameters.
        /// </remarks>
        public static void UseForTimeStandardConversions()
        {
            UseForTimeStandardConversions(true);
        }

        private static void UseForTimeStandardConversions(bool force)
        {
            bool utcToUt1IsDefined = TimeStandardConverter.IsConversionDefined(TimeStandard.CoordinatedUniversalTime, TimeStandard.UniversalTime1);
            bool ut1ToUtcIsDefined = TimeStandardConverter.IsConversionDefined(TimeStandard.UniversalTime1, TimeStandard.CoordinatedUniversalTime);
            // True when the conversion is already defined, so the negation below registers only
            // when it is missing.
            bool taiToUt1IsDefined = TimeStandardConverter.IsConversionDefined(TimeStandard.InternationalAtomicTime, TimeStandard.UniversalTime1);

            // "force" is for internal uses in constructors. It forces assignment whether conversion has already been performed or not.
            if (force || !utcToUt1IsDefined)
            {
                // Without force, a conversion someone else registered earlier is kept.
                TimeStandardConverter.RegisterConversion(TimeStandard.CoordinatedUniversalTime, TimeStandard.UniversalTime1, ConvertUtcToUt1);
            }

            if (force || !ut1ToUtcIsDefined)
            {
                TimeStandardConverter.RegisterConversion(TimeStandard.UniversalTime1, TimeStandard.CoordinatedUniversalTime, ConvertUt1ToUtc);
            }

            if (force || !taiToUt1IsDefined)
            {
                TimeStandardConverter.RegisterConversion(TimeStandard.InternationalAtomicTime, TimeStandard.UniversalTime1, ConvertTaiToUt1);
            }
        }

        private static JulianDate ConvertUt1ToUtc(JulianDate from, TimeStandard targetFormat)
        {
            // Looks up parameters in the calling context each time, so changing the context
            // changes results without registering again.
            EarthOrientationParameters eop = CentralBodiesFacet.GetFromContext().Earth.OrientationParameters;
            if (eop == null)
            {
                throw new InvalidOperationException(ModelsLocalization.Ut1UtcEopNotInContext);
            }

            // The offset is looked up at the UT1 instant, not the UTC one. Since the value changes
            // slowly, the difference is small.
            return new JulianDate(from.Day, from.SecondsOfDay - eop.ComputeUt1MinusUtc(from), targetFormat);
        }

        private static JulianDate ConvertUtcToUt1(JulianDate from, TimeStandard targetFormat)
        {
            EarthOrientationParameters eop = CentralBodiesFacet.GetFromContext().Earth.OrientationParameters;
            if (eop == null)
            {
                throw new InvalidOperationException(ModelsLocalization.Ut1UtcEopNotInContext);
            }

            return new JulianDate(from.Day, from.SecondsOfDay + eop.ComputeUt1MinusUtc(from), targetFormat);
        }

        private static JulianDate ConvertTaiToUt1(JulianDate from, TimeStandard targetFormat)
        {
            EarthOrientationParameters eop = CentralBodiesFacet.GetFromContext().Earth.OrientationParameters;
            if (eop == null)
            {
                throw new InvalidOperationException(ModelsLocalization.Ut1UtcEopNotInContext);
            }

            LeapSecondsFacet lf = LeapSecondsFacet.GetFromContext();

            // UT1 = TAI + (UT1 - UTC) - (TAI - UTC)
            double continuousDifference = eop.ComputeUt1MinusUtc(from) - lf.GetTaiMinusUtc(from);

            return new JulianDate(from.Day, from.SecondsOfDay + continuousDifference, targetFormat);
        }
    }
}
