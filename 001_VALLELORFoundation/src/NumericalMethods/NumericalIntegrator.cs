using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Base class for all integrators that provides common functionality as well as services.
    /// </summary>
    public abstract class NumericalIntegrator : IThreadAware, ICloneWithContext
    {
        #region Properties

        /// <summary>
        /// Gets the step size that will be used when the next call to Integrate is made.
        /// </summary>
        public abstract double CurrentStepSize { get; }

        /// <summary>
        /// Gets or sets the object that defines the system of differential equations to be integrated.
        /// </summary>
        public DependentVariableDerivatives SystemOfEquations { get; set; }

        /// <summary>
        /// Gets the dimension of the state variable being solved for in the system of differential equations.
        /// </summary>
        public int Dimension
        {
            get
            {
                // Read by StartNextStep and Initialize, so SystemOfEquations must be set before
                // either is called.
                if (SystemOfEquations == null)
                    throw new PropertyInvalidException("SystemOfEquations", PropertyInvalidException.PropertyCannotBeNull);
                return SystemOfEquations.Dimension;
            }
        }

        /// <summary>
        /// Gets or sets the direction that to integrate the system of differential equations. For example: integrating forward in time
        /// would have a direction of Increasing while going backwards in time would be Decreasing.
        /// </summary>
        public IntegrationSense Direction { get; set; }

        /// <summary>
        /// Gets the step size and order information for variable step integrators.
        /// </summary>
        public StepSizeInformation StepSizeInformation { get; protected set; }


        /// <summary>
        /// Gets or sets the next step size to take if the integrator supports this capability. Defaults to 1.0.
        /// </summary>
        /// <remarks>
        /// For variable step integrators this is used as the initial guess for the actual step size to take since variable step
        /// integrators are free to nudge the step size up or down based on the error tolerance. For fixed step integrators this value is
        /// ignored and fixed step integrators always use a consitent step size.
        /// </remarks>
        public double InitialStepSize { get; set; }

        /// <summary>
        /// Gets the step size of the previous step. The previous step is defined as the difference between FinalIndependentVariableValue and
        /// InitialIndependentVariableValue
        /// </summary>
        public double PreviousStepSize
        {
            get
            {
                // Zero right after Initialize, since both values are then equal. Stepping from
                // 10.0 to 10.5 gives 0.5.
                return FinalIndependentVariableValue - InitialIndependentVariableValue;
            }
        }

        /// <summary>
        /// Gets the initial independent variable. This will be the time of the InitialDependentVariableValues. If Integrate has been called,
        /// then this represents the independent variable from before the most recent Integrate call. The default value is zero, and is
        /// modified by the Initialize method.
        /// </summary>
        public double InitialIndependentVariableValue { get; protected set; }

        /// <summary>
        /// Gets the state variables that are the solution to the system of ODEs at the previous step. These are the values
        /// that are used by the integrator to perform the iterative integration of a set of differential equations from t0 to T. If
        /// Integrate has been called, then this represents the state variables from before the most recent Integrate call.
        /// </summary>
        public double[] InitialDependentVariableValues { get; protected set; }

        /// <summary>
        /// Gets the independent variable to the solution of the system of ODEs after the last step. This will be the same double 
        /// value as the InitialIndependentVariableValue for the next step. This property gets updated once Integrator.Integrate is called.
        /// </summary>
        public double FinalIndependentVariableValue { get; protected set; }

        /// <summary>
        /// Gets the solution to the state variables of the system of ODEs after the last step. This property gets updated once
        /// Integrator.Integrate is called.
        /// </summary>
        public double[] FinalDependentVariableValues { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this integrator is threadsafe, meaning it can be called simultaneously on multiple threads.
        /// All NumericalIntegrators are marked as non-threadsafe.
        /// </summary>
        public bool IsThreadSafe
        {
            // Stepping rewrites the Initial and Final properties and arrays, so one instance must
            // not be stepped from several threads at once.
            get { return false; }
        }
        #endregion

        #region Construction/Cloning
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected NumericalIntegrator()
        {
            // Defaults. Initialize requires InitialStepSize to be positive.
            Direction = IntegrationSense.Increasing;
            InitialStepSize = 1.0;
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="existingInstance">Integrator to copy.</param>
        /// <param name="context">The context of the clone. This object keeps track of objects that have already been cloned and maintains object references.</param>
        protected NumericalIntegrator(NumericalIntegrator existingInstance, CopyContext context)
        {
            // Registered before any member is copied, so a member that refers back to this
            // integrator maps to the clone instead of being cloned again.
            context.AddObjectMapping(existingInstance, this);
            SystemOfEquations = (DependentVariableDerivatives)context.UpdateReference(existingInstance.SystemOfEquations);
            Direction = existingInstance.Direction;
            InitialStepSize = existingInstance.InitialStepSize;

            InitialIndependentVariableValue = existingInstance.InitialIndependentVariableValue;
            FinalIndependentVariableValue = existingInstance.FinalIndependentVariableValue;
            StepSizeInformation = existingInstance.StepSizeInformation;

            // State arrays are copied, so stepping the clone never changes the original's values.
            // A null array stays null.
            if (existingInstance.InitialDependentVariableValues != null)
            {
                this.InitialDependentVariableValues = new double[existingInstance.InitialDependentVariableValues.Length];
                Array.Copy(existingInstance.InitialDependentVariableValues, InitialDependentVariableValues, InitialDependentVariableValues.Length);
            }
            if (existingInstance.FinalDependentVariableValues != null)
            {
                this.FinalDependentVariableValues = new double[existingInstance.FinalDependentVariableValues.Length];
                Array.Copy(existingInstance.FinalDependentVariableValues, FinalDependentVariableValues, FinalDependentVariableValues.Length);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Perform a single step of integration using the current step size.
        /// </summary>
        public virtual void Integrate()
        {
            Integrate(CurrentStepSize);
        }

        /// <summary>
        /// Performs a single step of integration using the given step size.
        /// </summary>
        /// <param name="stepSize">Step size</param>
        public virtual void Integrate(double stepSize)
        {
            // StartNextStep moves the previous result into the initial values, and Reintegrate
            // works from them. Integrate therefore advances one step, while repeated Reintegrate
            // calls redo the same step.
            StartNextStep();
            Reintegrate(stepSize);
        }

        /// <summary>
        /// Resets the post-integration variables so that an additional call to Integrate will perform a second integration step
        /// that starts with the values generated in the previous step. Allows something like a step-doubling scheme to be implemented.
        /// </summary>
        protected virtual void StartNextStep()
        {
            InitialIndependentVariableValue = FinalIndependentVariableValue;
            // Requires Initialize to have run, since both arrays are null before that. Copies only
            // Dimension entries, because the arrays may be longer after Initialize reuses them.
            Array.Copy(FinalDependentVariableValues, InitialDependentVariableValues, Dimension);
        }

        /// <summary>
        /// Reintegrates the most recent integration step. This method differs from integrate in that it is guaranteed to produce the exact
        /// same result regardless of whether its the first or number of times its called.
        /// </summary>
        /// <param name="stepSize">Step size</param>
        public abstract void Reintegrate(double stepSize);

        /// <summary>
        /// Initializes the integrator with the initial values of the independent and dependent variables. The SystemOfEquations property
        /// must be set before this method is called.
        /// </summary>
        /// <param name="x">Initial value of the independent variable.</param>
        /// <param name="y">Initial value of the dependent variable.</param>
        public virtual void Initialize(double x, double[] y)
        {
            if (SystemOfEquations == null)
                throw new PropertyInvalidException("SystemOfEquations", PropertyInvalidException.PropertyCannotBeNull);

            if (InitialStepSize <= 0)
                throw new PropertyInvalidException("InitialStepSize", PropertyInvalidException.PropertyMustBePositive);

            this.InitialIndependentVariableValue = x;
            // Final equals initial, so the first Integrate starts from x and y.
            this.FinalIndependentVariableValue = x;
            // Resets any Direction set earlier, so a different direction has to be set after this
            // call.
            this.Direction = IntegrationSense.Increasing;

            // y must match the system's dimension exactly.
            if (y.Length != SystemOfEquations.Dimension)
                throw new PropertyInvalidException("SystemOfEquations", Foundation.CoreLocalization.IntegratorDerivativesWrongDimension);

            // Existing arrays are kept when large enough, so they can be longer than Dimension.
            // Loops and copies use Dimension, not Length.
            if (InitialDependentVariableValues == null || InitialDependentVariableValues.Length < Dimension)
                InitialDependentVariableValues = new double[y.Length];

            if (FinalDependentVariableValues == null || FinalDependentVariableValues.Length < Dimension)
                FinalDependentVariableValues = new double[y.Length];

            // Values are copied, not the array, so the caller may reuse y after this call.
            for (int ii = 0; ii < Dimension; ++ii)
            {
                InitialDependentVariableValues[ii] = y[ii];
                FinalDependentVariableValues[ii] = y[ii];
            }
        }

        /// <summary>
        /// Creates a copy of this instance.        
        /// </summary>
        /// <param name="context">The context of the clone. This object keeps track of objects that have already been cloned and maintains object references.</param>
        /// <returns>A deep copy of this instance.</returns>
        public abstract object Clone(CopyContext context);

        #endregion
    }
}
