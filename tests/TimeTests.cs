/*
 * Checks time handling across a leap second and in ordinary arithmetic: conversions between UTC,
 * TAI, TT, GPS time and TDB; durations that include the inserted second; calendar parsing and
 * formatting; and JulianDate and Duration normalization. BeforeLeap and AfterLeap bracket the
 * inserted second and are shared by the leap-second checks. The rest covers TimeIntervalCollection
 * complements, containment and merging in both plain and generic forms, the time generator, the
 * snapshot behaviour of DateMotionCollection views, and GPS Z counts.
 */
using System;
using System.Globalization;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Time;
using Xunit;

namespace VALLELOR.Tests
{
    public class TimeTests
    {
        // 2012-07-01 00:00:00 UTC is the last leap second of the built-in table: TAI-UTC goes from 34 s to 35 s.
        private static readonly JulianDate BeforeLeap = new JulianDate(new DateTime(2012, 6, 30, 23, 59, 59, 500, DateTimeKind.Utc));
        /// <summary>
        /// UTC midnight just after the leap second; BeforeLeap is half a second before the inserted
        /// second, so 1.5 s elapse between them.
        /// </summary>
        private static readonly JulianDate AfterLeap = new JulianDate(new DateTime(2012, 7, 1, 0, 0, 0, DateTimeKind.Utc));

        [Fact]
        public void StandardsConvertAcrossALeapSecond()
        {
            JulianDate tai = BeforeLeap.ToTimeStandard(TimeStandard.InternationalAtomicTime);
            // Julian days start at noon, so the midnight leap second falls mid-day.
            Assert.Equal(BeforeLeap.SecondsOfDay + 34.0, tai.SecondsOfDay, 9);
            // Julian days start at noon, so BeforeLeap has 43199.5 seconds of day and its TAI
            // form, 43233.5, stays on the same day.
            Assert.Equal(BeforeLeap.Day, tai.Day);
            // After the leap TAI − UTC is 35 s, so AfterLeap in TAI has 43200 + 35 seconds of day.
            Assert.Equal(35.0, AfterLeap.ToTimeStandard(TimeStandard.InternationalAtomicTime).SecondsOfDay - 43200.0, 9);

            JulianDate tt = BeforeLeap.ToTimeStandard(TimeStandard.TerrestrialTime);
            // TT runs 32.184 s ahead of TAI.
            Assert.Equal(32.184, tt.SecondsOfDay - tai.SecondsOfDay, 9);
            // GPS time runs 19 s behind TAI.
            Assert.Equal(19.0, tai.SecondsOfDay - BeforeLeap.ToTimeStandard(TimeStandard.GlobalPositioningSystemTime).SecondsOfDay, 9);

            // UTC -> TT -> TDB -> UTC comes back to the same instant.
            JulianDate back = tt.ToTimeStandard(TimeStandard.BarycentricDynamicalTime).ToTimeStandard(TimeStandard.CoordinatedUniversalTime);
            // The final conversion leaves the date in UTC.
            Assert.Equal(TimeStandard.CoordinatedUniversalTime, back.Standard);
            // The round trip through TDB must return within 1e-9.
            Assert.True(back.EqualsEpsilon(BeforeLeap, 1e-9));
            // UTC and TT are counted as two conversion steps apart.
            Assert.Equal(2, TimeStandardConverter.GetConversionDistance(TimeStandard.CoordinatedUniversalTime, TimeStandard.TerrestrialTime));
        }

