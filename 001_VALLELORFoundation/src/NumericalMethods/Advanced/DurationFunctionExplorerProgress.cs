using VALLELOR.Foundation.Time;
namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Provides the status of function exploration.
    /// </summary>
    public class DurationFunctionExplorerProgress
    {
        #region Fields

        /// <summary>
        /// The object only holds values captured at construction and exposes no setters, so one
        /// progress instance describes a single moment of the exploration.
        /// </summary>
        private DurationFunctionExplorer m_explorer;
        private Duration m_start;
        private Duration m_stop;
        private Duration m_complete;
        private int m_percentComplete;

        #endregion


        #region Constructor and Properties

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="explorer">Source of progress event.</param>
        /// <param name="start">Left bound of explored interval.</param>
        /// <param name="stop">Right bound of explored interval.</param>
        /// <param name="complete">Current state of exploration.</param>
        /// <param name="percentComplete">
        /// Fraction of exploration that is complete.  This should be a value between 0 and 100.
        /// A value of 100 does not mean the exploration is finished, but only that current tasks are complete.
        /// </param>
        public DurationFunctionExplorerProgress(DurationFunctionExplorer explorer,
            Duration start, Duration stop, Duration complete, int percentComplete)
        {
            // No range check is made, so the percentage is stored as given; keeping it within 0 to
            // 100 is left to the caller, as is keeping the completed duration between the two
            // bounds.
            m_explorer         = explorer;
            m_start           = start;
            m_stop            = stop;
            m_complete        = complete;
            m_percentComplete = percentComplete;
        }

        /// <summary>
        /// Source of progress event.
        /// </summary>
        /// <value>Source of progress event.</value>
        public DurationFunctionExplorer Explorer
        {
            get { return m_explorer; }
        }

        /// <summary>
        /// Left bound of explored time interval.
        /// </summary>
        /// <value>Left bound of explored interval.</value>
        public Duration Start
        {
            get { return m_start; }
        }

        /// <summary>
        /// Right bound of explored time interval.
        /// </summary>
        /// <value>Right bound of explored interval.</value>
        public Duration Stop
        {
            get { return m_stop; }
        }

        /// <summary>
        /// Duration up to which the interval has been explored.
        /// </summary>
        /// <value>Current state of exploration.</value>
        public Duration Complete
        {
            get { return m_complete; }
        }

        /// <summary>
        /// Percentage of the current exploration that is complete.
        /// </summary>
        /// <value>Fraction of exploration that is complete as a percentage.</value>
        public int PercentComplete
        {
            // A value of 100 only means the current tasks are done, so it cannot be used on its
            // own to detect the end of the whole exploration.
            get { return m_percentComplete; }
        }
        #endregion
    }
}
