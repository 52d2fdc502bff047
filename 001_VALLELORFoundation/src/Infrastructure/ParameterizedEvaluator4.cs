using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Class used to parameterize <see cref="IEvaluator"/> objects with four individual parameters to be assigned at Evaluate time.
    /// The actual parameterized evaluator can be retrieved from the GetEvaluatorToParameterize
    /// method. The values of the parameters can be set or changed at any time, including self-reentrantly,
    /// using the SetParameter1 through SetParameter4 methods.
    /// </summary>
    /// <typeparam name="TParameter1">The type of the first parameter.</typeparam>
    /// <typeparam name="TParameter2">The type of the second parameter.</typeparam>
    /// <typeparam name="TParameter3">The type of the third parameter.</typeparam>
    /// <typeparam name="TParameter4">The type of the fourth parameter.</typeparam>
    /// <typeparam name="TResult">The type returned by the evaluator.</typeparam>
    public class ParameterizedEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>
        : IEvaluator, IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the <see cref="ParameterizedEvaluator4{TParameter1,TParameter2,TParameter3,TParameter4,TResult}"/> is thread safe to execute.
        /// </summary>
        /// <value>Always<c>false</c>.</value>
        public bool IsThreadSafe { get { return false; } }

        /// <summary>
        /// Internal, so instances are built only inside this assembly. Each parameter evaluator is
        /// the object whose Value is assigned on every Evaluate call.
        /// </summary>
        internal ParameterizedEvaluator4(
            IEvaluator<TResult> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter1> parameter1,
            EvaluatableParameterEvaluator<TParameter2> parameter2,
            EvaluatableParameterEvaluator<TParameter3> parameter3,
            EvaluatableParameterEvaluator<TParameter4> parameter4,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            m_parameter3 = parameter3;
            m_parameter4 = parameter4;
            m_cachingEvaluators = cachingEvaluators;
        }

        #region ICloneWithContext Members

        private ParameterizedEvaluator4(ParameterizedEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult> existingInstance, CopyContext context)
        {
            // The mapping is registered before any reference is updated. Anything that refers back
            // to the original while references are being updated then resolves to this copy.
            context.AddObjectMapping(existingInstance, this);

            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            m_parameter4 = existingInstance.m_parameter4;
            // The list is copied, so updating the clone's caching evaluators below never changes
            // the original's list.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Points the references in the <see cref="CopyContext"/> to most recently copied objects.
        /// </summary>
        /// <param name="context">The context that maps the original objects to their copies.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            m_parameter3 = context.UpdateReference(m_parameter3);
            m_parameter4 = context.UpdateReference(m_parameter4);

            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }
        #endregion

        #region IEvaluator Members

        /// <summary>
        /// Determines whether the evaluator is available at a specified date.
        /// </summary>
        /// <param name="date">The date to test.</param>
        /// <returns><c>true</c> if the evaluator is available for <paramref name="date"/>'s position, otherwise <c>false</c>. </returns>
        public bool IsAvailable(JulianDate date)
        {
            // Available only if the wrapped evaluator, all four parameters and every caching
            // evaluator are available at the date.
            return m_evaluatorToParameterize.IsAvailable(date)
                && m_parameter1.IsAvailable(date)
                && m_parameter2.IsAvailable(date)
                && m_parameter3.IsAvailable(date)
                && m_parameter4.IsAvailable(date)
                && EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Computes intervals of availability within a specified set of considered intervals.
        /// </summary>
        /// <param name="consideredIntervals">The interval(s) within which availability 
        /// should be computed.</param>
        /// <returns>A collection of time intervals representing intervals of availability. </returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The intersection of all parts' intervals, which matches the rule in IsAvailable.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals)
                .Intersect(m_parameter1.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter3.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter4.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        /// <summary>
        /// Called by <see cref="IEvaluator{TParameter1,TResult}.Clone"/> to finish copying.
        /// </summary>
        /// <param name="context">Passed to the copy constructor.</param>
        public object Clone(CopyContext context)
        {
            return new ParameterizedEvaluator4<TParameter1, TParameter2, TParameter3, TParameter4, TResult>(this, context);
        }

        /// <summary>
        /// Disposes of the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing this object disposes the wrapped evaluator, the four parameter
                // evaluators and the caching evaluators with it.
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                m_parameter3.Dispose();
                m_parameter4.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        /// <summary>
        /// Returns a caching wrapper for this instance.
        /// </summary>
        /// <returns>This instance.</returns>
        public IEvaluator GetCachingWrapper()
        {
            // No separate caching layer is made; Evaluate already clears the caches it owns.
            return this;
        }

        /// <summary>
        /// Populate data based on the values at the specified process time.
        /// </summary>
        /// <param name="date">The date from which to gather data.</param>
        /// <param name="parameter1">The value of parameter 1 used to parameterize the evaluator for this
        ///             evaluation</param>
        /// <param name="parameter2">The value of parameter 2 used to parameterize the evaluator for this
        ///             evaluation</param>
        /// <param name="parameter3">The value of parameter 3 used to parameterize the evaluator for this
        ///             evaluation</param>
        /// <param name="parameter4">The value of parameter 4 used to parameterize the evaluator for this
        ///             evaluation</param>
        /// <returns>The value for the given process time with the given parameter values.</returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4)
        {
            // Caches are cleared first, so no value computed under earlier parameter values is
            // reused for this call.
            foreach (ICachingEvaluator evaluator in m_cachingEvaluators)
            {
                evaluator.ClearCache();
            }

            // The parameters are set on shared evaluators before the wrapped evaluator runs. This
            // changes state on each call, which is why IsThreadSafe is always false.
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;

            // The wrapped evaluator sees the four values just assigned.
            return m_evaluatorToParameterize.Evaluate(date);
        }

        #region Fields
        IEvaluator<TResult> m_evaluatorToParameterize;
        EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        EvaluatableParameterEvaluator<TParameter3> m_parameter3;
        EvaluatableParameterEvaluator<TParameter4> m_parameter4;
        List<ICachingEvaluator> m_cachingEvaluators;
        #endregion
    }
}
