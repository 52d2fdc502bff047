using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// An VALLELOR.Foundation.NumericalMethods.Advanced.RungeKuttaFixedStepIntegrator that implements the classical
    /// named "Runge-Kutta four". This well-known integration method computes four derivatives at each integration
    /// step and computes the weighted average of these values. In pseudocode:
    /// 
    /// Initialize
    ///    t  = initial value of the independent variable.
    ///    y' = initial values of the dependent variables.
    ///        
    /// Do n Times
    /// 
    ///    k1[] = Evaluate(t, y')
    ///    k2[] = Evaluate(t + (0.5 * timeStep), y' + (0.5 * timeStep * k1[]))
    ///    k3[] = Evaluate(t + (0.5 * timeStep), y' + (0.5 * timeStep * k2[]))
    ///    k4[] = Evaluate(t + timeStep, y' + timeStep * k3[])
    ///    
    ///    y'     = y' + (timeStep / 6) * (k1[] + 2 * k2[] + 2 * k3[] + k4[])
    ///    
    ///    t = t + timeStep.
    ///   
    /// EndDo   
    /// 
    /// Since RungeKutta4Integrator supports the
    /// feature <see cref="ISupportsBinarySearch">ISupportsBinarySearch</see>, the time step
    /// does not need to be fixed. It can be changed between calls to <see cref="Step(double)"/>
    /// if desired. In pseduo code:
    /// 
    /// Initialize
    ///    t  = initial value of the independent variable.
    ///    y' = initial values of the dependent variables.
    ///        
    /// Do n Times
    /// 
    ///    k1[] = Evaluate(t, y')
    ///    k2[] = Evaluate(t + (0.5 * backupStep), y' + (0.5 * backupStep * k1[]))
    ///    k3[] = Evaluate(t + (0.5 * backupStep), y' + (0.5 * backupStep * k2[]))
    ///    k4[] = Evaluate(t + backupStep, y' + backupStep * k3[])
    ///    
    ///    y'     = y' + (backupStep / 6) * (k1[] + 2 * k2[] + 2 * k3[] + k4[])
    ///    
    ///    t = t + backupStep.
    ///    
    /// EndDo
    /// 
    /// Here backupStep is the value of the <see cref="RungeKuttaFixedStepIntegrator.TimeStep">TimeStep</see> property. 
    ///
    /// In addition to the features listed under <see cref="RungeKuttaFixedStepIntegrator"/>,
    /// RungeKutta4Integrator supports these features:
    /// 
    /// Feature						Support    
    /// ============================================================================================================================
    /// Error Control				No.    
    /// Dense Output				No.   
    /// Binary Search				Yes, but fixed-step. SearchStep does not depend on absolute or relative tolerances.   
    /// ============================================================================================================================
    /// </summary>
    public class RungeKutta4Integrator : NumericalMethods.Advanced.RungeKuttaFixedStepIntegrator
    {
        /// <summary>
        /// Builds the classical fourth-order tableau: Stages are the c_i, Weights the b_i and
        /// Coefficients the rows a_ij. Row i has exactly i entries because stage i may only use
        /// derivatives of stages already computed in the same step.
        /// </summary>
        private static VALLELOR.Foundation.NumericalMethods.Advanced.RungeKuttaAlgorithm GetCoefficients()
        {
            // Fractions of the step at which each stage is evaluated. With a 60 s step the stages
            // sit at t, t+30, t+30 and t+60.
            double[] stages = new double[] { 0, 0.5, 0.5, 1 };
            // The weights sum to one (1/6 + 1/3 + 1/3 + 1/6), so a constant derivative advances
            // the state by exactly step times that derivative.
            double[] weights = new double[] { 1.0 / 6.0, 1.0 / 3.0, 1.0 / 3.0, 1.0 / 6.0 };
            // The first row is empty, so k1 is evaluated at the unchanged state. The third row,
            // {0, 0.5}, means k3 uses y + 0.5*h*k2 and ignores k1.
            double[][] coefficients = new double[4][]
            {
                new double[0],
                new double[] {0.5},
                new double[] {0.0, 0.5},
                new double[] {0.0, 0.0, 1.0}
            };

            // New arrays are built on every call, so no two integrators share or alter the same
            // tableau.
            return new VALLELOR.Foundation.NumericalMethods.Advanced.RungeKuttaAlgorithm(stages, weights, coefficients);
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <see cref="RungeKuttaFixedStepIntegrator.DifferentialFunction"/>
        public RungeKutta4Integrator()
            : base(GetCoefficients())
        {
        }

        /// <summary>
        /// Creates a new instance of a numerical integration method.
        /// </summary>
        /// <param name="system"> The VALLELOR.Foundation.NumericalMethods.Advanced.IDependentVariableDerivatives function to integrate.</param>
        /// <see cref="RungeKuttaFixedStepIntegrator.DifferentialFunction"/>
        public RungeKutta4Integrator(VALLELOR.Foundation.NumericalMethods.Advanced.DependentVariableDerivatives system)
            : base(GetCoefficients(), system)
        {
        }
        #region ProtectedMembers

        /// <summary>
        /// Copy constructor for derived classes. Classes inheriting from RungeKutta4Integrator
        /// should implement Clone and call this copy-constructor.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy from.</param>
        /// <param name="context">The copy context.</param>
        protected RungeKutta4Integrator(RungeKutta4Integrator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Copies this instance, using the CopyContext to identify inner objects that need to be copied to match 
        /// any copies they have within the larger graph that they belong to.
        /// </summary>
        /// <param name="context">A context to keep track of what objects have already been copied.</param>
        /// <returns>A copy of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            // Goes through the copy constructor so the base class copies the algorithm and the
            // derivative function through the context.
            return new RungeKutta4Integrator(this, context);
        }

        #endregion
    }
}
