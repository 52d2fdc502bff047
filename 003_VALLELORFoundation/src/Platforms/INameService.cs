namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// A service that provides a readable name for an object.
    /// </summary>
    public interface INameService
    {
        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        string Name { get; }
    }
}
