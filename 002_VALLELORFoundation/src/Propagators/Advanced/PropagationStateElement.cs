using System;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Represents an element in the integration vector being propagated by a <see cref="NumericalPropagator"/> or an <see cref="FixedStepNumericalPropagator"/>. Common
    /// examples include the state of a spacecraft's 6-element Cartesian state vector or the accumulated error for a sensor.
    /// </summary>
    public abstract class PropagationStateElement : VALLELOR.Foundation.Infrastructure.DefinitionalObject
    {
        /// <summary>
        /// Copied by the copy constructor and compared in the definition check, along with the
        /// output flag.
        /// </summary>
        private string m_identification;
        private bool m_includeHighestDerivativeInOutput;

        #region Properties
        /// <summary>
        /// Gets the dimension of a <see cref="PropagationStateElement">propagation state element</see>.
        /// </summary>
        public abstract int Dimension { get; }

        /// <summary>
        /// Gets the highest order derivative of the state that the integrator must keep track of to correctly propagate. For example, a Cartesian state that incorporates acceleration
        /// but not jerk in its apparent dynamics would have order of 3 because one needs accceleration to propagate position, and one needs velocity to propagate acceleration.
        /// </summary>
        public abstract int Order { get; }

        /// <summary>
        /// Gets or sets the parameter that will be integrated and set on each propagation step.
        /// </summary>
        /// <exception cref="VALLELOR.Foundation.ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public abstract PropagationStateParameter StateParameter { get; set; }

        /// <summary>
        /// Gets or sets the identification that will be used to map this state with state information in a state converter.
        /// </summary>
        /// <exception cref="VALLELOR.Foundation.ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public string Identification
        {
            get { return m_identification; }
            // Setters check for frozen first, so a frozen element's definition cannot change.
            set { ThrowIfFrozen(); m_identification = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include the highest derivative in the propagator's output messages. The highest derivative is always used for integration and is
        /// included in the propagator's output message if this value is <c>true</c>.
        /// </summary>
        /// <exception cref="VALLELOR.Foundation.ChangeNotAllowedException">Thrown when trying to set the value on a frozen instance.</exception>
        public bool IncludeHighestDerivativeInOutput
        {
            get { return m_includeHighestDerivativeInOutput; }
            set { ThrowIfFrozen(); m_includeHighestDerivativeInOutput = value; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateElement"/> class.
        /// </summary>
        protected PropagationStateElement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateElement"/> class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance being copied.</param>
        /// <param name="context">The context of the requested copy.</param>
        protected PropagationStateElement(PropagationStateElement existingInstance, VALLELOR.Foundation.Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            // Derived state such as the StateParameter is copied by the derived class
            // constructors, not here.
            m_identification = existingInstance.m_identification;
            m_includeHighestDerivativeInOutput = existingInstance.m_includeHighestDerivativeInOutput;
        }

        #region VALLELOR.Foundation.Infrastructure.DefinitionalObject
        /// <summary>
        /// This definition consists of the base <see cref="PropagationStateElement"/>, the <see cref="Identification"/> string,
        /// and optionally the <see cref="IncludeHighestDerivativeInOutput"/> flag, plus the definitions of
        /// all the aggregated objects returned by <see cref="VALLELOR.Foundation.Infrastructure.DefinitionalObject.EnumerateDependencies"/> which is implemented by derived types.
        /// </summary>
        /// <param name="other">The object to test for equivalence with this instance.</param>
        /// <returns>True if the object defines an equivalent type.</returns>
        protected sealed override bool CheckForSameDefinition(VALLELOR.Foundation.Infrastructure.DefinitionalObject other)
        {
            // Any other type fails the match. The last call binds to the abstract overload because
            // elem is typed as PropagationStateElement.
            PropagationStateElement elem = other as PropagationStateElement;
            return (elem != null)
                && string.Equals(m_identification, elem.m_identification)
                && m_includeHighestDerivativeInOutput == elem.m_includeHighestDerivativeInOutput
                && CheckForSameDefinition(elem);
        }
        #endregion

        #region IDependencies
        /// <summary>
        /// Enumerates all the objects aggregated by this instance.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator to use to do the enumeration.</param>
        public sealed override void EnumerateDependencies(VALLELOR.Foundation.Infrastructure.DependencyEnumerator enumerator)
        {
            // Sealed, so derived types report dependencies only through the abstract hook and
            // cannot bypass this entry point.
            EnumerateDependenciesOfPropagationStateElementDerivedObject(enumerator);
        }
        #endregion

        #region Protected/Abstract members to be overriden
        /// <summary>
        /// Compares this instance with another instance of the exact same Type to see if its definition matches.
        /// </summary>
        /// <param name="other">The instance to which to compare.</param>
        /// <returns>Whether or not they define for an equivalent type to instantiate.</returns>
        protected abstract bool CheckForSameDefinition(PropagationStateElement other);

        /// <summary>
        /// Enumerates all the objects aggregated by this derived instance.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator to use to do the enumeration.</param>
        protected abstract void EnumerateDependenciesOfPropagationStateElementDerivedObject(VALLELOR.Foundation.Infrastructure.DependencyEnumerator enumerator);

        /// <summary>
        /// Gets a <see cref="PropagationStateElementConverter">state element converter</see> that converts back and forth between the <see cref="PropagationStateElement">propagation state element</see>
        /// and its time-dependent form.
        /// </summary>
        /// <returns>A <see cref="PropagationStateElementConverter">state element converter</see> that converts back and forth between the <see cref="PropagationStateElement">propagation state element</see>
        /// and its time-dependent form.</returns>
        /// <param name="group">The <see cref="EvaluatorGroup"/> to use to include the evaluators needed by this <see cref="PropagationStateElement"/>.</param>
        /// <param name="stateInputIndices">The array form of the propagation state indices to use for calculating the initial conditions.</param>
        /// <exception cref="System.NullReferenceException">Thrown when <paramref name="group"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="stateInputIndices"/> is null.</exception>
        public abstract PropagationStateElementConverter GetConverter(VALLELOR.Foundation.EvaluatorGroup group, Motion<int[]> stateInputIndices);

        /// <summary>
        /// Gets a <see cref="PropagationStateElementEvaluator">derivative evaluator</see> that will add contributions to the derivatives.
        /// </summary>
        /// <returns>A <see cref="PropagationStateElementEvaluator">derivative evaluator</see> that will add contributions to the derivatives.</returns>
        /// <param name="group">The <see cref="EvaluatorGroup"/> to use to include the evaluators needed by this <see cref="PropagationStateElement"/>.</param>
        /// <exception cref="System.NullReferenceException">Thrown when <paramref name="group"/> is null.</exception>
        public abstract PropagationStateElementEvaluator GetDerivatives(EvaluatorGroup group);

        /// <summary>
        /// Gets an <see cref="IUpdatePriorToStep"/> number-crunching object that will run prior to each propagation step to recompute values needed during the step.
        /// </summary>
        /// <returns>An <see cref="IUpdatePriorToStep"/> number-crunching object that will run prior to each propagation step to recompute values needed during the step,
        /// or <c>null</c> if no number crunching needs to be done once per step.</returns>
        /// <param name="group">The <see cref="VALLELOR.Foundation.EvaluatorGroup"/> to use to include the evaluators needed for this <see cref="PropagationStateElement"/>.</param>
        public virtual IUpdatePriorToStep GetStateUpdater(EvaluatorGroup group)
        {
            // Default means no per-step recomputation. Overrides return an updater only when
            // something must run once per step.
            return null;
        }
        #endregion
    }
}
