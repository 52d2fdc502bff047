using VALLELOR.Foundation;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Provides a location point to which the attached instance.
    /// </summary>
    /// <threadsafety>
    /// This type is completely thread safe and its members can be called from multiple threads without any synchronization.
    /// </threadsafety>
    public class LocationPointExtension : ObjectExtension, ILocationPointService
    {
        /// <summary>
        /// The point this extension exposes through ILocationPointService. It may be null, as the
        /// parameterless constructor never sets it.
        /// </summary>
        private Point m_locationPoint;

        /// <summary>
        /// Gets or sets the physical point of this location.
        /// </summary>
        /// <value>The point which forms this location.</value>
        /// <exception cref="ObjectFrozenException">Property cannot be set because the instance is frozen.</exception>
        public Point LocationPoint
        {
            get { return m_locationPoint; }
            set
            {
                ThrowIfFrozen();
                m_locationPoint = value;
            }
        }

        /// <summary>
        /// Initializes a new <see cref="LocationPointExtension" /> instance.
        /// </summary>
        public LocationPointExtension()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="LocationPointExtension" /> instance.
        /// </summary>
        /// <param name="locationPoint">The point to attach to this extension.</param>
        public LocationPointExtension(Point locationPoint)
        {
            // Goes through the property, so ThrowIfFrozen runs, which a new instance passes.
            LocationPoint = locationPoint;
        }

        #region Clone
        /// <summary>
        /// Initializes a new <see cref="LocationPointExtension" /> instance as a
        /// copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance being used as the basis for the new <see cref="LocationPointExtension" />
        /// instance.</param>
        /// <param name="context">The mapping of the copied instances within the object
        /// graph being copied.</param>
        protected LocationPointExtension(LocationPointExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Mapped through the copy context, so a point shared elsewhere in the copied graph
            // stays shared.
            m_locationPoint = context.UpdateReference(existingInstance.m_locationPoint);
        }

        /// <summary>
        /// Returns a new instance of <see cref="LocationPointExtension"/>
        /// that is a copy of this instance.
        /// </summary>
        /// <param name="context">The mapping of the copied instances within the object
        /// graph being copied.</param>
        /// <returns>The new <see cref="LocationPointExtension" /> instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new LocationPointExtension(this, context);
        }
        #endregion

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
            // The point is the only dependency, so a change to it changes this extension's
            // definition.
            enumerator.Enumerate(m_locationPoint);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The seed separates this type's hash from other extensions. The point is the only
            // field, matching CheckForSameDefinition.
            return HashCode.Combine(-923679342,
                                    DefinitionalObject.GetDefinitionHashCode(m_locationPoint));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            var otherExtension = other as LocationPointExtension;
            return otherExtension != null && 
                DefinitionalObject.AreSameDefinition(m_locationPoint, otherExtension.m_locationPoint);
        }
    }
}
