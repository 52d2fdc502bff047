using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Holds details related to a Lagrange Algorithm Evaluator that detects threshold crossings in
    /// a <see cref="JulianDateFunctionDetails"/> with the function that is represented by an <see cref="IEvaluator{Double}"/>.
    /// </summary>
    public class JulianDateFunctionThresholdDetails
    {
        /// <summary>
        /// The constructor sets the defaults: tolerance 0.0, Variable convergence,
        /// OnOrAboveThreshold and TreatAsAbove. These are plain mutable fields with no validation.
        /// </summary>
        double m_value;
        BehaviorWhenOnThreshold m_behaviorWhenOnThreshold;
        double m_yTolerance;
        ConvergenceCriteria m_convergenceCriteria;
        ThresholdCrossingSolutionType m_solutionType;

        #region Public Properties

        /// <summary>
        /// Gets or sets the threshold value.
        /// </summary>
        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Gets or sets the tolerance for the value. The default is 0.0.
        /// </summary>
        public double ValueTolerance
        {
            // ValueTolerance is stored in m_yTolerance.
            get { return m_yTolerance; }
            set { m_yTolerance = value; }
        }

        /// <summary>
        /// Gets or sets the convergence criteria for the <see cref="JulianDateFunctionThresholdDetails"/> being used
        /// to perform the threshold search.  The default is <see cref="ConvergenceCriteria.Variable"/>.
        /// </summary>
        public ConvergenceCriteria ConvergenceCriteria
        {
            get { return m_convergenceCriteria; }
            set { m_convergenceCriteria = value; }
        }

        /// <summary>
        /// Gets or sets the solution type to be used for searching.  The default value of this property is
        /// <see cref="ThresholdCrossingSolutionType.OnOrAboveThreshold"/>.
        /// </summary>
        public ThresholdCrossingSolutionType SolutionType
        {
            get { return m_solutionType; }
            set { m_solutionType = value; }
        }

        /// <summary>
        /// Gets or sets the behavior of the <see cref="JulianDateFunctionThresholdDetails"/>
        /// when it is on the threshold. The default is <see cref="BehaviorWhenOnThreshold.TreatAsAbove"/>.
        /// </summary>
        public BehaviorWhenOnThreshold BehaviorWhenOnThreshold
        {
            get { return m_behaviorWhenOnThreshold; }
            set { m_behaviorWhenOnThreshold = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JulianDateFunctionThresholdDetails"/> class with the specified
        /// threshold value.
        /// </summary>
        /// <param name="value">The threshold value.</param>
        public JulianDateFunctionThresholdDetails(double value)
        {
            m_value = value;
            m_yTolerance = 0.0;
            m_convergenceCriteria = ConvergenceCriteria.Variable;
            m_solutionType = ThresholdCrossingSolutionType.OnOrAboveThreshold;
            m_behaviorWhenOnThreshold = BehaviorWhenOnThreshold.TreatAsAbove;
        }

        #endregion

        /// <summary>
        /// True when the two values lie on opposite sides of the threshold. A value exactly on it
        /// counts as above or below according to BehaviorWhenOnThreshold. Example with threshold 5:
        /// going from 4 to 5 is a crossing under TreatAsAbove but not under TreatAsBelow. Any other
        /// behavior value throws.
        /// </summary>
        internal bool IsCrossed(double leftValue, double rightValue)
        {
            switch (BehaviorWhenOnThreshold)
            {
                case BehaviorWhenOnThreshold.TreatAsAbove:
                    return ((leftValue < m_value) && (rightValue >= m_value))
                        || ((leftValue >= m_value) && (rightValue < m_value));
                case BehaviorWhenOnThreshold.TreatAsBelow:
                    return ((leftValue > m_value) && (rightValue <= m_value))
                        || ((leftValue <= m_value) && (rightValue > m_value));
            }
            throw new UnsupportedCaseException();
        }

        /// <summary>
        /// For a given behavior, this and IsValueAboveThreshold partition non-NaN values, so
        /// exactly one of them is true. A NaN value makes both false.
        /// </summary>
        internal bool IsValueBelowThreshold(double value)
        {
            switch (BehaviorWhenOnThreshold)
            {
                case BehaviorWhenOnThreshold.TreatAsAbove:
                    return value < m_value;
                case BehaviorWhenOnThreshold.TreatAsBelow:
                    return value <= m_value;
            }
            throw new UnsupportedCaseException();
        }

        internal bool IsValueAboveThreshold(double value)
        {
            switch (BehaviorWhenOnThreshold)
            {
                case BehaviorWhenOnThreshold.TreatAsAbove:
                    return value >= m_value;
                case BehaviorWhenOnThreshold.TreatAsBelow:
                    return value > m_value;
            }
            throw new UnsupportedCaseException();
        }
    }
}