        [Fact]
        public void TheLeapSecondCountsInDurationsAndHasNoUtcForm()
        {
            // 0.5 s up to the inserted second, plus the inserted second itself, gives 1.5 s.
            Assert.Equal(1.5, (AfterLeap - BeforeLeap).TotalSeconds, 9);
            Assert.Equal(1.5, BeforeLeap.SecondsDifference(AfterLeap), 9);

            // One second later is 23:59:60.5, which UTC cannot hold: the sum stays in TAI.
            JulianDate inLeap = BeforeLeap.AddSeconds(1.0);
            Assert.Equal(TimeStandard.InternationalAtomicTime, inLeap.Standard);
            JulianDate result;
            // TryConvert reports failure instead of producing a UTC form.
            Assert.False(TimeStandardConverter.TryConvert(inLeap, TimeStandard.CoordinatedUniversalTime, out result));
            // A direct conversion of the same instant throws instead.
            Assert.Throws<ArgumentOutOfRangeException>(() => inLeap.ToTimeStandard(TimeStandard.CoordinatedUniversalTime));

            // Two seconds later is 0.5 s past UTC midnight, which UTC can hold, so the sum comes
            // back in UTC.
            JulianDate twoLater = BeforeLeap.AddSeconds(2.0);
            Assert.Equal(TimeStandard.CoordinatedUniversalTime, twoLater.Standard);
            // IsIdentical requires the same day, seconds of day and standard.
            Assert.True(twoLater.IsIdentical(new JulianDate(AfterLeap.Day, AfterLeap.SecondsOfDay + 0.5, TimeStandard.CoordinatedUniversalTime)));
        }

