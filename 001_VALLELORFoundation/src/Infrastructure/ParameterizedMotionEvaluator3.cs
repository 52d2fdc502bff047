using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Parameterizes a MotionEvaluator{TResult} by exposing the evaluator's
    /// evaluatable parameters.  This object can be created through calling
    /// MotionEvaluator{TResult}.Parameterize or IEvaluationContext{PV2}.ParameterizeResult,
    /// replacing evaluators inside the evaluation system with EvaluatableParameterEvaluator{T}'s, which
    /// are then set in the ParameterizedEvaluator.
    /// </summary>
    /// <typeparam name="TParameter1">The type of this evaluator's first parameter.</typeparam>
    /// <typeparam name="TParameter2">The type of this evaluator's second parameter.</typeparam>
    /// <typeparam name="TParameter3">The type of this evaluator's third parameter.</typeparam>
    /// <typeparam name="TResult">The type this evaluator produces.</typeparam>
    /// <seealso cref="EvaluatableParameterEvaluator{T}"/>
    public class ParameterizedMotionEvaluator3<TParameter1, TParameter2, TParameter3, TResult> : IEvaluator
    {
        private MotionEvaluator<TResult> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private EvaluatableParameterEvaluator<TParameter3> m_parameter3;
        /// <summary>
        /// These are the caching evaluators whose results depend on the three parameters. Each one
        /// is cleared on every Evaluate call.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        #region IThreadAware Members

        /// <summary>
        /// Gets if this object is free threaded.
        /// </summary>
        public bool IsThreadSafe
        {
            // Evaluate mutates the three shared parameter evaluators and the caches, so two
            // threads evaluating at once would mix their parameter values.
            get { return false; }
        }

        #endregion

        #region Constructors
        internal ParameterizedMotionEvaluator3(
            MotionEvaluator<TResult> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter1> parameter1,
            EvaluatableParameterEvaluator<TParameter2> parameter2,
            EvaluatableParameterEvaluator<TParameter3> parameter3,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            m_parameter3 = parameter3;
            // The list is stored as given and is not copied, so later changes to the caller's list
            // are seen here.
            m_cachingEvaluators = cachingEvaluators;
        }

        #endregion
        #region Protected Constructor / Clone Handling
        private ParameterizedMotionEvaluator3(ParameterizedMotionEvaluator3<TParameter1, TParameter2, TParameter3, TResult> existingInstance, CopyContext context)
        {
            // The mapping is added first, so that updating references during this copy resolves
            // the existing instance to this new one.
            context.AddObjectMapping(existingInstance, this);

            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            
            // The list is copied before the references are replaced in place, so the original
            // instance keeps its own entries.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            // The fields were just taken from the original. Here, any of them the context has
            // already copied are replaced.
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates any references in this object to new instances if those instances were passed into this
        /// method through the CopyContext.
        /// </summary>
        /// <param name="context">The context containing information about the copy operation.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            // Any reference not mapped in the context is left as it is, so the copy and the
            // original then share that evaluator.
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            m_parameter3 = context.UpdateReference(m_parameter3);

            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }
        #endregion

        #region IAvailability

        /// <summary>
        /// Determines whether data is available at a given date.
        /// </summary>
        /// <param name="date">The date to check.</param>
        /// <returns>True if data is available at the given time; otherwise, false.</returns>
        public bool IsAvailable(JulianDate date)
        {
            // All five parts must be available at the date, and the check short-circuits at the
            // first failure. An empty caching list counts as available.
            return m_evaluatorToParameterize.IsAvailable(date) && m_parameter1.IsAvailable(date) && m_parameter2.IsAvailable(date) && m_parameter3.IsAvailable(date)
                && EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);          
        }

        /// <summary>Gets the availability of this evaluator at a given set of time intervals.</summary>
        /// <param name="consideredIntervals">The time intervals to consider when calculating availability.</param>
        /// <returns>The intervals from consideredIntervals that this evaluator has available data.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Each part narrows the considered intervals. For example, [0, 10] from the wrapped
            // evaluator and [5, 20] from a parameter leave [5, 10].
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(
                m_parameter1.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                m_parameter2.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                m_parameter3.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));           
        }

        #endregion

        #region Cloning
        /// <summary>
        /// Duplicates the current element.
        /// </summary>
        /// <param name="context">The context containing information about the copy operation.</param>
        /// <returns>The new copy.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluator3<TParameter1, TParameter2, TParameter3, TResult>(this, context);
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <b>true</b> to release both managed and unmanaged resources; 
        /// <b>false</b> to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                // All three parameter evaluators are disposed along with the wrapped one, so this
                // wrapper must be their only user.
                m_parameter3.Dispose();

                // The caching list is enumerated without a null check, so it must be non-null when
                // disposing.
                EvaluatorHelper.Dispose(m_cachingEvaluators, disposing);
            }
        }

		#endregion

        #region ICachingEvaluator members

        /// <summary>
        /// Releases the resources used by this evaluator.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets an evaluator that caches the result of the full evaluation function propagated from this evaluator.
        /// This evaluator returns itself.
        /// </summary>
        public IEvaluator GetCachingWrapper()
        {
            // The wrapper clears its inner caches on every call, so it serves as its own caching
            // wrapper.
            return this;
        }
        #endregion

        /// <summary>
        /// Evaluates this object using the given parameter values.
        /// </summary>
        /// <param name="date">The date at which to perform the evaluation.</param>
        /// <param name="parameter1">The value to use for the first parameter.</param>
        /// <param name="parameter2">The value to use for the second parameter.</param>
        /// <param name="parameter3">The value to use for the third parameter.</param>
        /// <returns>The evaluated value.</returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3)
        {
            // Clearing must happen before the parameters change and the wrapped evaluator runs, or
            // stale cached values would be returned for the new parameters.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }
            // The three values remain in the parameter evaluators after the call, until the next
            // call replaces them.
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;

            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates this object using the given parameter values.
        /// </summary>
        /// <param name="date">The date at which to perform the evaluation.</param>
        /// <param name="order">The order of the evaluation (value, derivative, 2nd derivative, etc.).</param>
        /// <param name="parameter1">The value to use for the first parameter.</param>
        /// <param name="parameter2">The value to use for the second parameter.</param>
        /// <param name="parameter3">The value to use for the third parameter.</param>
        /// <returns>The evaluated value.</returns>
        public Motion<TResult> Evaluate(JulianDate date, int order, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3)
        {
            // Motion results are cached as well, so the caches are cleared before the new values
            // are applied here too.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }

            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;

            return m_evaluatorToParameterize.Evaluate(date, order);
        }
    }
}
