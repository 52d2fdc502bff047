using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Integrates a system of equations using a Runge Kutta method (implicit or explicit).
    /// </summary>
    public abstract class RungeKuttaFixedStepIntegrator : NumericalIntegrator
    {
        RungeKuttaAlgorithm m_helper;

        /// <summary>
        /// Gets or sets the RungeKuttaTableau for this integrator.
        /// </summary>
        protected RungeKuttaAlgorithm Tableau
        {
            get { return m_helper; }
            set { m_helper = value; }
        }
      
        /// <summary>
        /// Gets the value the integrator used for the last step taken.
        /// </summary>
        public sealed override double CurrentStepSize
        {
            // The step is fixed, so the configured initial size is what every step uses. It stays
            // positive even when Reintegrate negates it for a decreasing direction.
            get { return InitialStepSize; }
        }

        #region Serialization | Cloning

        /// <summary>
        /// Initializes a new instance using the given algorithm.
        /// </summary>
        protected RungeKuttaFixedStepIntegrator(RungeKuttaAlgorithm tableau)
        {
            m_helper = tableau;
        }

        /// <summary>
        /// Initializes a new instance using the given algorithm and system of equations.
        /// </summary>
        protected RungeKuttaFixedStepIntegrator(RungeKuttaAlgorithm tableau, DependentVariableDerivatives system)
        {
            m_helper = tableau;
            SystemOfEquations = system;
        }

        /// <summary>
        /// Protected constructor for use in Serialization and Cloning
        /// </summary>
        /// <param name="existingInstance">The existing instance of the object to copy</param>
        /// <param name="context">The context containing information about the copy operation.</param>
        protected RungeKuttaFixedStepIntegrator(RungeKuttaFixedStepIntegrator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The algorithm is cloned through the copy context, so the copy does not share tableau
            // state with the original.
            m_helper = (RungeKuttaAlgorithm)existingInstance.m_helper.Clone(context);
        }

        #endregion

        /// <summary>
        /// Performs the process of initializing the integrator with 
        /// the independent variable value and dependent variable values at time 0.
        /// </summary>
        /// <param name="x">Initial value for the independent variable.</param>
        /// <param name="y">Initial values for the dependent variables</param>
        public override void Initialize(double x, double[] y)
        {
            base.Initialize(x, y);

            // Only the magnitude is checked here, and zero or negative values are rejected.
            // Direction is applied later in Reintegrate by negating this positive size.
            if(InitialStepSize <= 0.0)
            {
                throw new PropertyInvalidException("StepSize", PropertyInvalidException.PropertyMustBePositive);
            }

            // The algorithm is sized by the number of dependent variables, so y.Length must match
            // the system of equations.
            m_helper.Initialize(y.Length, SystemOfEquations);
        }

        /// <summary>
        /// Reintegrate the system using a possibly different step size, restarting at the same InitialIndependentVariableValue
        /// and working on the same InitialDependentVariableValues.
        /// </summary>
        /// <param name="stepSize">The new step size to use for reintegration.</param>
        public override void Reintegrate(double stepSize)
        {
            if(Direction == IntegrationSense.Decreasing)
            {
                // A decreasing integration steps backwards. For example, a step of 0.1 from x = 5
                // becomes -0.1.
                stepSize = -stepSize;
            }

            // Every call starts again from the stored initial values, so repeated calls do not
            // accumulate steps.
            m_helper.Integrate(stepSize, InitialIndependentVariableValue, InitialDependentVariableValues, FinalDependentVariableValues);
            // The end point is the initial value plus the signed step, so 5 + (-0.1) gives 4.9.
            FinalIndependentVariableValue = InitialIndependentVariableValue + stepSize;
        }
    }
}
