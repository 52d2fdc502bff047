using System.Collections.Generic;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// An extension object that contains an <see cref="EllipsoidSurfaceRegion" /> on a <see cref="CentralBody" />.
    /// This is an object to be added to <see cref="ExtensibleObject" /> instances that may be
    /// on a surface for many simulation objects that may wish to calculate their observable or viewable
    /// area on a <see cref="CentralBody" />.
    /// </summary>
    public class CentralBodySurfaceRegion : ObjectExtension, ICentralBodySurfaceRegionService
    {
        #region Fields

        private EllipsoidSurfaceRegion m_surfaceRegion;
        private CentralBody m_centralBody;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the <see cref="EllipsoidSurfaceRegion" /> object.
        /// </summary>
        /// <exception cref="FrozenException">This instance is frozen.</exception>
        public EllipsoidSurfaceRegion SurfaceRegion
        {
            get { return m_surfaceRegion; }
            set
            {
                ThrowIfFrozen();
                m_surfaceRegion = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="CentralBody" /> containing the object.
        /// </summary>
        /// <exception cref="FrozenException">This instance is frozen.</exception>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        public CentralBodySurfaceRegion()
        {
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="centralBody">The central body of the surface region.</param>
        /// <param name="points">The collection of points on the <paramref name="centralBody"/> that enclose the surface region.</param>
        /// <exception cref="ArgumentException">There are less than 3 points specified.</exception>
        /// <remarks>This route uses <see cref="EllipsoidSurfaceRegion.CreateRegionUsingDiscreteGeodesics"/> to create
        /// the <see cref="EllipsoidSurfaceRegion"/> object.</remarks>
        public CentralBodySurfaceRegion(CentralBody centralBody,
            IEnumerable<Cartographic> points)
            : this(centralBody, EllipsoidSurfaceRegion.CreateRegionUsingDiscreteGeodesics(centralBody.Shape, points))
        {
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="centralBody">The central body of the surface region.</param>
        /// <param name="surfaceRegion">The <see cref="EllipsoidSurfaceRegion" /> object.</param>
        public CentralBodySurfaceRegion(CentralBody centralBody, EllipsoidSurfaceRegion surfaceRegion)
        {
            m_surfaceRegion = surfaceRegion;
            m_centralBody = centralBody;
        }

        /// <summary>
        /// Constructs a new instance as a duplicate of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance to duplicate.</param>
        /// <param name="context">The context controlling the copy operation.</param>
        protected CentralBodySurfaceRegion(CentralBodySurfaceRegion existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // UpdateReference is used for both fields, so the copy shares the region and central
            // body unless the context holds copies of them. Neither field is cloned here.
            m_surfaceRegion = context.UpdateReference(existingInstance.m_surfaceRegion);
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new instance that is a copy of the current instance.
        /// </summary>
        /// <param name="context">The context controlling the copy operation.</param>
        /// <returns>
        /// A new instance that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new CentralBodySurfaceRegion(this, context);
        }

        /// <summary>
        /// This should be the object's list of all references to DefinitionalObjects so algorithms like freeze
        /// can function correctly.
        /// </summary>
        /// <param name="enumerator">The enumerate functor called on each reference within the instance.</param>
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
            // Only the central body is reported as a dependency. The surface region is not, so
            // freezing and similar walks do not reach it through this extension.
            enumerator.Enumerate(m_centralBody);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Computes the hash code of only the definitional data of this object extension.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // The fixed first value keeps this extension's hash apart from other types that
            // combine the same fields. The fields hashed here are the ones CheckForSameDefinition
            // compares.
            return HashCode.Combine(
                1940575476,
                GetDefinitionHashCode(m_centralBody),
                GetDefinitionHashCode(m_surfaceRegion));
        }

        /// <summary>
        /// Checks the provided instance for the same definition as this instance.
        /// </summary>
        /// <returns>
        /// True if both instances describe the same definition; false otherwise.
        /// </returns>
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            CentralBodySurfaceRegion c = other as CentralBodySurfaceRegion;

            // Both the central body and the region have to match by definition. Two empty
            // instances with null fields compare equal whenever AreSameDefinition treats two nulls
            // as the same.
            return c != null
                   && AreSameDefinition(m_centralBody, c.m_centralBody)
                   && AreSameDefinition(m_surfaceRegion, c.m_surfaceRegion);
        }

        #endregion
    }
}
