using System;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Event arguments for the <see cref="DoubleFunctionExplorer.ExtremumIndicated"/> event.
    /// </summary>
    public class DurationExtremumIndicatedEventArgs : EventArgs
    {
        private readonly DurationFunctionExtremumIndicated m_finding;

        /// <summary>
        /// Gets the double precision extremum finding, which contains the time and value
        /// associated with the function extremum.
        /// </summary>
        public DurationFunctionExtremumIndicated Finding
        {
            get
            {
                return m_finding;
            }
        }

        /// <summary>
        /// Initializes a new instance of the DurationExtremumIndicatedEventArgs class.
        /// </summary>
        /// <param name="finding">The extremum finding.</param>
        public DurationExtremumIndicatedEventArgs(DurationFunctionExtremumIndicated finding)
        {
            m_finding = finding;
        }
    }

    /// <summary>
    /// This class contains value and behavior for a specific time dependent
    /// function threshold.
    /// </summary>
    public class DoubleFunctionThresholdDetails
    {
        private double m_value = default(double);
        private BehaviorWhenOnThreshold m_behaviorWhenOnThreshold = default(BehaviorWhenOnThreshold);
        private double m_yTolerance = default(double);
        private ConvergenceCriteria m_convergenceCriteria = default(ConvergenceCriteria);
        private ThresholdCrossingSolutionType m_solutionType = default(ThresholdCrossingSolutionType);

        /// <summary>
        /// This represents the value of the threshold being monitored.  The values 
        /// of the time dependent function will be evaluated versus this value.
        /// Crossings of the function and this threshold value will be reported to 
        /// listeners of the thresholdCrossingFound events.
        /// </summary>
        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// In determining crossings of this threshold, two values will be considered
        /// equal if they are within this tolerance of each other.  This value
        /// refers to the difference in the Y value of the function at the solution time.
        /// </summary>
        public double ValueTolerance
        {
            // IsCrossed and the above/below tests compare against Value exactly; this tolerance is
            // not applied there.
            get { return m_yTolerance; }
            set { m_yTolerance = value; }
        }

        /// <summary>
        /// Determines what convergence criteria to apply to refining the
        /// threshold crossing information.
        /// </summary>
        public ConvergenceCriteria ConvergenceCriteria
        {
            get { return m_convergenceCriteria; }
            set { m_convergenceCriteria = value; }
        }

        /// <summary>
        /// Determines what algorithm is to be used to find the exact time of
        /// the threshold crossing.
        /// </summary>
        public ThresholdCrossingSolutionType SolutionType
        {
            get { return m_solutionType; }
            set { m_solutionType = value; }
        }

        /// <summary>
        /// Determines the behavior the function will exhibit when it takes on
        /// a value that is the same as the threshold value.
        /// </summary>
        public BehaviorWhenOnThreshold BehaviorWhenOnThreshold
        {
            get { return m_behaviorWhenOnThreshold; }
            set { m_behaviorWhenOnThreshold = value; }
        }

        /// <summary>
        /// Initializes a new instance of the DoubleFunctionThresholdDetails class.
        /// </summary>
        /// <param name="value">The particular value (y axis) against which to evaluate
        /// the time dependent function for crossings.</param>
        public DoubleFunctionThresholdDetails(double value)
        {
            // Defaults are zero value tolerance, Variable convergence, the OnOrAboveThreshold
            // solution, and equality treated as above.
            m_value = value;
            m_yTolerance = 0.0;
            m_convergenceCriteria = ConvergenceCriteria.Variable;
            m_solutionType = ThresholdCrossingSolutionType.OnOrAboveThreshold;
            m_behaviorWhenOnThreshold = BehaviorWhenOnThreshold.TreatAsAbove;
        }

        /// <summary>
        /// True when the two values lie on opposite sides, with a value equal to the threshold
        /// counted on the side BehaviorWhenOnThreshold names. Example with threshold 5: (4, 5)
        /// crosses when equality is treated as above, but not when treated as below, where (5, 6)
        /// crosses instead.
        /// </summary>
        internal bool IsCrossed(double leftValue, double rightValue)
        {
            if (BehaviorWhenOnThreshold == BehaviorWhenOnThreshold.TreatAsAbove)
            {
                return ((leftValue < m_value) && (rightValue >= m_value)) ||
                       ((leftValue >= m_value) && (rightValue < m_value));
            }
            if (BehaviorWhenOnThreshold == BehaviorWhenOnThreshold.TreatAsBelow)
            {
                return ((leftValue > m_value) && (rightValue <= m_value)) ||
                       ((leftValue <= m_value) && (rightValue > m_value));
            }
            // Any other BehaviorWhenOnThreshold value is rejected, here and in the two tests
            // below.
            throw new UnsupportedCaseException();
        }

        /// <summary>
        /// For the two supported behaviors, this and IsValueAboveThreshold are complements, except
        /// for NaN, where both return false.
        /// </summary>
        internal bool IsValueBelowThreshold(double value)
        {
            if (BehaviorWhenOnThreshold == BehaviorWhenOnThreshold.TreatAsAbove)
            {
                return value < m_value;
            }
            if (BehaviorWhenOnThreshold == BehaviorWhenOnThreshold.TreatAsBelow)
            {
                return value <= m_value;
            }
            throw new UnsupportedCaseException();
        }

        internal bool IsValueAboveThreshold(double value)
        {
            if (BehaviorWhenOnThreshold == BehaviorWhenOnThreshold.TreatAsAbove)
            {
                return value >= m_value;
            }
            if (BehaviorWhenOnThreshold == BehaviorWhenOnThreshold.TreatAsBelow)
            {
                return value > m_value;
            }
            throw new UnsupportedCaseException();
        }
    }
}
