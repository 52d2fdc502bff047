using System.Collections.ObjectModel;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A collection of SensorProjectionHorizon items.
    /// </summary>
    public class SensorProjectionHorizonCollection : Collection<SensorProjectionHorizon>
    {
    }
}
