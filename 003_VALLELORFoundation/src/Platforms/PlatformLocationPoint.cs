using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
	/// The point that represents a platform's location.
    /// </summary>
    public class PlatformLocationPoint : Geometry.Point
    {
        Platform m_platform;

        /// <summary>
		/// Gets and sets the platform for which to find the location.
        /// </summary>
        public Platform Platform
        {
            get { return m_platform; }
            set { ThrowIfFrozen(); m_platform = value; }
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="PlatformLocationPoint"/> class.
        /// </summary>
        /// <param name="platform">A platform whose location is to be found.</param>
        public PlatformLocationPoint(Platform platform)
        {
            // A null platform is accepted here and only rejected when an evaluator is requested.
            m_platform = platform;
        }

        /// <summary>
        /// Initializes a new PlatformLocationPoint as a copy of an existing one.
        /// </summary>
        /// <param name="existingInstance">The PlatformLocationPoint to duplicate.</param>
        /// <param name="context">The CopyContext for the copy operation.</param>
        protected PlatformLocationPoint(PlatformLocationPoint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The platform is remapped so a copied point follows the copied platform.
            m_platform = context.UpdateReference(existingInstance.m_platform);
        }

        /// <summary>
        /// Returns a copy of this PlatformLocationPoint.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new PlatformLocationPoint(this, context);
        }

        /// <summary>
        /// Enumerates the dependencies.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_platform);
        }

        /// <summary>
        /// Computes the current definition hash code for the
        /// Point-derived portion of this object.
        /// </summary>
        /// <returns>The definition hash code</returns>
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            return HashCode.Combine(825369622,
                DefinitionalObject.GetDefinitionHashCode(this.m_platform));
        }

        /// <summary>
        /// Determines if the two Point objects are the same definition.
        /// </summary>
        /// <param name="other">The other Point.</param>
        /// <returns>Whether the arguments are the same, where neither has a parent.</returns>
        protected override bool CheckForSameDefinition(Geometry.Point other)
        {
            PlatformLocationPoint otherPlatformVector = other as PlatformLocationPoint;
            // Compares the platforms themselves, matching the definition hash code.
            return otherPlatformVector != null &&
                   DefinitionalObject.AreSameDefinition(m_platform, otherPlatformVector.m_platform);
        }

        /// <summary>
        /// Gets an evaluator from this point.
        /// </summary>
        /// <param name="group">
        /// The grouping to which the created evaluator belongs.
		/// </param>
		/// <returns>Evaluator for the platform's location point.</returns>
		/// <exception cref="PropertyInvalidException">Thrown when the
        /// Platform property or its location point is null.</exception>
        public override Geometry.PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Both checks run on each call because the platform and its location point can change
            // until frozen.
            if (m_platform == null)
				throw new PropertyInvalidException("Platform", PropertyInvalidException.PropertyCannotBeNull);
            if (m_platform.LocationPoint == null)
                throw new PropertyInvalidException("Platform", PlatformsLocalization.PlatformHasNullLocationPoint);

			// Delegates to the location point, so the result follows later changes to that point.
			return m_platform.LocationPoint.GetEvaluator(group);
        }
    }
}
