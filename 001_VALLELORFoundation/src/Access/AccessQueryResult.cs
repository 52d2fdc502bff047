using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Encapsulates the results of queries to access constraints. There are two collections
    /// of <see cref="TimeIntervalCollection"/>. The first is the list of intervals in which
    /// the constraint is satisified. The second is the list of intervals in which the constraint
    /// cannot be evaluated.
    /// </summary>
    public class AccessQueryResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryResult"/> class with empty interval collections.
        /// </summary>
        public AccessQueryResult()
        {
            // A default result starts with empty collections, so neither property returns null for
            // it.
            m_satisfactionIntervals = new TimeIntervalCollection();
            m_unknownIntervals = new TimeIntervalCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessQueryResult"/> class.
        /// </summary>
        /// <param name="satisfactionIntervals">The intervals of time in which this constraint was satisfied.</param>
        /// <param name="unknownIntervals">The intervals of time in which this constraint could not be evaluated.</param>
        public AccessQueryResult(TimeIntervalCollection satisfactionIntervals, TimeIntervalCollection unknownIntervals)
        {
            // The arguments are stored as given with no null check. A null argument is returned as
            // null by the matching property.
            m_satisfactionIntervals = satisfactionIntervals;
            m_unknownIntervals = unknownIntervals;
        }

        /// <summary>
        /// Gets the intervals of time in which this constraint was satisfied.
        /// Intervals in this collection do not overlap each other.
        /// </summary>
        public TimeIntervalCollection SatisfactionIntervals
        {
            get { return m_satisfactionIntervals; }
        }

        /// <summary>
        /// Gets the intervals of time in which this value of this constraint could not be determined.
        /// This can happen when a correct value is inherently not known, for example, when a sensor does
        /// not have the requisite orientation information, or when a data dependency is not available at the requested
        /// time. Intervals in this collection do not overlap each other.
        /// </summary>
        public TimeIntervalCollection UnknownIntervals
        {
            get { return m_unknownIntervals; }
        }

        private TimeIntervalCollection m_satisfactionIntervals;
        private TimeIntervalCollection m_unknownIntervals;
    }
}
