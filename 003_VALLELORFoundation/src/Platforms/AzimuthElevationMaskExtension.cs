using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Terrain;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// Attaches a terrain azimuth-elevation mask to an object through IAzimuthElevationMaskService;
    /// the mask may be null and nothing here checks it.
    /// </summary>
    public class AzimuthElevationMaskExtension : ObjectExtension, IAzimuthElevationMaskService
    {
        private IAzimuthElevationMask m_mask;

        public IAzimuthElevationMask Mask
        {
            get { return m_mask; }

            set
            {
                ThrowIfFrozen();
                m_mask = value;
            }
        }

        public AzimuthElevationMaskExtension()
        {
        }

        public AzimuthElevationMaskExtension(IAzimuthElevationMask mask)
        {
            m_mask = mask;
        }

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to initialize a new instance that is a copy of it; or null to leave the instance uninitialized (this is a prototype).</param>
        /// <param name="context">The <see cref="CopyContext"/> to use.</param>
        protected AzimuthElevationMaskExtension(AzimuthElevationMaskExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The mask is remapped through the copy context, so copies share it or get a copy as
            // the context chooses.
            m_mask = context.UpdateReference(existingInstance.m_mask);
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new AzimuthElevationMaskExtension(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // Equal masks give equal hashes, matching CheckForSameDefinition, which compares only
            // the mask.
            return HashCode.Combine(803518495, DefinitionalObject.GetDefinitionHashCode(m_mask));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            var otherMask = other as AzimuthElevationMaskExtension;
            return otherMask != null && DefinitionalObject.AreSameDefinition(m_mask, otherMask.m_mask);
        }
    }
}
