namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Represents an <see cref="InfiniteCone"/> as a surface.
    /// </summary>
    internal class InfiniteConeSurface :
        Surface
    {
        private InfiniteCone m_infiniteCone;

        /// <summary>
        /// Gets whether the surface is connected.
        /// </summary>
        public override bool IsConnected
        {
            // Always true, because the surface of an infinite cone is treated as one piece.
            get { return true; }
        }

        /// <summary>
        /// Gets the infinite cone.
        /// </summary>
        public InfiniteCone Solid
        {
            get
            {
                return m_infiniteCone;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfiniteConeSurface" /> class.
        /// </summary>
        /// <param name="infiniteCone">The infinite cone.</param>
        public InfiniteConeSurface(InfiniteCone infiniteCone)
        {
            // Stored without a null check. Solid returns this same reference.
            m_infiniteCone = infiniteCone;
        }
    }
}
