using System;
using System.Linq;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// An extension object that can be added to an VALLELOR.Foundation.Celestial.CentralBody to set and 
    /// retrieve the location point covariance for a platform or sensor. 
    /// </summary>
    /// <seealso cref="VALLELOR.Foundation.Geometry.ILocationPointCovarianceService"/>
    public class LocationPointCovarianceExtension : ObjectExtension, ILocationPointCovarianceService
    {
        #region Fields

        /// <summary>
        /// May be null; the dependency, equality and hash code all pass it to DefinitionalObject
        /// helpers or the enumerator without a null check here.
        /// </summary>
        private DynamicCovariance3By3 m_locationPointCovariance;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="VALLELOR.Foundation.Geometry.DynamicCovariance3By3"/> instance.
        /// </summary>
        /// <exception cref="ObjectFrozenException">This instance is <see cref="ObjectExtensibility.IExtensible.IsFrozen"/> and therefore cannot be changed.</exception>
        public DynamicCovariance3By3 LocationPointCovariance
        {
            get { return m_locationPointCovariance; }
            set
            {
                // Set value only if not frozen
                ThrowIfFrozen();
                // Stored as given with no null check; the frozen check above stops changes after
                // the definition may have been hashed.
                m_locationPointCovariance = value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="LocationPointCovarianceExtension"/> instance.
        /// </summary>
        public LocationPointCovarianceExtension()
            : base()
        {
        }
        /// <summary>
        /// Initializes a new <see cref="LocationPointCovarianceExtension"/> instance.
        /// </summary>
        /// <param name="covariance">
        /// Specifies a <see cref="DynamicCovariance3By3"/> instance that will be associated with the extension object.
        /// </param>
        public LocationPointCovarianceExtension(DynamicCovariance3By3 covariance)
        {
            // The constructor skips the frozen check because a new extension cannot yet be frozen.
            m_locationPointCovariance = covariance;
        }
        #endregion

        #region Cloning

        /// <summary>
        /// Initializes a new <see cref="LocationPointCovarianceExtension"/> instance that is a deep copy, or clone, of an existing instance.
        /// </summary>
        /// <param name="existingInstance">
        /// The <see cref="LocationPointCovarianceExtension"/> instance to clone.
        /// </param>
        /// <param name="context">
        /// The context for the cloning operation.
        /// </param>
        protected LocationPointCovarianceExtension(LocationPointCovarianceExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Passes through the copy context so one covariance shared by several cloned objects
            // becomes a single copy.
            m_locationPointCovariance = context.UpdateReference(existingInstance.m_locationPointCovariance);
        }

        /// <summary>
        /// Initializes a new <see cref="LocationPointCovarianceExtension"/> instance that is a deep copy, or clone, of this instance.  All
        /// members will be copied recursively.  If member objects themselves are cloneable, they will also be cloned.
        /// If a context is passed in and a particular member will be cloned, the context will be consulted to see 
        /// if the member has already been cloned.  If so, cloning of that member is skipped and a reference to the
        /// already-clone object will be used.  
        /// </summary>
        /// <param name="context">
        /// Stores information about the objects that have been cloned so far.  If <c>null</c> is passed in,
        /// a new <see cref="CopyContext"/> will be created.
        /// </param>
        /// <returns>
        /// Returns a deep copy, or clone, of this object.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new LocationPointCovarianceExtension(this, context);
        }
        #endregion

        #region Dependencies and Cloning
        /// <summary>
        /// Enumerates all of the dependencies of the object passed into this method. The dependencies are enumerated via the
        /// methods on the <see cref="DependencyEnumerator"/> class.
        /// </summary>
        /// <param name="enumerator">
        /// The object enumerator.
        /// </param>
        /// <seealso cref="DependencyCollector"/>
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
            // The covariance is the only field, so it is the only dependency reported.
            enumerator.Enumerate(m_locationPointCovariance);
        }

        #endregion

        #region DefinitionalObject Implementation

        /// <summary>
        /// When overridden in a derived class, returns <c>true</c> if this object has the same definition as the given object.
        /// This method is only called after it has been verified that the objects are on the same hash chain by comparing their
        /// <see cref="ObjectExtension.DefinitionHashCode"/> and their <see cref="DefinitionalObject.DefinitionInfo"/>.  
        /// </summary>
        /// <param name="other">
        /// The other object to compare for equality.  This parameter will not be null, and will be of the same derived type as this object.
        /// The base method checks this and returns <c>false</c> if it is not true.
        /// </param>
        /// <returns>
        /// True if the objects have the same definition, false if otherwise.
        /// </returns>
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            LocationPointCovarianceExtension otherObj = other as LocationPointCovarianceExtension;
            if (otherObj == null)
                return false;

            // Equality holds only on the covariance definition, which matches the single field
            // hashed below.
            return DefinitionalObject.AreSameDefinition(m_locationPointCovariance, otherObj.m_locationPointCovariance);
        }
        #endregion

        #region Hash Code Computation
        /// <summary>
        /// When overridden in a derived class, computes the current definitional hash code for this object.  That is, the hash
        /// code for the current state of this object, not accounting for the possibility for a hash code change in the future due
        /// to a public property change.
        /// </summary>
        /// <remarks>
        /// This method is called only when needed by <see cref="DefinitionalObject.DefinitionHashCode"/>, whose documentation should be
        /// consulted for important details regarding hash codes.  Furthermore, it is recommended that all directly derived 
        /// classes of <see cref="ObjectExtension"/> call this method to combine their fields
        /// into a hash code.  Use the utility method <see cref="HashCode.Combine(int,int,int,int,int,int,object,object,object,object,object)" /> 
        /// or <see cref="HashCode.Combine(int,int)" /> to combine together hash codes from the fields that contribute 
        /// to this object's definitional equality.  This method will always be called on an object before 
        /// that object has ever been hashed, but that might occur in a different thread, so <see cref="DefinitionHashCodes.NoDefinitionHashCode"/>
        /// should be avoided where possible.  If it is needed due to no other information being available, 
        /// or any subsequent changes in the object or its dependencies, the same result should be returned.  
        /// The result should also have the same value on every computer, so <see cref="Object.GetHashCode"/> cannot be directly called 
        /// because it may give different results on different computers.
        /// </remarks>
        /// <returns>
        /// The definitional hash code of this object.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The fixed type constant keeps this hash apart from other extensions; it must not
            // change or stored hashes stop matching.
            return HashCode.Combine(1695981982, DefinitionalObject.GetDefinitionHashCode(m_locationPointCovariance));
        }
        #endregion
    }
}
