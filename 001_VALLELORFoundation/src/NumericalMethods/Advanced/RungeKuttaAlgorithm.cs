using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Class representing the mathematics of a given Runge-Kutta algorithm for 
    /// numerically integrating a state. This class should not be used on its 
    /// own but instead used as part of <see cref="RungeKuttaFixedStepIntegrator"/>.
    /// </summary>
    public class RungeKuttaAlgorithm : IThreadAware, ICloneWithContext
    {
        /// <summary>
        /// These three arrays and DerivativeFunction stay null until Initialize runs. Integrate
        /// depends on all of them.
        /// </summary>
        double[] m_currentDerivatives;
        /// <summary>
        /// Row i holds the derivative k_i from stage i, with one column per state element. Later
        /// stages of the same step read earlier rows.
        /// </summary>
        double[,] m_derivatives;
        double[] m_working;
        double[] m_stages;
        double[] m_weights;
        double[][] m_coefficients;

        /// <summary>
        /// Indicates if this class is designed to be thread safe or if is designed to specifically
        /// not be thread safe. See <see cref="IThreadAware"/> for more information.
        /// </summary>
        /// <value>True if this class is thread-safe, and false otherwise.</value>
        public bool IsThreadSafe { get { return false; } }

        /// <summary>
        /// Gets the number of stages (equal to the length of the
        /// <see cref="RungeKuttaAlgorithm.Stages"/> array) of this algorithm, also known as s.
        /// </summary>
        /// <value>The number of stages in this algorithm.</value>
        public int NumberOfStages
        {
            get
            {
                return Stages.Length;
            }
        }

        /// <summary>
        /// Gets the stages, also known as c_i.
        /// </summary>
        /// <value>The stages.</value>
        public double[] Stages { get { return m_stages; } }

        /// <summary>
        /// Gets the weights, also known as b_i.
        /// </summary>
        /// <value>The weights.</value>
        public double[] Weights { get { return m_weights; } }

        /// <summary>
        /// Gets the coefficients, also known as a_ij.
        /// </summary>
        /// <value>The coefficients.</value>
        public double[][] Coefficients { get { return m_coefficients; } }

        /// <summary>
        /// Gets the derivative values from the calculation
        /// </summary>
        /// <value>The derivatives.</value>
        public double[,] Derivatives { get { return m_derivatives; } }

        /// <summary>
        /// Gets the working array.
        /// </summary>
        /// <value>The working.</value>
        protected double[] WorkingArray { get { return m_working; } }

        /// <summary>
        /// Gets the function that is being used for derivatives when taking a step.
        /// </summary>
        /// <value>The derivative function.</value>
        public DependentVariableDerivatives DerivativeFunction
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RungeKuttaAlgorithm"/> class.
        /// </summary>
        public RungeKuttaAlgorithm(double[] stages, double[] weights, double[][] coefficients)
        {
            // The arrays are stored by reference, so later changes the caller makes to them alter
            // this algorithm.
            m_stages = stages;
            m_weights = weights;
            m_coefficients = coefficients;
        }

        /// <summary>
        /// Copy constructor for derived classes. Classes inheriting from RungeKuttaAlgorithm
        /// should implement Clone and call this copy-constructor.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy from.</param>
        /// <param name="context">The copy context.</param>
        protected RungeKuttaAlgorithm(RungeKuttaAlgorithm existingInstance, CopyContext context)
        {
            // The mapping is registered first, so any reference back to this object from within
            // the graph resolves to the new copy.
            context.AddObjectMapping(existingInstance, this);

            // Deep copies keep the clone's tableau independent of the original's.
            m_stages = (double[])existingInstance.m_stages.Clone();
            m_weights = (double[])existingInstance.m_weights.Clone();

            m_coefficients = new double[existingInstance.m_coefficients.Length][];
            for (int i = 0; i < m_coefficients.Length; i++)
            {
                m_coefficients[i] = (double[])existingInstance.m_coefficients[i].Clone();
            }

            
            // If we have been initialized, clone some of the internal arrays. Also clone the derivative function, but only update the reference.
            if (existingInstance.WorkingArray != null)
            {
                m_working = (double[])existingInstance.WorkingArray.Clone();
                m_derivatives = (double[,])existingInstance.m_derivatives.Clone();
                m_currentDerivatives = (double[])existingInstance.m_currentDerivatives.Clone();

                // The derivative function is not cloned here. The context decides which instance
                // the clone refers to.
                DerivativeFunction = context.UpdateReference(existingInstance.DerivativeFunction);
            }
        }

        /// <summary>
        /// Copies this instance, using the CopyContext to identify inner objects that need to be copied to match 
        /// any copies they have within the larger graph that they belong to.
        /// </summary>
        /// <param name="context">A context to keep track of what objects have already been copied.</param>
        /// <returns>A copy of this instance.</returns>
        public object Clone(CopyContext context)
        {
            return new RungeKuttaAlgorithm(this, context);
        }

        /// <summary>
        /// Initializes the specified state with a given state and function computing
        /// the derivative of that state.
        /// </summary>
        /// <param name="dimension">The dimension of the state.</param>
        /// <param name="function">The function to use for the derivatives.</param>
        public void Initialize(int dimension, DependentVariableDerivatives function)
        {
            DerivativeFunction = function;
            // Every call reallocates the scratch arrays, discarding derivatives from earlier
            // steps.
            m_working = new double[dimension];
            m_derivatives = new double[NumberOfStages, dimension];
            m_currentDerivatives = new double[dimension];
        }

        /// <summary>
        /// Integrates one step forward by stepping to the next state and updating
        /// the final dependent variable.
        /// </summary>
        /// <param name="initialIndependentVariableValue">The initial independent variable.</param>
        /// <param name="initialDependentVariableValues">The initial dependent variable.</param>
        /// <param name="step">The step size.</param>
        /// <param name="finalDependentVariableValues">The final dependent variable.</param>
        public void Integrate(double step, double initialIndependentVariableValue,
            double[] initialDependentVariableValues,  double[] finalDependentVariableValues)
        {
            // The state length comes from the initial values. The final array must be at least
            // this long, and the scratch arrays must come from Initialize with a dimension at
            // least this large.
            int length = initialDependentVariableValues.Length;

            // initialize final state
            for (int i = 0; i < length; i++)
            {
                // The final array first collects the weighted sum of derivatives. It must
                // therefore be a different array from the initial values, or zeroing it would
                // erase the starting state.
                finalDependentVariableValues[i] = 0.0;
            }

            // Stages must run in order, because stage i reads rows 0..i-1 of m_derivatives written
            // earlier in this call. A coefficient row longer than its index would read derivatives
            // left over from the previous step.
            for (int cindex = 0; cindex < NumberOfStages; cindex++)
            {
                // Setup the current step's independent variable.
                double currentIndependentVariableValue = initialIndependentVariableValue + step*m_stages[cindex];

                // Setup the current step working values.
                double[] activeCoefficients = Coefficients[cindex];
                for (int variableIndex = 0; variableIndex < length; variableIndex++)
                {
                    m_working[variableIndex] = 0.0;

                    for (int cqIndex = 0; cqIndex < activeCoefficients.Length; cqIndex++)
                    {
                        m_working[variableIndex] += activeCoefficients[cqIndex]*m_derivatives[cqIndex, variableIndex];
                    }

                    // Working state = y0 + h * sum_j a_ij k_j. In the fourth RK4 stage this is y0
                    // + h*k3.
                    m_working[variableIndex] = initialDependentVariableValues[variableIndex] + step*m_working[variableIndex];
                }

                // Compute the current step derivatives.
                DerivativeFunction.ComputeDerivatives(currentIndependentVariableValue, m_working, m_currentDerivatives);

                // Add the composite step to the final state update
                for (int i = 0; i < length; i++)
                {
                    // k_i is saved for later stages while its weighted contribution b_i*k_i is
                    // added to the running sum.
                    m_derivatives[cindex, i] = m_currentDerivatives[i];
                    finalDependentVariableValues[i] += m_weights[cindex]*m_currentDerivatives[i];
                }
            }

            // Turn sum of derivatives into the next state
            for (int variableIndex = 0; variableIndex < length; variableIndex++)
            {
                // y1 = y0 + h * sum_i b_i k_i. The final array now holds the new state.
                finalDependentVariableValues[variableIndex] = initialDependentVariableValues[variableIndex] + step*finalDependentVariableValues[variableIndex];
            }
        }
    }
}
