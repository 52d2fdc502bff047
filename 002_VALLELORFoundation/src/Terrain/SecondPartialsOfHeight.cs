using System;

namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// The second order height partial derivatives for any geographic coordinate. The derivatives are 
    /// expressed relative to the tangent east north up frame at the geographic coordinate the partial
    /// are being evaluated at.
    /// </summary>
    public struct SecondPartialsOfHeight
    {
        /// <summary>
        /// Zero and Undefined are static copies of a struct, so each caller gets its own value.
        /// </summary>
        private static SecondPartialsOfHeight s_zero = new SecondPartialsOfHeight(0.0, 0.0, 0.0);
        private static SecondPartialsOfHeight s_undefined = new SecondPartialsOfHeight(Double.NaN, Double.NaN, Double.NaN);

        private double m_partialLonLon;
        private double m_partialLatLat;
        private double m_partialLonLat;

        /// <summary>
        /// Gets the second order derivative of the height with respect to longitude.
        /// </summary>
        public double LongitudeLongitudePartial
        {
            get { return m_partialLonLon; }
        }

        /// <summary>
        /// Gets the second order derivative of the height with respect to latitude.
        /// </summary>
        public double LatitudeLatitudePartial
        {
            get { return m_partialLatLat; }
        }

        /// <summary>
        /// Gets the second order mixed derivative of the height with respect to longitude and latitude.
        /// </summary>
        public double LongitudeLatitudeMixedPartial
        {
            get { return m_partialLonLat; }
        }

        /// <summary>
        /// Gets whether or not the <see cref="SecondPartialsOfHeight"/> have valid values or
        /// are undefined.
        /// </summary>
        public bool IsUndefined
        {
            // A single NaN component is enough to mark the whole set as undefined.
            get { return Double.IsNaN(m_partialLatLat) || Double.IsNaN(m_partialLonLat) || Double.IsNaN(m_partialLonLon); }
        }

        /// <summary>
        /// Gets a <see cref="SecondPartialsOfHeight"/> where <see cref="LongitudeLongitudePartial"/>,
        /// <see cref="LatitudeLatitudePartial"/>, and <see cref="LongitudeLatitudeMixedPartial"/> 
        /// all have the value 0.0.
        /// </summary>
        public static SecondPartialsOfHeight Zero
        {
            get { return s_zero; }
        }

        /// <summary>
        /// Gets a <see cref="SecondPartialsOfHeight"/> where <see cref="LongitudeLongitudePartial"/>,
        /// <see cref="LatitudeLatitudePartial"/>, and <see cref="LongitudeLatitudeMixedPartial"/> 
        /// all have the value <see cref="Double.NaN"/>.
        /// </summary>
        public static SecondPartialsOfHeight Undefined
        {
            get { return s_undefined; }
        }

        /// <summary>
        /// Constructs a new instance of <see cref="SecondPartialsOfHeight"/> with the specified
        /// second derivatives.
        /// </summary>
        /// <param name="partialLongitudeLongitude">The second order partial derivative of the height with respect to longitude.</param>
        /// <param name="partialLatitudeLatitude">The second order partial derivative of the height with respect to latitude.</param>
        /// <param name="partialLongitudeLatitude">The second order mixed partial derivative of the height with respect to longitude and latitude.</param>
        public SecondPartialsOfHeight(double partialLongitudeLongitude, double partialLatitudeLatitude, double partialLongitudeLatitude)
        {
            m_partialLonLon = partialLongitudeLongitude;
            m_partialLatLat = partialLatitudeLatitude;
            m_partialLonLat = partialLongitudeLatitude;
        }

    }
}
