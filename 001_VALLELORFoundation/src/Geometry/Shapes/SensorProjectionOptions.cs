using VALLELOR.Foundation.Infrastructure;
using System;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Controls how the sensor extent will be projected relative to the Target object.
    /// </summary>
    public class SensorProjectionOptions : DefinitionalObject
    {
        /// <summary>
        /// Projection type to project the arc altitudes.
        /// </summary>
        private SensorSpaceProjection m_spaceProjectionType;

        /// <summary>
        /// Distance to project the sensor trace or arc altitudes into space (meters).
        /// </summary>
        private double m_spaceProjectionDistance;

        /// <summary>
        /// Gets or sets the type of projection the sensor trace or arc altitudes should use
        /// if any at the extent of the <see cref="RadialArc"/>.  This is typically necessary for trace visualization;
        /// while, arc altitudes can reach space naturally depending on the shape of the <see cref="SensorShape"/>.
        /// </summary>
        public SensorSpaceProjection SpaceProjectionType
        {
            get
            {
                return m_spaceProjectionType;
            }
            set
            {
                // Once the instance is frozen, any change throws, so a frozen definition cannot
                // drift after it is shared.
                ThrowIfFrozen();
                m_spaceProjectionType = value;
            }
        }

        /// <summary>
        /// Gets or sets the distance to project the sensor trace or arc altitudes of a segment
        /// into space.
        /// </summary>
        public double SpaceProjectionDistance
        {
            get
            {
                return m_spaceProjectionDistance;
            }
            set
            {
                ThrowIfFrozen();
                m_spaceProjectionDistance = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorProjectionOptions" /> class.
        /// </summary>
        public SensorProjectionOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorProjectionOptions" /> class with
        /// the specified <see cref="SpaceProjectionType"/> and <see cref="SpaceProjectionDistance"/>.
        /// </summary>
        /// <param name="spaceProjection">
        /// Type of the space projection used in the projecting the sensor trace or arc altitudes of a segment into space.
        /// </param>
        /// <param name="spaceProjectionDistance">
        /// Distance to project the sensor trace or arc altitudes of a segment into space.
        /// </param>
        public SensorProjectionOptions(SensorSpaceProjection spaceProjection, double spaceProjectionDistance)
        {
            // The constructor goes through the setters rather than the fields, so it uses the same
            // frozen check.
            SpaceProjectionType = spaceProjection;
            SpaceProjectionDistance = spaceProjectionDistance;
        }

        /// <summary>
        /// Clones an existing instance of the <see cref="SensorProjectionOptions" /> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to be cloned.</param>
        /// <param name="context">
        /// The context to use while copying.
        /// Normally, <see cref="VALLELOR.Foundation.Infrastructure.DefinitionalObject.Clone(CopyContext)"/> is called
        /// to clone an existing instance.  <see cref="VALLELOR.Foundation.Infrastructure.DefinitionalObject.Clone(CopyContext)"/> then
        /// creates a <see cref="CopyContext" /> that is passed to this constructor.
        /// </param>
        protected SensorProjectionOptions(SensorProjectionOptions existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both fields are plain values, so they are copied directly with no reference updating
            // through the context.
            m_spaceProjectionType = existingInstance.m_spaceProjectionType;
            m_spaceProjectionDistance = existingInstance.m_spaceProjectionDistance;
        }

        /// <summary>
        /// Checks to see if this instance is the same definition as another instance.
        /// </summary>
        /// <param name="other">The other instance to compare against.</param>
        /// <returns>
        /// True if this instance has the same definition as <paramref name="other" />; otherwise, false.
        /// </returns>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            SensorProjectionOptions typedOther = other as SensorProjectionOptions;
            // Distances compare with exact double equality, so values that differ only by rounding
            // count as different definitions.
            return typedOther != null &&
            m_spaceProjectionType == typedOther.m_spaceProjectionType &&
            m_spaceProjectionDistance == typedOther.m_spaceProjectionDistance;
        }

        /// <summary>
        /// Returns the hash code for this instance.  This does not create a cached
        /// hash code; it computes it from scratch.
        /// </summary>
        /// <returns>
        /// The computed hash code.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // The fixed seed separates this type's hash. The two fields hashed must match the two
            // fields compared in CheckForSameDefinition, or equal definitions could hash
            // differently.
            return HashCode.Combine(
            1821111438,
            m_spaceProjectionType.GetHashCode(),
            m_spaceProjectionDistance.GetHashCode());
        }

        /// <summary>
        /// Creates a new instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="context">Context for how the copy should be made.</param>
        /// <returns>A copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new SensorProjectionOptions(this, context);
        }

        /// <summary>
        /// Enumerates the direct references that this instance holds on other <see cref="DefinitionalObject"/>
        /// instances.
        /// </summary>
        /// <param name="enumerator">An instance of <see cref="DependencyEnumerator"/> that is executing this call.</param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
        }
    }
}
