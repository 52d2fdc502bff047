using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    internal class HalfSpace : PrimitiveSolid
    {
        public UnitCartesian Normal
        {
            get { return m_normal; }
        }

        /// <summary>
        /// Gives the signed distance to the plane through the origin with this normal. It is zero
        /// on the plane.
        /// </summary>
        public override double Enclosure(Cartesian point)
        {
            // point to plane is negative when the point is below the plane.
            return point.Dot(m_normal);
        }

        private UnitCartesian m_normal = UnitCartesian.UnitZ;
    }
}
