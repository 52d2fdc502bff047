using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Represents an object whose position, velocity, acceleration and intermediate-order values are propagated.
    /// </summary>
    /// <remarks>
    /// For optimal efficiency, do not create multiple <see cref="AuxiliaryStateElement" /> objects
    /// that have the same values and parameters.  Note that two <see cref="AuxiliaryStateElement" /> objects
    /// with different parameters may not be compatible.  Therefore, to leverage performance benefits,
    /// share objects of this type among multiple <see cref="IAnalyticPropagator" /> models.
    /// </remarks>
    public abstract class AuxiliaryStateElement : DefinitionalObject
    {
        /// <summary>
        /// Gets the dimension of the state element.
        /// </summary>
        /// <value>An integer representing the state dimension.</value>
        public abstract int Dimension
        {
            get;
        }

        /// <summary>
        /// Gets the order of the <see cref="AuxiliaryStateElement"/>, indicating the number of integrals.
        /// </summary>
        /// <value>An integer representing the state order.</value>
        public abstract int Order
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the <see cref="AuxiliaryStateElement"/>, used to identify it.
        /// </summary>
        /// <value>A string representing the name of the auxiliary state element.</value>
        public string Identification
        {
            get
            {
                return m_identification;
            }

            set
            {
                // Frozen instances reject changes, since the name takes part in definition
                // equality.
                this.ThrowIfFrozen();
                m_identification = value;
            }
        }

        #region Converter

        /// <summary>
        /// Creates a converter instance for converting the coordinate element back and forth between different state data values.
        /// </summary>
        /// <param name="auxiliaryIndices">The indices of the state elements.  
        /// <note type="caution">This array is not cloned, do not modify it during the lifetime of the returned converter.</note></param>
        /// <returns>A converter instance for this <see cref="AuxiliaryStateElement"/>.  If thread safety is required, please create a new converter for each thread.</returns>
        public abstract AuxiliaryStateElementConverter GetConverter(int[] auxiliaryIndices);

        #endregion

        #region Evaluator

        /// <summary>
        /// Creates an <see cref="AuxiliaryStateElementEvaluator"/> that will compute the state values of this object at a specified time.
        /// </summary>
        /// <param name="group">The group to manage this evaluator.</param>
        /// <param name="auxiliaryIndices">The indices of the auxillary state elements.
        /// <note type="caution">This array is not cloned, do not modify it during the lifetime of the returned evaluator.</note></param>
        /// <returns>An <see cref="AuxiliaryStateElementEvaluator"/> for this <see cref="AuxiliaryStateElement"/>.</returns>
        public abstract AuxiliaryStateElementEvaluator GetEvaluator(EvaluatorGroup group, int[] auxiliaryIndices);

        #endregion

        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected AuxiliaryStateElement()
        {
        }

        /// <summary>
        /// Protected copy constructor for derived classes that support Clone.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> to utilize when performing the copy operation.</param>
        protected AuxiliaryStateElement(AuxiliaryStateElement existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The name is copied as-is, so a clone compares equal in identification.
            m_identification = existingInstance.m_identification;
        }

        /// <summary>
        /// Checks whether eventual derived class is in the same definition as another element.
        /// </summary>
        /// <param name="other">The other <see cref="AuxiliaryStateElement"/>.</param>
        /// <returns>Whether the two are in the same definition.</returns>
        protected abstract bool CheckForSameDefinition(AuxiliaryStateElement other);

        /// <summary>
        /// Before computing hashcodes or testing for equality, this method invokes the derived class's
        /// dependency visitor's methods so that it can track information from other objects that
        /// it may depend on.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> with information about the outer enumeration process**.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="enumerator"/> is <c>null</c>.</exception>
        protected abstract void EnumerateDependenciesOfAuxiliaryStateElementDerivedObject(DependencyEnumerator enumerator);

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is in the same definition as the current <see cref="DefinitionalObject"/>.
        /// </summary>
        /// <param name="other">The <see cref="DefinitionalObject"/> to compare with the current <see cref="DefinitionalObject"/>.</param>
        /// <returns><c>true</c> if this instance and <paramref name="other"/> are the same type and represent the same value; 
        /// otherwise, <c>false</c>.</returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            AuxiliaryStateElement o = other as AuxiliaryStateElement;
            // Elements are equal only when both identifications match and the derived class also
            // agrees. Derived checks see only other AuxiliaryStateElement instances.
            return o != null &&
                string.Equals(m_identification, o.m_identification) &&
                this.CheckForSameDefinition(o);
        }

        /// <summary>
        /// This method will be called by the parent container to have the object enumerate
        /// its dependencies.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> with information about the outer enumeration process**.</param>
        /// <remarks>**<paramref name="enumerator"/> passes along information such as whether the enumeration should continue
        /// to <see cref="DefinitionalObject"/>s that dependents depend on.  If you use the <see cref="DependencyEnumerator"/>
        /// reference for invoking <see cref="DefinitionalObject.EnumerateDependencies(DependencyEnumerator)"/> internally via the <see cref="DependencyEnumerator.Enumerate{T}(T)"/>
        /// or related methods, your enumeration will automatically have these properties respected.  However, it is documented
        /// behavior that <see cref="DefinitionalObject.EnumerateDependencies(DependencyEnumerator)"/> can be called with <c>null</c> to have
        /// simple enumeration do <b>non-recursive</b> enumeration.</remarks>
        /// <remarks>Derived classes should use the safe enumeration methods provided on <paramref name="enumerator"/> rather than
        /// invoking <see cref="DefinitionalObject.EnumerateDependencies(DependencyEnumerator)"/> directly.</remarks>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // Sealed, so derived classes report dependencies only through the abstract hook.
            this.EnumerateDependenciesOfAuxiliaryStateElementDerivedObject(enumerator);
        }

        private string m_identification;
    }
}
