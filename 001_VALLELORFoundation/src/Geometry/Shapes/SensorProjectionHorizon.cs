namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Determines the start and stop of a horizon contributing to the sensor footprint.  This also keeps track of the
    /// next and previous horizon providing geometry along the sensor's boundary.
    /// </summary>
    public class SensorProjectionHorizon
    {
        /// <summary>
        /// Gets or sets the boundary.
        /// </summary>
        /// <value>
        /// The boundary.
        /// </value>
        public SensorProjectionBoundary Boundary { get; set; }

        /// <summary>
        /// Gets or sets the start arc length.
        /// </summary>
        /// <value>
        /// The start arc length.
        /// </value>
        public double StartArcLength { get; set; }

        /// <summary>
        /// Gets or sets the end arc length.
        /// </summary>
        /// <value>
        /// The end arc length.
        /// </value>
        public double EndArcLength { get; set; }

        /// <summary>
        /// Gets or sets the index of the boundary curve segment.
        /// </summary>
        /// <value>
        /// The index of the boundary curve segment.
        /// </value>
        public int BoundaryCurveSegmentIndex { get; set; }

        /// <summary>
        /// Gets or sets the boundary for the previous or next horizon.
        /// </summary>
        /// <value>
        /// The previous or next boundary.
        /// </value>
        public SensorProjectionHorizon AdjacentHorizon { get; set; }
    }
}
