namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An object that can list the objects its definition depends on.
    /// </summary>
    public interface IEnumerateDependencies
    {
        /// <summary>
        /// Passes each dependency of this object to the enumerator.
        /// </summary>
        /// <param name="enumerator">The enumerator to receive the dependencies.</param>
        void EnumerateDependencies(DependencyEnumerator enumerator);
    }
}
