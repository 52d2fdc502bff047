namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An object that can be made unchangeable.
    /// </summary>
    public interface IFreezable
    {
        /// <summary>
        /// Gets whether the object is frozen.
        /// </summary>
        bool IsFrozen { get; }

        /// <summary>
        /// Freezes the object; later attempts to change it throw.
        /// </summary>
        void Freeze();
    }
}
