namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An object that knows whether its value changes with time.
    /// </summary>
    public interface IIsTimeVarying
    {
        /// <summary>
        /// Gets whether the value changes with time.
        /// </summary>
        bool IsTimeVarying { get; }
    }
}
