namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// The kinds of ellipsoid, by which of its semiaxis lengths are equal.
    /// </summary>
    public enum EllipsoidType
    {
        /// <summary>All three semiaxes differ.</summary>
        Scalene,
        /// <summary>The two equatorial semiaxes are equal and longer than the polar one.</summary>
        OblateSpheroid,
        /// <summary>The two equatorial semiaxes are equal and shorter than the polar one.</summary>
        ProlateSpheroid,
        /// <summary>All three semiaxes are equal.</summary>
        Sphere,
    }
}
