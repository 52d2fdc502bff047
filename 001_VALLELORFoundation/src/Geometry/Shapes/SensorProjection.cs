namespace VALLELOR.Foundation.Geometry.Shapes
{

    /// <summary>
    /// Describes projection of sensor coverage on surface and space.
    /// </summary>
    public class SensorProjection
    {
        private SensorProjectionBoundaryCollection m_surfaceBoundaries;
        private SensorProjectionBoundaryCollection m_spaceBoundaries;

        /// <summary>
        /// Sensor coverage projection on surface.
        /// </summary>
        public SensorProjectionBoundaryCollection SurfaceBoundaries
        {
            get { return m_surfaceBoundaries; }
        }

        /// <summary>
        /// Sensor coverage projection in space.
        /// </summary>
        public SensorProjectionBoundaryCollection SpaceBoundaries
        {
            get { return m_spaceBoundaries; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorProjection"/> class.
        /// </summary>
        public SensorProjection()
        {
            // A default-built projection starts with empty collections, so neither property
            // returns null.
            m_surfaceBoundaries = new SensorProjectionBoundaryCollection();
            m_spaceBoundaries = new SensorProjectionBoundaryCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorProjection"/> class.
        /// </summary>
        /// <param name="surfaceBoundaries">Sensor coverage projection on surface.</param>
        /// <param name="spaceBoundaries">Sensor coverage projection in space</param>
        public SensorProjection(SensorProjectionBoundaryCollection surfaceBoundaries, SensorProjectionBoundaryCollection spaceBoundaries)
        {
            // No null checks are made, and the caller's collection objects are held rather than
            // copied. Later changes to those collections are therefore seen through these
            // properties.
            m_surfaceBoundaries = surfaceBoundaries;
            m_spaceBoundaries = spaceBoundaries;
        }
    }
}
