namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// An object that has a location.
    /// </summary>
    public interface ILocationPointService
    {
        /// <summary>Gets the point at which the object is located.</summary>
        Point LocationPoint { get; }
    }
}
