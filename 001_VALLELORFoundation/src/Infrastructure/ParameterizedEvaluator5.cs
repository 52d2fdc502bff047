using System;
using System.Collections.Generic;

using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// Provides evaluation of an evaluator of type <typeparamref name="TResult"/>
    /// at a specific point in time and with extra-temporal parameters
    /// specified at evaluation time.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class wraps an existing <see cref="IEvaluator{T}"/> of type
    /// <typeparamref name="TResult"/>, which was created in the traditional
    /// manner and that supports evaluation only at a set point in time.
    /// By "existing", it is meant that it supports evaluation at a point in time
    /// without requiring a parameter to be specified. Specifying the parameters
    /// at evaluation time is non-trivial, because some of the wrapped evaluators that can
    /// compute a point in time may also require a parameter of the
    /// same type as a parameter of this evaluator. Typically, a parameter is
    /// an identifier such as an ID number, code, or name.
    /// </para>
    /// <para>
    /// This evaluator wraps an existing evaluator so that other parameters can be supplied at evaluation
    /// time. For example, using a <see cref="ParameterizedEvaluator{TParameter,TResult}"/>,
    /// it is possible to evaluate position and velocity for a specified planet (e.g. Earth) at a given set of dates 
    /// (e.g. once per minute, for one hour). This avoids the extra work that would be required to
    /// create a new evaluator for Earth, and a new one for each additional planet in question.
    /// </para>
    /// <para>
    /// Typically, this evaluator is returned by an evaluator that implements <see cref="IParameterizedEvaluatorFactory5{TParameter1,TParameter2,TParameter3,TParameter4,TParameter5,TResult}"/>
    /// using its
    /// <see cref="IParameterizedEvaluatorFactory5{TParameter1,TParameter2,TParameter3,TParameter4,TParameter5,TResult}.CreateParameterized"/> method.
    /// </para>
    /// </remarks>
    /// <typeparam name="TParameter1">
    /// The type of the first parameter to be given to the wrapped evaluator.
    /// </typeparam>
    /// <typeparam name="TParameter2">
    /// The type of the second parameter to be given to the wrapped evaluator.
    /// </typeparam>
    /// <typeparam name="TParameter3">
    /// The type of the third parameter to be given to the wrapped evaluator.
    /// </typeparam>
    /// <typeparam name="TParameter4">
    /// The type of the fourth parameter to be given to the wrapped evaluator.
    /// </typeparam>
    /// <typeparam name="TParameter5">
    /// The type of the fifth parameter to be given to the wrapped evaluator.
    /// </typeparam>
    /// <typeparam name="TResult">
    /// The type of value returned by the wrapped evaluator.
    /// </typeparam>
    public class ParameterizedEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult> : IEvaluator, IAvailability, IThreadAware, ICloneWithContext, IDisposable
    {
        private IEvaluator<TResult> m_evaluatorToParameterize;
        /// <summary>
        /// Evaluate writes its arguments into these before evaluating the wrapped evaluator.
        /// </summary>
        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private EvaluatableParameterEvaluator<TParameter3> m_parameter3;
        private EvaluatableParameterEvaluator<TParameter4> m_parameter4;
        private EvaluatableParameterEvaluator<TParameter5> m_parameter5;
        /// <summary>
        /// Every cache here is cleared at the start of each Evaluate.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        /// <summary>
        /// This value is hard-coded to false because this evaluator is not thread safe in any way.
        /// The <see cref="IEvaluatorFactory{T}"/>, which normally creates this instance, has a
        /// <see cref="IEvaluatorFactory{T}.IsThreadSafe"/> that correctly reflects whether the factory and
        /// evaluators it creates are thread safe or not.
        /// </summary>
        public bool IsThreadSafe
        {
            // Evaluate overwrites the parameter values and clears the caches held here, so
            // concurrent calls on one instance would interfere.
            get { return false; }
        }

        internal ParameterizedEvaluator5(IEvaluator<TResult> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter1> parameter1,
            EvaluatableParameterEvaluator<TParameter2> parameter2,
            EvaluatableParameterEvaluator<TParameter3> parameter3,
            EvaluatableParameterEvaluator<TParameter4> parameter4,
            EvaluatableParameterEvaluator<TParameter5> parameter5,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            m_parameter3 = parameter3;
            m_parameter4 = parameter4;
            m_parameter5 = parameter5;
            // The references and the list are kept as given. The list is not copied, so later
            // changes to it by the caller are seen here.
            m_cachingEvaluators = cachingEvaluators;
        }

        #region ICloneWithContext Members
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="existingInstance">Existing instance to copy.</param>
        /// <param name="context">Copy Context info.</param>
        private ParameterizedEvaluator5(ParameterizedEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult> existingInstance,
            CopyContext context)
        {
            // Registered before any reference is updated, so references that lead back to the
            // original during the updates below resolve to this copy.
            context.AddObjectMapping(existingInstance, this);
            // The fields start as the original's references, and UpdateEvaluatorReferences then
            // swaps each for its mapped copy.
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            m_parameter4 = existingInstance.m_parameter4;
            m_parameter5 = existingInstance.m_parameter5;
            // A new list, so the reference updates below leave the original's list unchanged.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates the references held by this evaluator using the given copy context.
        /// </summary>
        /// <param name="context">Copy context.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            m_parameter3 = context.UpdateReference(m_parameter3);
            m_parameter4 = context.UpdateReference(m_parameter4);
            m_parameter5 = context.UpdateReference(m_parameter5);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }
        #endregion ICloneWithContext Members

        #region IAvailability Members

        /// <summary>
        /// Returns true if this instance is available at the specified time. The time is evaluated
        /// using this class's underlying wrapped evaluators.
        /// </summary>
        /// <returns>True if this object is available, false otherwise.</returns>
        public bool IsAvailable(JulianDate date)
        {
            // Available only when the wrapped evaluator, every parameter and every caching
            // evaluator are. Evaluation stops at the first false.
            return m_evaluatorToParameterize.IsAvailable(date) &&
                m_parameter1.IsAvailable(date) &&
                m_parameter2.IsAvailable(date) &&
                m_parameter3.IsAvailable(date) &&
                m_parameter4.IsAvailable(date) &&
                m_parameter5.IsAvailable(date) &&
                EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Computes availability of this object within the given intervals. The availability is
        /// computed from this class's underlying wrapped evaluators.
        /// </summary>
        /// <param name="consideredIntervals">Considered intervals.</param>
        /// <returns>Availability intervals.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The result is the intersection of every part's availability within the considered
            // intervals.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals)
                .Intersect(m_parameter1.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter3.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter4.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(m_parameter5.GetAvailabilityIntervals(consideredIntervals))
                .Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        #endregion IAvailability Members

        #region ICloneWithContext Members
        /// <summary>
        /// Clone this instance of ParameterizedEvaluator.
        /// </summary>
        /// <param name="context">Copy context
        /// </param>
        /// <returns>A copy of this ParameterizedEvaluator is returned.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedEvaluator5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult>(this, context);
        }
        #endregion ICloneWithContext Members

        #region IDisposable Members

        /// <summary>
        /// Disposes this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposing">True to dispose of managed objects.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes every wrapped part, including the caching evaluators.
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                m_parameter3.Dispose();
                m_parameter4.Dispose();
                m_parameter5.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        #endregion IDisposable Members

        /// <summary>
        /// Returns an IEvaluator that enables caching for all evaluators resulting from 
        /// this object.
        /// </summary>
        /// <returns>Evaluator with caching enabled</returns>
        public IEvaluator GetCachingWrapper()
        {
            // Returns this instance, and no separate caching wrapper is created.
            return this;
        }

        /// <summary>
        /// Evaluate the wrapped evaluator at a given point in time, the result is expressed in terms of a 
        /// <typeparamref name="TResult"/> IEvaluator type and supplied to this this method, along with a given temporal
        /// position and the parameters. In C# syntax this is defined as:
        /// <br/>
        /// <br/><c>public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, ...,  TParameter5 parameter5);</c>
        /// </summary>
        /// <param name="date">Date to evaluate.</param>
        /// <param name="parameter1"><typeparamref name="TParameter1"/> parameter.</param>
        /// <param name="parameter2"><typeparamref name="TParameter2"/> parameter.</param>
        /// <param name="parameter3"><typeparamref name="TParameter3"/> parameter.</param>
        /// <param name="parameter4"><typeparamref name="TParameter4"/> parameter.</param>
        /// <param name="parameter5"><typeparamref name="TParameter5"/> parameter.</param>
        /// <returns>The result of evaluating <see cref="IEvaluator{T}.Evaluate(JulianDate)"/>.</returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4, TParameter5 parameter5)
        {
            // Runs on every call, even when the arguments repeat those of the previous call.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                cachingEvaluator.ClearCache();
            }

            // The values stay set after the call returns, so the parameters keep the last
            // arguments until the next Evaluate.
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;
            m_parameter5.Value = parameter5;

            // The wrapped evaluator sees the values just assigned.
            return m_evaluatorToParameterize.Evaluate(date);
        }
    }
}
