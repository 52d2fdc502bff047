/*
 * Abstract base for surface figures, with no members of its own.
 */
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    internal abstract class Surface : Figure
    {
    }
}
