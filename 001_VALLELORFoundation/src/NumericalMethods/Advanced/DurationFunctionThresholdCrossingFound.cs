using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// A precisely located threshold crossing of an explored function of <see cref="Duration"/>.
    /// </summary>
    public class DurationFunctionThresholdCrossingFound : DurationFunctionFinding
    {
        /// <summary>
        /// Explorer, Function, Threshold and Slope are read through this indication rather than
        /// stored again, so those getters throw if it is null.
        /// </summary>
        private DurationFunctionThresholdCrossingIndicated m_indication;
        private Duration m_crossingDuration;
        private double m_crossingValue;

        /// <summary>
        /// Instantiate this class from the indication and the located crossing.
        /// </summary>
        /// <param name="indication">The indication from which the crossing was located.</param>
        /// <param name="crossingDuration">The duration of the crossing.</param>
        /// <param name="crossingValue">The function value at the crossing.</param>
        public DurationFunctionThresholdCrossingFound(DurationFunctionThresholdCrossingIndicated indication,
            Duration crossingDuration, double crossingValue)
        {
            m_indication = indication;
            m_crossingDuration = crossingDuration;
            m_crossingValue = crossingValue;
        }

        /// <summary>
        /// The explorer that generated this notification.
        /// </summary>
        public DurationFunctionExplorer Explorer
        {
            get { return m_indication.Explorer; }
        }

        /// <summary>
        /// The function in which the crossing has occurred.
        /// </summary>
        public DurationFunctionDetails Function
        {
            get { return m_indication.Function; }
        }

        /// <summary>
        /// The threshold that has been crossed.
        /// </summary>
        public DurationFunctionThresholdDetails Threshold
        {
            get { return m_indication.Threshold; }
        }

        /// <summary>
        /// The duration at which the crossing occurs.
        /// </summary>
        public Duration CrossingDuration
        {
            get { return m_crossingDuration; }
        }

        /// <summary>
        /// The function value at the crossing.
        /// </summary>
        public double CrossingValue
        {
            get { return m_crossingValue; }
        }

        /// <summary>
        /// Whether the function is increasing or decreasing across the crossing.
        /// </summary>
        public FunctionSegmentSlope Slope
        {
            // The slope comes from the two bracketing samples of the indication, not from the
            // located crossing value.
            get { return m_indication.Slope; }
        }

        /// <summary>
        /// The indication from which this crossing was located.
        /// </summary>
        public DurationFunctionThresholdCrossingIndicated Indication
        {
            get { return m_indication; }
        }

        internal override void Raise()
        {
            // Notifies the explorer reached through the indication, which is the same explorer
            // that raised the indication.
            Explorer.OnThresholdCrossingFound(this);
        }
    }
}
