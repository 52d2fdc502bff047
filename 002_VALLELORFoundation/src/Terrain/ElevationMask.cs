using System.Collections.ObjectModel;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Terrain
{
    // Class that represents elevation limits in an azimuth elevation plane, broken into discrete azimuth increments.
    // This class is defined by a indefinite length list of elevation rises that start at some
    // azimuth center point and define a new elevation range to the following one.  For example, an elevation
    // mask may be defined as (0, 15), (45, 20) where the first number is the azimuth in degrees and the second number
    // is the elevation in degrees.  This elevation mask is defined between 15 deg elevation from 0 to 45 deg azimuth
    // and 20 deg elevation from 45 deg azimuth until some other elevation rise point is defined.  The azimuth values of the points
    // must be greater than the azimuth value of previous points, but less than the azimuth value of following points.
    public class ElevationMask : Collection<ElevationRise>
    {
        #region Fields

        /// <summary>
        /// These describe a single rise held on the mask itself, separate from the ElevationRise
        /// items in the collection. Neither has checks, and both can be changed at any time.
        /// </summary>
        private double m_azimuth;
        private double m_elevation;

        #endregion

        #region Properties

        // The azimuth used as a starting point for structure that defines the rise of the elevation mask.
        public double Azimuth
        {
            get
            {
                return m_azimuth;
            }
            set
            {
                m_azimuth = value;
            }
        }

        // The minimum required elevation to see above the structure that defines the rise of the elevation mask.
        public double Elevation
        {
            get
            {
                return m_elevation;
            }
            set
            {
                m_elevation = value;
            }
        }

        #endregion

        #region Constructors

        // Creates a default ElevationMask object.
        public ElevationMask()
        {

        }

        // Creates an ElevationMask object from the specified Azimuth, Elevation.
        public ElevationMask(double azimuth, double elevation)
        {
            // Values are stored exactly as given, with no range check or unit conversion. The
            // parameterless constructor leaves both at zero.
            m_azimuth = azimuth;
            m_elevation = elevation;
        }

        #endregion
    }
}
