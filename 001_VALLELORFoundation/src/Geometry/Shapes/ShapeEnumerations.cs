namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Where a segment of a sensor projection's boundary lies.
    /// </summary>
    public enum SensorProjectionBoundaryType
    {
        /// <summary>The segment lies in space, beyond the central body's limb.</summary>
        Space,

        /// <summary>The segment lies on the central body's surface.</summary>
        Surface,
    }

    /// <summary>
    /// Names the kinds of boundary segment met while walking a sensor projection's boundary.
    /// </summary>
    internal static class BoundarySegmentType
    {
        /// <summary>
        /// The kind of the first part of a boundary segment cut by the limb: the part on the
        /// surface, which begins where the boundary comes in across the limb.
        /// </summary>
        public const SensorProjectionBoundaryType FirstPartOfBoundarySegment = SensorProjectionBoundaryType.Surface;
    }

    /// <summary>
    /// What the value of an enclosure function measures.
    /// </summary>
    public enum EnclosureFunctionType
    {
        /// <summary>An angle from the axis of a cone-like volume.</summary>
        ConeAngle,

        /// <summary>Any other measure: only its sign tells inside from outside.</summary>
        Other,
    }
}
