using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// An evaluator that represents another evaluator that has been given its parameters.
    /// </summary>
    /// <typeparam name="TParameter">The type of the evaluator parameter required by the evaluator.</typeparam>
    /// <typeparam name="TResult">The type of the result returned by the evaluator.
    /// Note that the result type of the ParameterizedEvaluator will differ from the result type of 
    /// the core evaluator if the core evaluator has additional evaluator parameters.</typeparam>
    /// <remarks>
    /// <para>This type should not normally be created directly; it is typically created via 
    /// the "With" methods provided on evaluators, which provide a more fluent interface.
    /// For example:  <c>evaluator.WithParameter(myFacility.CreateParameter())</c></para>
    /// </remarks>
    public class ParameterizedEvaluator1<TParameter, TResult> : IEvaluator, IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        private IEvaluator<TResult> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter> m_parameter;
        private List<ICachingEvaluator> m_cachingEvaluators;

        /// <summary>
        /// Gets whether this instance is always safe to use on multiple threads concurrently.
        /// </summary>
        /// <returns>
        /// True if the instance is always thread-safe, and false if it does not know whether the instance is thread-safe
        /// or the instance is not thread-safe.  This property will never return true without being sure.
        /// </returns>
        public bool IsThreadSafe
        {
            // Evaluate writes the shared parameter value and clears the caches, so concurrent
            // calls would interfere with each other.
            get { return false; }
        }

        internal ParameterizedEvaluator1(
            IEvaluator<TResult> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter> parameter,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter = parameter;
            m_cachingEvaluators = cachingEvaluators;
        }

        /// <summary>
        /// Copy constructor. The mapping is registered before references are updated, so self and
        /// cyclic references resolve to this copy. The list is copied first so updating references
        /// cannot rewrite the original instance's list.
        /// </summary>
        private ParameterizedEvaluator1(ParameterizedEvaluator1<TParameter, TResult> existingInstance, CopyContext context)
        {
            context.AddObjectMapping(existingInstance, this);
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter = existingInstance.m_parameter;
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates evaluator references based on a context of copied evaluators.  This should only be called
        /// from evaluators copy constructors.
        /// </summary>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter = context.UpdateReference(m_parameter);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        /// <summary>
        /// Determines if the evaluator has available data for the given date.
        /// </summary>
        /// <param name="date">The date for which to check availability.</param>
        /// <returns>True if data is available for the given date; otherwise, false.</returns>
        public bool IsAvailable(JulianDate date)
        {
            // Available only where the wrapped evaluator, the parameter and every caching
            // evaluator are all available.
            return m_evaluatorToParameterize.IsAvailable(date) && m_parameter.IsAvailable(date) &&
                EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Returns the time intervals during which the evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">The interval being considered for evaluator availability. If null, the
        /// evaluator is being asked for all of its available time intervals.</param>
        /// <returns>The intersection of the given interval with the availability of this evaluator,
        /// or all available intervals if the input interval is null.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The intersection of the three availabilities. A null input asks each of them for all
            // of its intervals.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(
                m_parameter.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        /// <summary>
        /// Returns a copy of the current instance containing new instances for each provided
        /// resource dependency (such as <see cref="IFacet"/>s).  Duplicate copies of any substructure shared
        /// by multiple dependencies is avoided.  The caller is responsible for disposing the copy,
        /// if applicable.  For thread safety, this method makes an effort to ensure that neither the
        /// current instance nor any resource dependency is changed during this method.
        /// </summary>
        /// <param name="context">The copying context. For use only while in a Clone method, this makes the copy process
        /// work transparently even with duplicate or self references and collections. In all other cases, this argument should be null.
        /// To create an IFacet specific context, make a call to CopyContext.Create(this).</param>
        /// <returns>A copy of the instance.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedEvaluator1<TParameter, TResult>(this, context);
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// Indicate whether to release managed resources in addition to the unmanaged resources.
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
        {
            // This instance disposes the wrapped evaluator, the parameter and the caching
            // evaluators, so they must not be shared with evaluators that outlive it.
            if (disposing)
            {
                m_evaluatorToParameterize.Dispose();
                m_parameter.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        /// <summary>
        /// Gets an evaluator that will cache the result of this evaluator.  Both <see cref="ClearCache"/>
        /// and <see cref="NumberOfCachedValues"/> will have no effect on the original evaluator this method
        /// was called on.  New parameters may be set on the returned caching evaluator by calling EvaluatableParameterEvaluator.Value
        /// on the same evaluator parameters as the original evaluator.  The values of the new caching evaluator's parameters are
        /// unspecified when this method returns; be sure to set values on the parameters if the evaluator is to be evaluated.
        /// This evaluator will be disposed when the original evaluator is disposed.
        /// </summary>
        /// <returns>An evaluator that will cache the results of this evaluator.</returns>
        public IEvaluator GetCachingWrapper()
        {
            // Returns this instance rather than a separate wrapper, so the result shares its
            // parameter and caches.
            return this;
        }

        /// <summary>
        /// Gets the value represented by the evaluator.
        /// </summary>
        /// <param name="date">The time at which to evaluate the evaluator.</param>
        /// <param name="parameter">The first evaluator parameter argument.</param>
        /// <returns>The evaluator value at the given time.</returns>
        public TResult Evaluate(JulianDate date, TParameter parameter)
        {
            // Caches are cleared before the new parameter is set, since cached results depend on
            // the previous value. Evaluating without clearing could return results for the old
            // parameter.
            foreach (ICachingEvaluator e in m_cachingEvaluators)
            {
                e.ClearCache();
            }
            // The parameter keeps this value after the call returns.
            m_parameter.Value = parameter;
            return m_evaluatorToParameterize.Evaluate(date);
        }
    }
}