        [Fact]
        public void LeapSecondInCalendarFormConvertsToAndFromTai()
        {
            // As SOFA's dtf2d + utctai give: 2012-06-30 23:59:60.5 UTC is 2012-07-01 00:00:34.5 TAI.
            JulianDate tai = new JulianDate(new DateTime(2012, 7, 1, 0, 0, 34, 500), TimeStandard.InternationalAtomicTime);
            GregorianDate utc;
            // The parser accepts 60 in the seconds field.
            Assert.True(GregorianDate.TryParse("30 Jun 2012 23:59:60.5", out utc));
            // Inside the leap second TAI − UTC is still 34 s, so 60.5 s after the last UTC minute
            // begins is 34.5 s past TAI midnight.
            Assert.True(new JulianDate(utc).ToTimeStandard(TimeStandard.InternationalAtomicTime).IsIdentical(tai));
            // The TAI date is rendered back in calendar form with 60 in the seconds field.
            Assert.Equal("30 Jun 2012 23:59:60.5", tai.ToGregorianDate().ToString("d MMM yyyy HH:mm:ss.F", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void JulianDateAndDurationArithmeticAndComparison()
        {
            // 90000 s is one day plus 3600 s, so the day advances and the remainder is kept.
            JulianDate date = new JulianDate(2451545, 90000.0, TimeStandard.InternationalAtomicTime);
            Assert.Equal(2451546, date.Day);
            Assert.Equal(3600.0, date.SecondsOfDay);
            // Negative seconds borrow a day: −1 s becomes 86399 s of the previous day.
            Assert.True(new JulianDate(2451545, -1.0, TimeStandard.InternationalAtomicTime).IsIdentical(
                new JulianDate(2451544, 86399.0, TimeStandard.InternationalAtomicTime)));

            Duration negative = Duration.FromSeconds(-90000.0);
            // A negative duration keeps the sign on both parts: −90000 s is −1 day and −3600 s,
            // not −2 days plus 82800 s.
            Assert.Equal(-1, negative.Days);
            Assert.Equal(-3600.0, negative.Seconds);
            // 1.5 days is one day plus 43200 s.
            Assert.Equal(new Duration(1, 43200.0), Duration.FromDays(1.5));
            Assert.Equal(35.0, (Duration.FromSeconds(10.0) * 3.5).TotalSeconds);
            Assert.True(Duration.FromSeconds(59.0) < Duration.FromSeconds(60.0));

            // Adding and then subtracting 2.25 days recovers the date, and the difference matches
            // to 12 digits.
            JulianDate later = date + Duration.FromDays(2.25);
            Assert.Equal(2.25, (later - date).TotalDays, 12);
            Assert.Equal(date, later - Duration.FromDays(2.25));
            Assert.True(later > date && date < later && JulianDate.MinValue < date && date < JulianDate.MaxValue);

            // The same instant in two standards is equal but not identical.
            JulianDate utc = AfterLeap;
            JulianDate tai = utc.ToTimeStandard(TimeStandard.InternationalAtomicTime);
            // == and CompareTo compare the instant regardless of standard, while IsIdentical also
            // compares the standard; the equal hash codes keep hashing consistent with ==.
            Assert.True(utc == tai);
            Assert.Equal(0, tai.CompareTo(utc));
            Assert.False(utc.IsIdentical(tai));
            Assert.Equal(utc.GetHashCode(), tai.GetHashCode());
        }

        [Fact]
        public void DateTimeAndCalendarDatesRoundTrip()
        {
            DateTime dateTime = new DateTime(2020, 5, 17, 8, 30, 15, 250, DateTimeKind.Utc);
            // Round-trips to the millisecond.
            Assert.Equal(dateTime, new JulianDate(dateTime).ToDateTime());
            // Noon UTC starts the Julian day, so TotalDays is a whole number.
            Assert.Equal(2451545.0, new JulianDate(new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays);

            // The seconds keep more digits than DateTime holds.
            GregorianDate parsed;
            // Twelve fractional digits, more than the seven that DateTime ticks hold.
            Assert.True(GregorianDate.TryParse("1 Jun 2002 12:00:00.123456789012", out parsed));
            Assert.Equal("1 Jun 2002 12:00:00.123456789012", parsed.ToString("d MMM yyyy H:mm:ss.FFFFFFFFFFFFFFF", CultureInfo.InvariantCulture));
            // Day 152.5 of a non-leap year is day 152, after 31 + 28 + 31 + 30 + 31 = 151 days,
            // plus half a day, which is noon.
            Assert.Equal("1 Jun 2002 12:00:00", new GregorianDate(2002, 152.5).ToString("d MMM yyyy H:mm:ss.FFF", CultureInfo.InvariantCulture));
            Assert.False(GregorianDate.TryParse("not a date", out parsed));

            // Day of year as the TLE epoch uses it.
            GregorianDate epoch = new JulianDate(new GregorianDate(2005, 141.25)).ToGregorianDate();
            Assert.Equal(2005, epoch.Year);
            Assert.Equal(141, epoch.DayOfYear);
            Assert.Equal(21600.0, epoch.SecondsOfDay, 6);
        }

        [Fact]
        public void ComplementHoldsTheEndDateExactlyWhenNoIntervalDoes()
        {
            JulianDate t0 = new JulianDate(2451545.0), t2 = t0.AddSeconds(2.0), t5 = t0.AddSeconds(5.0), t10 = t0.AddSeconds(10.0);
            // {[5, 10)} within [0, 5] is [0, 5); {[2, 10)} within [0, 10] is [0, 2) and [10, 10].
            Assert.False(new TimeIntervalCollection(new TimeInterval(t5, t10, true, false)).Complement(t0, t5).Contains(t5));
            Assert.False(new TimeIntervalCollection<int>(new TimeInterval<int>(t5, t10, 1, true, false)).Complement(t0, t5).Contains(t5));
            // The degenerate [10, 10] is kept because the end date lies in the window and no
            // interval holds it.
            TimeIntervalCollection plain = new TimeIntervalCollection(new TimeInterval(t2, t10, true, false)).Complement(t0, t10);
            TimeIntervalCollection<int> generic = new TimeIntervalCollection<int>(new TimeInterval<int>(t2, t10, 1, true, false)).Complement(t0, t10);
            Assert.True(plain.Count == 2 && plain.Contains(t10));
            Assert.True(generic.Count == 2 && generic.Contains(t10));
        }

        [Fact]
        public void ContainsAnIntervalInsideAnIntervalWithOpenEnds()
        {
            JulianDate t0 = new JulianDate(2451545.0), t2 = t0.AddSeconds(2.0), t5 = t0.AddSeconds(5.0), t10 = t0.AddSeconds(10.0), t20 = t0.AddSeconds(20.0);
            // (0, 10) holds [2, 5].
            Assert.True(new TimeIntervalCollection(new TimeInterval(t0, t10, false, false)).Contains(new TimeInterval(t2, t5)));
            Assert.True(new TimeIntervalCollection<int>(new TimeInterval<int>(t0, t10, 1, false, false)).Contains(new TimeInterval<int>(t2, t5, 1)));
            // [0, 10) holds [2, 10).
            Assert.True(new TimeIntervalCollection(new TimeInterval(t0, t10, true, false)).Contains(new TimeInterval(t2, t10, true, false)));
            Assert.True(new TimeIntervalCollection<int>(new TimeInterval<int>(t0, t10, 1, true, false)).Contains(new TimeInterval<int>(t2, t10, 1, true, false)));
            // (0, 10) holds (0, 5].
            Assert.True(new TimeIntervalCollection(new TimeInterval(t0, t10, false, false)).Contains(new TimeInterval(t0, t5, false, true)));
            Assert.True(new TimeIntervalCollection<int>(new TimeInterval<int>(t0, t10, 1, false, false)).Contains(new TimeInterval<int>(t0, t5, 1, false, true)));
            // {[0, 10), (10, 20]} lacks 10, so does not hold [2, 10].
            var gap = new TimeIntervalCollection { new TimeInterval(t0, t10, true, false), new TimeInterval(t10, t20, false, true) };
            var gapWithData = new TimeIntervalCollection<int> { new TimeInterval<int>(t0, t10, 1, true, false), new TimeInterval<int>(t10, t20, 1, false, true) };
            Assert.True(gap.Count == 2 && !gap.Contains(new TimeInterval(t2, t10)));
            Assert.True(gapWithData.Count == 2 && !gapWithData.Contains(new TimeInterval<int>(t2, t10, 1)));
        }

        [Fact]
        public void JoiningIntervalsWithTheSameStopKeepsTheStopEitherIncludes()
        {
            // The names count from 1: t3 is t1 + 2 s and t5 is t1 + 4 s.
            JulianDate t1 = new JulianDate(2451545.0), t3 = t1.AddSeconds(2.0), t5 = t1.AddSeconds(4.0);
            // [3, 5] then [1, 5) is [1, 5].
            var plain = new TimeIntervalCollection { new TimeInterval(t3, t5), new TimeInterval(t1, t5, true, false) };
            // Both intervals carry the same data, 1, so they can merge.
            var generic = new TimeIntervalCollection<int> { new TimeInterval<int>(t3, t5, 1), new TimeInterval<int>(t1, t5, 1, true, false) };
            // The merged interval keeps the closed stop from [3, 5], so t5 is contained.
            Assert.True(plain.Count == 1 && plain.Contains(t1) && plain.Contains(t5));
            Assert.True(generic.Count == 1 && generic.Contains(t1) && generic.Contains(t5));
        }

        [Fact]
        public void TimeGeneratorStepsThroughAnIntervalAndEndsOnItsStop()
        {
            JulianDate start = new JulianDate(2451545.0);
            // 25 s in 10 s steps gives 0, 10, 20 and then the stop at 25, four dates in all.
            var dates = TimeGenerator.FromInterval(new TimeInterval(start, start.AddSeconds(25.0)), Duration.FromSeconds(10.0));
            Assert.Equal(4, dates.Count);
            Assert.Equal(20.0, start.SecondsDifference(dates[2]), 9);
            Assert.Equal(25.0, start.SecondsDifference(dates[3]), 9);
        }

        [Fact]
        public void DateMotionCollectionViewsKeepTheirSnapshot()
        {
            JulianDate start = new JulianDate(2451545.0);
            // Each entry holds a value and its first derivative.
            var collection = new DateMotionCollection<string, double>();
            collection.Add(start, "a", 1.0);
            collection.Add(start.AddSeconds(1.0), "b", 2.0);
            // Once entries carry a first derivative, adding one without it throws.
            Assert.Throws<InvalidOperationException>(() => collection.Add(start.AddSeconds(2.0), "c"));

            // The view is taken before the next add and replacement.
            var view = collection.CreateImmutableView();
            collection.Add(start.AddSeconds(2.0), "c", 3.0);
            collection.SetItem(0, start, new Motion<string, double>("z", 9.0));
            // The view still shows the first two entries and their original values.
            Assert.Equal(2, view.Count);
            Assert.Equal("a", view.Values[0]);
            Assert.Equal(1.0, view.FirstDerivatives[0]);
            Assert.Equal(3, collection.Count);
            Assert.Equal("z", collection.Motions[0].Value);
            Assert.Equal(3.0, collection.Motions[2].FirstDerivative);
            // A value with a first derivative has order 1.
            Assert.Equal(1, collection.Motions[2].Order);
        }

        [Fact]
        public void GpsZCountsCountTheStepsOfOneAndAHalfSecondsIntoTheDay()
        {
            // 4.5 s into Sunday of week 0 is three Z counts of 1.5 s.
            Assert.Equal(3L, new GlobalPositioningSystemDate(0, DayOfWeek.Sunday, 4.5).ZCounts);
        }
    }
}
