using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Describes a threshold used in root finding.
    /// </summary>
    public class DurationFunctionThresholdDetails
    {
        private double m_value;
        private BehaviorWhenOnThreshold m_behaviorWhenOnThreshold;
        private double m_yTolerance;
        private ConvergenceCriteria m_convergenceCriteria;
        private ThresholdCrossingSolutionType m_solutionType;

        /// <summary>
        /// Gets or sets the value for when the function crosses this threshold.
        /// </summary>
        public double Value
        {
            get
            {
                return m_value;
            }

            set
            {
                // No validation is done, so any value, including NaN, is accepted.
                m_value = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance used when solving for when this function's value is equal to this threshold.
        /// </summary>
        public double ValueTolerance
        {
            get
            {
                return m_yTolerance;
            }

            set
            {
                m_yTolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to find the exact threshold crossing through iteration
        /// (<see cref="ConvergenceCriteria.Variable"/>) or by first finding the last interval containing the crossing
        /// and then choosing the end of the interval which gives the correct crossing.
        /// 
        /// The default is <see cref="ConvergenceCriteria.Variable"/>.
        /// </summary>
        public ConvergenceCriteria ConvergenceCriteria
        {
            get
            {
                return m_convergenceCriteria;
            }

            set
            {
                m_convergenceCriteria = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to find the first value above the threshold, first value below the threshold, or any value on the threshold.
        /// </summary>
        public ThresholdCrossingSolutionType SolutionType
        {
            get
            {
                return m_solutionType;
            }

            set
            {
                m_solutionType = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to treat values on the threshold as above or below the threshold during intermediate calculations.
        /// </summary>
        public BehaviorWhenOnThreshold BehaviorWhenOnThreshold
        {
            get
            {
                return m_behaviorWhenOnThreshold;
            }

            set
            {
                m_behaviorWhenOnThreshold = value;
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="value">Value for when the function crosses this threshold.</param>
        public DurationFunctionThresholdDetails(double value)
        {
            m_value = value;
            // Defaults: zero value tolerance, Variable convergence, OnOrAboveThreshold solutions,
            // and a value exactly on the threshold counted as above.
            m_yTolerance = 0.0;
            m_convergenceCriteria = ConvergenceCriteria.Variable;
            m_solutionType = ThresholdCrossingSolutionType.OnOrAboveThreshold;
            m_behaviorWhenOnThreshold = BehaviorWhenOnThreshold.TreatAsAbove;
        }

        /// <summary>
        /// A crossing means the two values lie on opposite sides, with a value exactly on the
        /// threshold placed by BehaviorWhenOnThreshold. With threshold 5 and TreatAsAbove, 4 to 5
        /// is a crossing but 5 to 6 is not. TreatAsBelow reverses both cases. A NaN on either side
        /// makes every comparison false, so no crossing is reported.
        /// </summary>
        internal bool IsCrossed(double leftValue, double rightValue)
        {
            switch (BehaviorWhenOnThreshold)
            {
                case BehaviorWhenOnThreshold.TreatAsAbove:
                    return (leftValue < m_value && rightValue >= m_value) ||
                           (leftValue >= m_value && rightValue < m_value);
                case BehaviorWhenOnThreshold.TreatAsBelow:
                    return (leftValue > m_value && rightValue <= m_value) ||
                           (leftValue <= m_value && rightValue > m_value);
                default:
                    // Any other enum value, including an undefined cast, throws rather than
                    // picking a side.
                    throw new UnsupportedCaseException();
            }
        }

        /// <summary>
        /// This is the complement of IsValueAboveThreshold under the same setting, so a value on
        /// the threshold is never both. NaN is neither.
        /// </summary>
        internal bool IsValueBelowThreshold(double value)
        {
            switch (BehaviorWhenOnThreshold)
            {
                case BehaviorWhenOnThreshold.TreatAsAbove:
                    return value < m_value;
                case BehaviorWhenOnThreshold.TreatAsBelow:
                    return value <= m_value;
                default:
                    throw new UnsupportedCaseException();
            }
        }

        internal bool IsValueAboveThreshold(double value)
        {
            switch (BehaviorWhenOnThreshold)
            {
                case BehaviorWhenOnThreshold.TreatAsAbove:
                    return value >= m_value;
                case BehaviorWhenOnThreshold.TreatAsBelow:
                    return value > m_value;
                default:
                    throw new UnsupportedCaseException();
            }
        }
    }
}
