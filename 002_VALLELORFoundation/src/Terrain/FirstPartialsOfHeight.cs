namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// The first order partial derivatives of the height with respect to longitude and latitude
    /// at a geographic coordinate, per radian.
    /// </summary>
    public struct FirstPartialsOfHeight
    {
        private static FirstPartialsOfHeight s_zero = new FirstPartialsOfHeight(0.0, 0.0);

        private double m_partialLon;
        private double m_partialLat;

        /// <summary>
        /// Gets the partial derivative of the height with respect to longitude.
        /// </summary>
        public double LongitudePartial
        {
            get { return m_partialLon; }
        }

        /// <summary>
        /// Gets the partial derivative of the height with respect to latitude.
        /// </summary>
        public double LatitudePartial
        {
            get { return m_partialLat; }
        }

        /// <summary>
        /// Gets a <see cref="FirstPartialsOfHeight"/> where both partials are 0.0 (flat terrain).
        /// </summary>
        public static FirstPartialsOfHeight Zero
        {
            get { return s_zero; }
        }

        /// <summary>
        /// Constructs a new instance with the specified partial derivatives.
        /// </summary>
        /// <param name="partialLongitude">The partial derivative of the height with respect to longitude.</param>
        /// <param name="partialLatitude">The partial derivative of the height with respect to latitude.</param>
        public FirstPartialsOfHeight(double partialLongitude, double partialLatitude)
        {
            m_partialLon = partialLongitude;
            m_partialLat = partialLatitude;
        }
    }
}
