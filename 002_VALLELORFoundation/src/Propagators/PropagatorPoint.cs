using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Describes a point that has been propagated and creates an evaluator for that propagated point.
    /// </summary>
    public abstract class PropagatorPoint : Point
    {
        #region Private Members

        /// <summary>
        /// Typed as object so any kind of propagator can back a point. The value is not checked for
        /// null here.
        /// </summary>
        private object m_propagator;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagatorPoint" /> class.
        /// </summary>
        /// <param name="propagator">The propagator.</param>
        protected PropagatorPoint(object propagator)
        {
            m_propagator = propagator;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagatorPoint" /> class as a clone of the specified instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Manages the copying process.</param>
        protected PropagatorPoint(PropagatorPoint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The context maps the propagator onto its copy when one exists, so a cloned point
            // tracks a cloned propagator.
            m_propagator = context.UpdateReference(existingInstance.m_propagator);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the propagator that is being used to calculate this point's value.
        /// </summary>
        public object Propagator
        {
            get
            {
                return m_propagator;
            }
        }

        #endregion

        #region ComputeCurrentDefinitionHashCode Method

        /// <summary>
        /// Computes the current definition hash code for this instance from the hash code of the derived
        /// object and the definition hash code of the propagator.
        /// </summary>
        /// <returns>
        /// The definition hash code for this instance
        /// </returns>
        protected sealed override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // Sealed so the propagator's definition always takes part in the hash, whatever the
            // derived type adds.
            return HashCode.Combine(ComputeCurrentDefinitionHashCodeForPropagatorPointDerivedObject(), GetDefinitionHashCode(m_propagator));
        }

        /// <summary>
        /// Computes the part of the definition hash code that belongs to the derived object.
        /// </summary>
        /// <returns>The hash code of the derived object's definition.</returns>
        protected abstract int ComputeCurrentDefinitionHashCodeForPropagatorPointDerivedObject();

        #endregion

        #region ComputeDependentDefinitionalObjects Method

        /// <summary>
        /// Enumerates the <see cref="DefinitionalObject" />s on which this one depends.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator" />.</param>
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            // The propagator held here is enumerated at this level, as it takes part in the hash,
            // and then the derived type's own dependencies.
            enumerator.EnumerateAnyObject(m_propagator);
            EnumerateDependenciesOfPropagatorPointDerivedObject(enumerator);
        }

        /// <summary>
        /// Adds to the list of dependent objects the dependencies that this instance owns.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to which dependencies should be added.</param>
        protected abstract void EnumerateDependenciesOfPropagatorPointDerivedObject(
            DependencyEnumerator enumerator);

        #endregion
    }
}
