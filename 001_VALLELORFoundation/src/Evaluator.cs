using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Base class for evaluators that compute a value of type <typeparamref name="T"/> at a date.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public abstract class Evaluator<T> : IEvaluator<T>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected Evaluator()
        {
        }

        /// <summary>
        /// Initializes a new instance as a copy of an existing one, recording the mapping from the
        /// existing instance to this copy in the context.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The context of the copy.</param>
        protected Evaluator(Evaluator<T> existingInstance, CopyContext context)
        {
            if (existingInstance == null)
            {
                throw new ArgumentNullException("existingInstance");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            context.AddObjectMapping(existingInstance, this);
        }

        /// <summary>
        /// Gets whether this instance is safe to use on several threads at once.
        /// </summary>
        public abstract bool IsThreadSafe { get; }

        /// <summary>
        /// Gets whether the value of this evaluator changes with time.
        /// </summary>
        public abstract bool IsTimeVarying { get; }

        /// <summary>
        /// Computes the value at the given date.
        /// </summary>
        /// <param name="date">The date at which to evaluate.</param>
        /// <returns>The value at the date.</returns>
        public abstract T Evaluate(JulianDate date);

        /// <summary>
        /// Replaces the references this evaluator holds to other evaluators with their mappings in
        /// the context.
        /// </summary>
        /// <param name="context">The context that maps original evaluators to their replacements.</param>
        public abstract void UpdateEvaluatorReferences(CopyContext context);

        /// <summary>
        /// Gets whether this evaluator can compute a value at the date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        public abstract bool IsAvailable(JulianDate date);

        /// <summary>
        /// Gets the intervals, within the considered intervals, over which this evaluator can compute
        /// values.
        /// </summary>
        /// <param name="consideredIntervals">The intervals to consider.</param>
        public abstract TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals);

        /// <summary>
        /// Gets all intervals over which this evaluator can compute values.
        /// </summary>
        public TimeIntervalCollection AvailabilityIntervals
        {
            get { return GetAvailabilityIntervals(TimeIntervalCollection.Infinite); }
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="context">The context of the copy.</param>
        public abstract object Clone(CopyContext context);

        /// <summary>
        /// Gets an evaluator that caches the most recent value of this one.
        /// </summary>
        public virtual IEvaluator GetCachingWrapper()
        {
            return new CachingEvaluator<T>(this);
        }

        /// <summary>
        /// Releases the resources of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources of this instance.
        /// </summary>
        /// <param name="disposing">True to release managed and unmanaged resources; false for
        /// unmanaged resources only.</param>
        protected abstract void Dispose(bool disposing);
    }
}
