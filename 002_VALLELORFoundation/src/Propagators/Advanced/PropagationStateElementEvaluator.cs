using System;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// The number-crunching counterpart to a <see cref="PropagationStateElement"/> that computes its derivatives.
    /// </summary>
    public abstract class PropagationStateElementEvaluator : IEvaluator, IIsTimeVarying
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether this <see cref="PropagationStateElementEvaluator">evaluator</see> can safely be used on multiple threads.
        /// </summary>
        public abstract bool IsThreadSafe { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="PropagationStateElementEvaluator">evaluator</see> is time-dependent, meaning
        /// it will give different answers for different times.
        /// </summary>
        public abstract bool IsTimeVarying { get; }
        #endregion

        #region Derivatives

        /// <summary>
        /// Adds the derivatives of this <see cref="PropagationStateElementEvaluator"/> at the specified time.
        /// </summary>
        /// <param name="time">The time to evaluate the derivatives at.</param>
        /// <param name="mode">The derivative mode which indicates what to evaluate.</param>
        /// <param name="derivativeArray">The array used to add the calculated derivatives increment.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when <paramref name="mode"/> is invalid.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="derivativeArray"/> is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown when <paramref name="derivativeArray"/> does not correspond to time.</exception>
        public abstract void AddDerivatives(JulianDate time, DerivativeMode mode, PropagationStateArray derivativeArray);
        #endregion

        #region IDependencies

        /// <summary>
        /// Updates any references (e.g. Evaluators aggregated by this instance or its ancestors) whose copying was deferred.
        /// </summary>
        /// <param name="context">The context of the requested copy.</param>
        public abstract void UpdateEvaluatorReferences(CopyContext context);
        #endregion

        #region IAvailability
        /// <summary>
        /// Determines whether the data is available at the specified date.
        /// </summary>
        /// <param name="date">The date to test for availability.</param>
        /// <returns>True if the data is available; otherwise false.</returns>
        public abstract bool IsAvailable(JulianDate date);

        /// <summary>
        /// Computes the availability intervals, constrained to a set of intervals.
        /// </summary>
        /// <param name="consideredIntervals">The intervals that should be considered for determining the availability. Only
        /// availability within those intervals will be taken into account; any availability outside those intervals is excluded.</param>
        /// <returns>The intervals where the <see cref="PropagationStateElementEvaluator"/> has data, within the bounds of the <paramref name="consideredIntervals"/>.</returns>
        public abstract TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals);
        #endregion

        #region IClone
        /// <summary>
        /// Creates a new <see cref="PropagationStateElementEvaluator">evaluator</see> that is a clone of the existing evaluator.
        /// </summary>
        /// <param name="context">The context of the requested copy.</param>
        /// <returns>A copy of this evaluator.</returns>
        public abstract object Clone(CopyContext context);
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateElementEvaluator"/> class.
        /// </summary>
        protected PropagationStateElementEvaluator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateElementEvaluator"/> class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance being copied.</param>
        /// <param name="context">The context of the copy.</param>
        protected PropagationStateElementEvaluator(PropagationStateElementEvaluator existingInstance, CopyContext context)
        {
            // The mapping is registered before any derived state is copied, so references back to
            // the source resolve to this copy.
            context.AddObjectMapping(existingInstance, this);
        }

        #region IDisposable
        /// <summary>
        /// Performs tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Derived classes release resources in Dispose(bool). Finalization is suppressed
            // because the work is done.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Override to release resources.
        /// </summary>
        /// <param name="disposing">True if releasing managed and native resources;
        /// otherwise false to release only native resources.</param>
        protected abstract void Dispose(bool disposing);
        #endregion

        #region ICaching
        /// <summary>
        /// Gets the caching wrapper.
        /// </summary>
        /// <returns>This default implementation returns the <see cref="PropagationStateElementEvaluator">evaluator</see> as
        /// it does not cache.</returns>
        public IEvaluator GetCachingWrapper()
        {
            // No caching layer is added. Every call on the wrapper reaches this evaluator
            // directly.
            return this;
        }
        #endregion
    }
}
