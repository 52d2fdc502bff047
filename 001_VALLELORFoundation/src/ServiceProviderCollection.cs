using System;
using System.Diagnostics.Contracts;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A collection of IServiceProvider objects with runtime type safety.
    /// </summary>
    /// 
    /// <remarks>
    /// For a list of all members of this type, see
    /// <see cref="ServiceProviderCollection_members">ServiceProviderCollection members</see>.
    /// </remarks>
    /// 
    [CloneMethod(CloneResultType.NewExtensibleObject)]
    [CloneMethodException(CloneMethodExceptionType.CausesNewExtensibleObject)]
    [CloneException(typeof(InvalidOperationException), CloneFailCondition.Always)]
    [CloneException(typeof(ObjectFrozenException), CloneFailCondition.Always)]
    [EnumerateDependenciesMethodException(EnumerateDependenciesMethodExceptionType.EnumeratesNewlyConstructedDependencies)]
    [FreezeMethodEnumeratesDependenciesException(FreezeMethodEnumeratesDependenciesExceptionType.EnumeratesNewlyConstructedDependencies)]
    [FreezeMethod(FreezeMethodType.FreezesAllDependenciesAndEnumericExtensible)]
    [FreezeMethodTouchesOnlyPropertiesException(FreezeMethodTouchesOnlyPropertiesExceptionType.TouchesNonPropertyInstanceFields)]
    public class ServiceProviderCollection : DefinitionalObjectCollection<IServiceProvider>
    {

        #region Constructors
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ServiceProviderCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ServiceProviderCollection type that is a 
        /// copy of the specified instance.
        /// </summary>
        /// 
        /// <param name="existingInstance">
        /// The existing instance to copy.
        /// </param>
        /// 
        /// <param name="context">
        /// Copy Context.
        /// </param>
        /// 
        public ServiceProviderCollection(ServiceProviderCollection existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion Constructors

        #region ICloneWithContext Members

        /// <summary>
        /// Clone an object.
        /// </summary>
        /// 
        /// <param name="context">Cloning context object.</param>
        /// 
        /// <returns>Cloned (deep) copy of object.</returns>
        /// 
        /// <remarks>
        /// Do not invoke this method directly.  It is intended to be
        /// invoked by the object's Clone method.
        /// </remarks>
        /// 
        /// <remarks>DefinitionalObject guarantees that this method is only
        /// called if the object is not frozen, so derived classes
        /// do not have to test for Frozen status in their implementation.</remarks>
        /// 
        [Pure]
        public override object Clone(CopyContext context)
        {
            // Clone goes through the public copy constructor, which passes the context to the base
            // class.
            return new ServiceProviderCollection(this, context);
        }

        #endregion ICloneWithContext Members

        #region DefinitionalObjectCollection<IServiceProvider> Member Overrides

        /// <summary>
        /// Enumerate the dependencies of the DefinitionalObjectCollection derived object.
        /// </summary>
        /// 
        /// <param name="enumerator">Enumerator object.</param>
        /// 
        /// <seealso cref="DefinitionalObject.EnumerateDependenciesOfDefinitionalObjectDerivedObject(DependencyEnumerator)"/>
        protected override void EnumerateDependenciesOfDefinitionalObjectCollectionDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Compute definitional hash code for the DefinitionalObjectCollection derived object.
        /// </summary>
        /// 
        /// <seealso cref="DefinitionalObject.ComputeCurrentDefinitionHashCode"/>
        /// 
        protected override int ComputeCurrentDefinitionHashCodeForDefinitionalObjectCollectionDerivedObject()
        {
            // Fixed value this type contributes to the definition hash; changing it changes the
            // hash of every instance.
            return 0x40F021BA;
        }

        /// <summary>
        /// Checks if two DefinitionalObjectCollection&lt;IServiceProvider&gt; derived objects are definitionally the same.
        /// </summary>
        /// 
        /// <param name="other">
        /// The other DefinitionalObjectCollection to compare against.
        /// </param>
        /// 
        /// <returns>
        /// Returns true if the objects are definitionaly equivalent, otherwise
        /// returns false.
        /// </returns>
        /// 
        protected override bool CheckForSameDefinition(DefinitionalObjectCollection<IServiceProvider> other)
        {
            // This level checks only the type: null or any other
            // DefinitionalObjectCollection<IServiceProvider> type is not the same definition.
            // Subclasses of ServiceProviderCollection pass this check.
            ServiceProviderCollection derivedObject = other as ServiceProviderCollection;
            return derivedObject != null;
        }

        #endregion
    }
}
