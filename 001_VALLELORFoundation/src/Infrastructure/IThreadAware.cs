namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An object that knows whether it may be used on several threads at once.
    /// </summary>
    public interface IThreadAware
    {
        /// <summary>
        /// Gets whether this instance is safe to use on several threads at once. True only when it
        /// is sure; copies for other threads are made of instances that return false.
        /// </summary>
        bool IsThreadSafe { get; }
    }
}
