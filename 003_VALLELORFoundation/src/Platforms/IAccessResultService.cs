using VALLELOR.Foundation.Access;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// A service that provides the <see cref="AccessQueryResult"/> associated with an object.
    /// </summary>
    public interface IAccessResultService
    {
        /// <summary>
        /// Gets the access result associated with the object.
        /// </summary>
        AccessQueryResult AccessResult { get; }
    }
}
