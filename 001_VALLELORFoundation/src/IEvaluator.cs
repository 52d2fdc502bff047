using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// An object that computes a value at a date. Evaluators are created by definitional objects
    /// through an <see cref="EvaluatorGroup"/>.
    /// </summary>
    public interface IEvaluator : IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        /// <summary>
        /// Replaces the references this evaluator holds to other evaluators with their mappings in
        /// the context (for example, caching wrappers or copies made for another thread).
        /// </summary>
        /// <param name="context">The context that maps original evaluators to their replacements.</param>
        void UpdateEvaluatorReferences(CopyContext context);

        /// <summary>
        /// Gets an evaluator that gives the same results as this one but caches them. An evaluator
        /// that already caches returns itself.
        /// </summary>
        /// <returns>The caching evaluator.</returns>
        IEvaluator GetCachingWrapper();
    }

    /// <summary>
    /// An evaluator that computes a value of type <typeparamref name="T"/> at a date.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public interface IEvaluator<T> : IEvaluator, IIsTimeVarying
    {
        /// <summary>
        /// Computes the value at the given date.
        /// </summary>
        /// <param name="date">The date at which to evaluate.</param>
        /// <returns>The value at the date.</returns>
        T Evaluate(JulianDate date);
    }
}
