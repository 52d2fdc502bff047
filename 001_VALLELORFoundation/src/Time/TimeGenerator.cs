using System.Collections.Generic;

namespace VALLELOR.Foundation.Time
{
    /// <summary>
    /// Generates lists of dates for sampling.
    /// </summary>
    public static class TimeGenerator
    {
        /// <summary>
        /// Gets the dates from the start of an interval to its stop, <paramref name="step"/> apart; the stop is
        /// always the last date even when the step does not divide the interval. Excluded ends are left out and
        /// an empty interval gives an empty list.
        /// </summary>
        /// <param name="interval">The interval to sample.</param>
        /// <param name="step">The time between dates.</param>
        /// <returns>The dates in increasing order.</returns>
        public static IList<JulianDate> FromInterval(TimeInterval interval, Duration step)
        {
            List<JulianDate> dates = new List<JulianDate>();
            if (interval.IsEmpty)
                return dates;

            JulianDate start = interval.Start;
            JulianDate stop = interval.Stop;
            for (int k = interval.IsStartIncluded ? 0 : 1; ; ++k)
            {
                // Each date is taken from the start, so rounding does not build up over many steps.
                JulianDate date = start.Add(step.Multiply(k));
                if (date >= stop)
                    break;
                dates.Add(date);
            }
            if (interval.IsStopIncluded)
                dates.Add(stop);
            return dates;
        }
    }
}
