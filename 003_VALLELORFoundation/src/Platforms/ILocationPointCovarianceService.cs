namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A service that provides the position covariance of an object's location point.
    /// </summary>
    public interface ILocationPointCovarianceService
    {
        /// <summary>
        /// Gets the covariance of the location point.
        /// </summary>
        DynamicCovariance3By3 LocationPointCovariance { get; }
    }
}
