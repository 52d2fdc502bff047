using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents a collection of <see cref="SensorProjectionBoundary"/> objects.
    /// </summary>
    public class SensorProjectionBoundaryCollection
        : Collection<SensorProjectionBoundary>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SensorProjectionBoundaryCollection"/> class.
        /// </summary>
        public SensorProjectionBoundaryCollection()
        {
        }
    }
}
