namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// The interpolation algorithms a <see cref="PointInterpolator"/> can use; superseded by
    /// the interpolation algorithm type of the numerical methods.
    /// </summary>
    public enum PointInterpolatorType
    {
        /// <summary>Lagrange polynomial interpolation.</summary>
        Lagrange,

        /// <summary>Hermite polynomial interpolation.</summary>
        Hermite,

        /// <summary>Linear interpolation.</summary>
        Linear,
    }
}
