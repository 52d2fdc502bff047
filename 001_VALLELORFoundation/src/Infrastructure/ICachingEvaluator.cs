namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An evaluator that caches values it has computed.
    /// </summary>
    public interface ICachingEvaluator : IEvaluator
    {
        /// <summary>
        /// Forgets the cached values, so the next evaluation computes anew.
        /// </summary>
        void ClearCache();
    }
}
