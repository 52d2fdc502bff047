using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Defines a numerical integrator that can perform an integration step from an initial time and
    /// initial state and predict what the state and derivatives will be at the same time.
    /// </summary>
    public abstract class MultipleStepIntegrator : NumericalIntegrator
    {
        #region Abstract Method Declarations
        /// <summary>
        /// This method allows the integration user to perform corrections on the saved derivatives computed in the current
        /// integration step. This method is called after any correction of the state variable is performed by the integrator
        /// user, in case the user wants to update the corresponding derivatives.
        /// <param name="derivativeCorrections">The corrections that were to be made to the current solution by the
        /// constant-state approach method
        /// before they are actually accepted as the new solution. Is
        /// the actual delta that would have been applied to the state
        /// parameters.</param>
        /// </summary>
        /// <remarks>This is needed because the integrator saves the initial derivatives used by the step, and a separate method call mechanism
        /// if needed to allow the user of the integrator to make corrections that should also be applied to these derivatives because making
        /// a correction without correcting the derivatives could result in an apparent discontinuity in future steps.
        /// This method is intended to be called from within the code that integrates a spacecraft.</remarks>
        public abstract void UpdateSavedDerivatives(double[] derivativeCorrections);

        #endregion

        #region Construction/Cloning
        /// <summary>
        /// Default Constructor
        /// </summary>
        protected MultipleStepIntegrator() : base()
        {
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        /// <param name="existingInstance">the existing instance</param>
        /// <param name="context">The context of the clone. This object keeps track of objects that have already been cloned and maintains object references.</param>        
        protected MultipleStepIntegrator(MultipleStepIntegrator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion
    }
}
