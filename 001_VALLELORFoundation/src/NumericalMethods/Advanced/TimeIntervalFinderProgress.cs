using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Reports the progress of a <see cref="TimeIntervalFinder"/>.
    /// </summary>
    /// <threadsafety>
    /// <para>Instance methods on this type are not thread safe.</para>
    /// </threadsafety>
    public class TimeIntervalFinderProgress
    {
        /// <summary>
        /// All four fields are set only by the constructor, and no argument is validated there.
        /// </summary>
        TimeIntervalFinder m_timeIntervalFinder;
        JulianDate m_startDate;
        JulianDate m_endDate;
        Duration m_complete;

        /// <summary>
        /// Gets the <see cref="TimeIntervalFinder"/> that is reporting its status.
        /// </summary>
        public TimeIntervalFinder TimeIntervalFinder
        {
            get { return m_timeIntervalFinder; }
        }

        /// <summary>
        /// Gets the <see cref="JulianDate"/> of the start of the time range being searched.
        /// </summary>
        public JulianDate StartDate
        {
            get { return m_startDate; }
        }

        /// <summary>
        /// Gets the <see cref="JulianDate"/> of the end of the time range being searched.
        /// </summary>
        public JulianDate EndDate
        {
            get { return m_endDate; }
        }

        /// <summary>
        /// Gets the total <see cref="Duration"/> of the range being searched.
        /// This value is equivalent to EndDate-StartDate.
        /// </summary>
        public Duration TotalDuration
        {
            // Computed on each access from the two dates; it is negative when EndDate precedes
            // StartDate.
            get { return EndDate - StartDate; }
        }

        /// <summary>
        /// Gets the amount of time that has already been searched through.
        /// </summary>
        public Duration DurationComplete
        {
            get { return m_complete; }
        }

        /// <summary>
        /// Gets the total percent complete as a value between 0 and 100.
        /// </summary>
        public int PercentComplete
        {
            get
            {
                double totalSeconds = TotalDuration.TotalSeconds;
                double completed = DurationComplete.TotalSeconds;
                // A range shorter than a microsecond, or a negative one, reports 100 instead of
                // dividing by a near-zero total.
                if (totalSeconds < 1e-6)
                {
                    return 100;
                }
                // Example: 900 of 3600 seconds gives 25. Math.Round rounds halves to even, so 1 of
                // 8 seconds (12.5) gives 12. There is no clamp, so more completed time than the
                // total gives over 100.
                return (int)Math.Round((completed * 100.0) / (totalSeconds));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIntervalFinderProgress"/> class.
        /// </summary>
        /// <param name="timeIntervalFinder">The <see cref="TimeIntervalFinder"/> reporting its progress.</param>
        /// <param name="startDate">The <see cref="JulianDate"/> of the time when the search began.</param>
        /// <param name="endDate">The <see cref="JulianDate"/> of the time when the search will be complete.</param>
        /// <param name="complete">The amount of time that has already been searched through.</param>
        public TimeIntervalFinderProgress(
            TimeIntervalFinder timeIntervalFinder,
            JulianDate startDate,
            JulianDate endDate,
            Duration complete)
        {
            m_timeIntervalFinder = timeIntervalFinder;
            m_startDate = startDate;
            m_endDate = endDate;
            m_complete = complete;
        }
    }
}
