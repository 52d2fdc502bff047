/*
 * Wraps a HalfSpace solid as a Surface that always reports itself connected and returns that solid
 * through Solid, storing nothing else.
 */
namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents a half plane within 3D space.
    /// </summary>
    internal class HalfSpaceSurface : Surface
    {
        HalfSpace m_halfSpace;

        public override bool IsConnected
        {
            get { return true; }
        }

        public HalfSpace Solid
        {
            get { return m_halfSpace; }
        }

        public HalfSpaceSurface(HalfSpace halfSpace)
        {
            m_halfSpace = halfSpace;
        }
    }
}
