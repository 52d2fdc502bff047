using System.Collections.ObjectModel;

using VALLELOR.Foundation.Geometry.Shapes;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// A group of two dimensional curves in 3D space.  These are generally used together
    /// to form planes for visualizing or calculating with shapes.
    /// </summary>
    public class CurveCollection
        : Collection<Curve>
    {
        /// <summary>
        /// Initializes a new instance of the CurveCollection class.
        /// </summary>
        public CurveCollection()
        {
        }
    }
}
