using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// A <see cref="PropagationPointElement"/> defines a forced motion integration. Use this class when
    /// you need to integrate a point that does not have any mass/inertia associated with the
    /// point itself. The point must hold a specific value depending entirely on force/torque specifications.
    /// </summary>
    public abstract class PropagationPointElement : PropagationStateElement
    {
        #region Properties
        /// <summary>
        /// The Point being integrated by this element.
        /// </summary>
        /// <value>The point being integrated by the propagation state.</value>
        public abstract Point IntegrationPoint { get; }

        /// <summary>
        /// The reference frame of the integration point.
        /// </summary>
        /// <value>The reference frame of the integration point.</value>
        public abstract ReferenceFrame IntegrationFrame
        {
            // The frame can be settable while the point is read-only; derived types decide how the
            // two relate.
            get;
            set;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationPointElement"/> class.
        /// </summary>
        public PropagationPointElement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationPointElement"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance being cloned.</param>
        /// <param name="context">Context for cloning.</param>
        protected PropagationPointElement(PropagationPointElement existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Nothing to clone.
        }

        #endregion

        #region Internal and Private Methods
        /// <summary>
        /// Enumerates over all child dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">This method should call the <see cref="DependencyEnumerator.Invoke(IDefinitional)" /> method with each dependency of this instance.</param>
        protected sealed override void EnumerateDependenciesOfPropagationStateElementDerivedObject(DependencyEnumerator enumerator)
        {
            // This is sealed so every derived point element reports its dependencies through one
            // abstract hook, which it cannot skip.
            EnumerateDependenciesOfPropagationPointElementDerivedObject(enumerator);
        }

        /// <summary>
        /// Enumerates over all child dependencies of this instance.
        /// </summary>
        /// <param name="enumerator">This method should call the <see cref="DependencyEnumerator.Invoke(IDefinitional)" /> method with each dependency of this instance.</param>
        protected abstract void EnumerateDependenciesOfPropagationPointElementDerivedObject(DependencyEnumerator enumerator);
        #endregion
    }
}
