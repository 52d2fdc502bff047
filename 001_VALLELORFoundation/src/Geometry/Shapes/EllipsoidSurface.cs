/*
 * Wraps an Ellipsoid as a surface figure that is always connected, and exposes the ellipsoid
 * through Solid.
 */
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    internal class EllipsoidSurface : Surface
    {
        private Ellipsoid m_ellipsoid;

        public override bool IsConnected
        {
            get { return true; }
        }

        public Ellipsoid Solid
        {
            get { return m_ellipsoid; }
        }

        public EllipsoidSurface(Ellipsoid ellipsoid)
        {
            m_ellipsoid = ellipsoid;
        }
    }
}
