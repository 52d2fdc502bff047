namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// A value indicating how terrain heights are referenced, where <see cref="Shape"/> references the height to the reference shape, for 
    /// instance the Earth ellipsoid, whereas <see cref="ReferenceSurface"/> references the height to some reference surface, like mean sea level.
    /// </summary>
    public enum HeightReference
    {
        /// <summary>
        /// The height is referenced to the ellipsoid.  
        /// </summary>
        Shape,

        /// <summary>
        /// The height is referenced to the heightmap.
        /// </summary>
        ReferenceSurface
    }
}
