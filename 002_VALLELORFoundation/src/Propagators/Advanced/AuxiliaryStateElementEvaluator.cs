using System;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;


namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Computes the state of an <see cref="AuxiliaryStateElement"/> at times requested using
    /// methods specified by the given implementation.
    /// </summary>
    public abstract class AuxiliaryStateElementEvaluator : IEvaluator, IIsTimeVarying
    {
        /// <summary>
        /// Gets whether this instance is thread safe.
        /// </summary>
        /// <value><c>true</c> if this instance is thread-safe, otherwise <c>false</c>.</value>
        public abstract bool IsThreadSafe
        {
            get;
        }

        /// <summary>
        /// Gets whether evaluations within this object may produce varying results for different times.
        /// </summary>
        /// <value><c>true</c> if evalutions over time may vary, otherwise <c>false</c>.</value>
        public abstract bool IsTimeVarying
        {
            get;
        }

        /// <summary>
        /// Compute the state of this object at a specified time.
        /// </summary>
        /// <param name="time">The date where the sample should be computed.</param>
        /// <param name="auxiliaryArray">The state of this object at the specified time.</param>
        /// <remarks>
        /// This method is intended for use by other objects to retrieve the state of this object at a given time.
        /// </remarks>
        public abstract void ComputeAuxiliary(JulianDate time, PropagationStateArray auxiliaryArray);

        /// <summary>
        /// Updates the references in this evaluator with respect to the specified copy context.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> from which to use updated instances.</param>
        /// <remarks>Please call this method whenever cloning a graph of evaluators.</remarks>
        public abstract void UpdateEvaluatorReferences(CopyContext context);
        
        /// <summary>
        /// Gets whether the evaluator determines it is able to compute its output at the specified date.
        /// </summary>
        /// <param name="date">The date to test for availability.</param>
        /// <returns><c>true</c> if this instance is available; otherwise, <c>false</c>.</returns>
        public abstract bool IsAvailable(JulianDate date);

        /// <summary>
        /// Gets the intervals of availability for this evaluator.
        /// </summary>
        /// <param name="consideredIntervals">A collection of the considered time intervals.</param>
        /// <returns>The intervals where <see cref="IsAvailable"/> is <c>true</c>.</returns>
        public abstract TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals);

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">The context to utilize when performing the clone operation.</param>
        /// <returns>A copy of this instance.</returns>
        public abstract object Clone(CopyContext context);

        /// <summary>
        /// Releases the resources held by this evaluator.
        /// </summary>
        /// <param name="disposing">Whether to dispose of managed resources.</param>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected AuxiliaryStateElementEvaluator()
        {
        }

        /// <summary>
        /// Protected copy constructor for derived classes that support Clone.
        /// </summary>
        /// <param name="existingInstance">The instance to copy.</param>
        /// <param name="context">The <see cref="CopyContext"/> to utilize when performing the copy operation.</param>
        protected AuxiliaryStateElementEvaluator(AuxiliaryStateElementEvaluator existingInstance, CopyContext context)
        {
            // Registers the clone so other evaluators in the graph can find it through
            // UpdateEvaluatorReferences.
            context.AddObjectMapping(existingInstance,this);
        }

        /// <summary>
        /// Releases the resources held by this evaluator.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released everything, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets a cached version of this evaluator.
        /// </summary>
        /// <returns>A cached evaluator.</returns>
        /// <remarks>
        /// <para>This evaluator simply returns itself, and does not need to be disposed.
        /// </para>
        /// </remarks>
        public IEvaluator GetCachingWrapper()
        {
            // No caching layer is added. The result is this same instance.
            return this;
        }
    }
}
