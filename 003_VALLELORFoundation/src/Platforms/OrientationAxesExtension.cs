using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
	/// <summary>
	/// An extension that publishes an <see cref="IOrientationAxesService"/> for 
	/// a <see cref="Platform"/> or any other implementation of
	/// <see cref="System.IServiceProvider"/> that wishes
	/// to participate in Foundation cache freezes.
	/// </summary>
	/// <remarks>
	/// Platform constructors automatically add this extension.
	/// Other applications can add this extension for their own
	/// IServiceProviders to fulfill the
	/// orientation axes portion of the IPlatform's service dependencies.
	/// </remarks>
	public class OrientationAxesExtension
        : ObjectExtension, IOrientationAxesService, ISetOrientationAxesService
    {
        /// <summary>
        /// May be null when built with the parameterless constructor.
        /// </summary>
        Axes m_orientationAxes;

        /// <summary>
        /// Gets or sets the stored orientation axes associated with this extension.
        /// </summary>
        public Axes OrientationAxes
        {
            get { return m_orientationAxes; }
            set { ThrowIfFrozen(); m_orientationAxes = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrientationAxesExtension"/> class.
        /// </summary>
        public OrientationAxesExtension()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrientationAxesExtension"/> class.
        /// </summary>
        /// <param name="orientationAxes">Orientation axes service instance attached to this extension.</param>
		public OrientationAxesExtension(Axes orientationAxes)
        {
            // Goes through the property, so the frozen check also runs here.
            OrientationAxes = orientationAxes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrientationAxesExtension"/> class.
        /// </summary>
        /// <param name="existingInstance">The orientation axes extension to duplicate.</param>
        /// <param name="context">The copy context for the copy operation.</param>
        protected OrientationAxesExtension(OrientationAxesExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The axes are remapped so a copied extension points at the copied axes.
            m_orientationAxes = context.UpdateReference(existingInstance.m_orientationAxes);
        }

        /// <summary>
        /// Returns a copy of this OrientationAxesExtension.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new OrientationAxesExtension(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(this.m_orientationAxes);
        }

        /// <summary>
        /// Computes the current definition hash code for the
        /// ObjectExtension-derived portion of this object.
        /// </summary>
        /// <returns>The definition hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // Only the axes feed the hash, matching the single field compared in
            // CheckForSameDefinition.
            return HashCode.Combine(-248995677,
                DefinitionalObject.GetDefinitionHashCode(this.m_orientationAxes));
        }

        /// <summary>
        /// Determines whether another ObjectExtension is the 
        /// same as this one.
        /// </summary>
        /// <param name="other">The other ObjectExtension.</param>
        /// <returns>Whether the arguments are the same.</returns>
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            OrientationAxesExtension otherParentExtension = other as OrientationAxesExtension;
            return otherParentExtension != null && DefinitionalObject.AreSameDefinition(m_orientationAxes,
                otherParentExtension.m_orientationAxes);
        }
    }
}
