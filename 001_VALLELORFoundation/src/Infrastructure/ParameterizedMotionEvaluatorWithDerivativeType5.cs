using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A generic type that encapsulates a <see cref="MotionEvaluator{TResult,TResultDerivative}"/> and five 
    /// parameters used to parameterize it.
    /// </summary>
    /// <typeparam name="TParameter1">Desired type of the first parameter.</typeparam>
    /// <typeparam name="TParameter2">Desired type of the second parameter.</typeparam>
    /// <typeparam name="TParameter3">Desired type of the third parameter.</typeparam>
    /// <typeparam name="TParameter4">Desired type of the fourth parameter.</typeparam>
    /// <typeparam name="TParameter5">Desired type of the fifth parameter.</typeparam>
    /// <typeparam name="TResult">The type returned by the evaluator when evaluated.</typeparam>
    /// <typeparam name="TResultDerivative">The type of the derivative returned by the evaluator when evaluated.</typeparam>
    /// <remarks>This method will not cache <see cref="Evaluate(JulianDate, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5)"/>
    /// or <see cref="Evaluate(JulianDate, Int32, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5)"/> methods results so
    /// as not to use work space to cache results caches that will certainly be invalidated when the parameters change.
    /// </remarks>
    public class ParameterizedMotionEvaluatorWithDerivativeType5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative> : 
                                                 IEvaluator, ICloneWithContext
    {
        /// <summary>
        /// The wrapped evaluator reads the five parameter evaluators. Evaluate writes new values
        /// into those parameters before each call.
        /// </summary>
        private MotionEvaluator<TResult, TResultDerivative> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private EvaluatableParameterEvaluator<TParameter3> m_parameter3;
        private EvaluatableParameterEvaluator<TParameter4> m_parameter4;
        private EvaluatableParameterEvaluator<TParameter5> m_parameter5;
        /// <summary>
        /// Evaluators whose caches are cleared before each evaluation, because cached results
        /// depend on the previous parameter values.
        /// </summary>
        private List<ICachingEvaluator> m_cachingEvaluators;

        /// <summary>
        /// This property always returns <see langword="false"/> as it modifies its state on every call to
        /// <see cref="Evaluate(JulianDate, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5)"/> and
        /// <see cref="Evaluate(JulianDate, Int32, TParameter1, TParameter2, TParameter3, TParameter4, TParameter5)"/>.
        /// As such it is never "safe" to call it concurrently.
        /// </summary>
        public bool IsThreadSafe
        {
            get { return false; }
        }

        /// <summary>
        /// The caching list is stored as given, so the caller and this instance share the same list
        /// object.
        /// </summary>
        internal ParameterizedMotionEvaluatorWithDerivativeType5(MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize,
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
            m_cachingEvaluators = cachingEvaluators;
        }

        #region Copying

        private ParameterizedMotionEvaluatorWithDerivativeType5(ParameterizedMotionEvaluatorWithDerivativeType5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative> existingInstance, CopyContext context)
        {
            // Add a mapping here as the copied object will have UpdateOtherObjectReferences called on it.
            context.AddObjectMapping(existingInstance, this);

            // References are copied first and then remapped through the context by
            // UpdateEvaluatorReferences. Anything without a mapping stays shared with the source.
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            m_parameter3 = existingInstance.m_parameter3;
            m_parameter4 = existingInstance.m_parameter4;
            m_parameter5 = existingInstance.m_parameter5;
            // A new list is made so that remapping its entries does not alter the source
            // instance's list.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);
            UpdateEvaluatorReferences(context);
        }

        /// <summary>
        /// Updates the references to any <see cref="Evaluator"/> instances by querying an argument for the replacement.
        /// </summary>
        /// <param name="context">The argument that provides the new reference.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            // UpdateReference returns the mapped copy if there is one, otherwise the same object.
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            m_parameter3 = context.UpdateReference(m_parameter3);
            m_parameter4 = context.UpdateReference(m_parameter4);
            m_parameter5 = context.UpdateReference(m_parameter5);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        #endregion

        #region Availability Methods

        /// <summary>
        /// Checks to see if the evaluator has valid data at the specified date.
        /// </summary>
        /// <param name="date">JulianDate.</param>
        /// <returns>
        /// <see langword="false"/> if evaluation at the given date will definitely fail, otherwise <see langword="true"/>.
        /// </returns>
        public bool IsAvailable(JulianDate date)
        {
            // Every component must be available at the date. Evaluation stops at the first one
            // that is not.
            return 
                m_evaluatorToParameterize.IsAvailable(date) &&
                m_parameter1.IsAvailable(date) &&
                m_parameter2.IsAvailable(date) &&
                m_parameter3.IsAvailable(date) &&
                m_parameter4.IsAvailable(date) &&
                m_parameter5.IsAvailable(date) &&
                EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Returns a collection of time intervals, from those intervals passed in, in which this indicator has data.
        /// </summary>
        /// <param name="consideredIntervals">The intervals that are considered for availability.  If this is <see langword="null"/>, the results are the same as if it were a collection containing <see cref="TimeInterval.Infinite"/>.</param>
        /// <returns>
        /// A collection of time intervals representing when this indicator has data. The intervals in the
        /// returned collection will intersect a time interval in <see paramref="consideredIntervals"/>
        /// only when this indicator has data throughout the intersection.
        /// </returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Note that these availabilities are intersected and not unioned as all parameters are needed for all dates.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(
                   m_parameter1.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                   m_parameter2.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                   m_parameter3.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                   m_parameter4.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                   m_parameter5.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                   EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        #endregion

        #region Cloning

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <param name="context">
        /// The <see cref="CopyContext"/> for the copy.
        /// </param>
        /// <returns>
        /// A copy of this instance.
        /// </returns>
        public object Clone(CopyContext context)
        {
            // The private copy constructor registers the mapping and remaps references.
            return new ParameterizedMotionEvaluatorWithDerivativeType5<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TResult, TResultDerivative>(this, context);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposes the wrapped evaluator, all five parameters and the caching evaluators. Any
            // other holder of these same references must not use them afterward.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                m_parameter3.Dispose();
                m_parameter4.Dispose();
                m_parameter5.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        #endregion

        #region Evaluatable Methods

        /// <summary>
        /// Gets an <see cref="IEvaluator"/> for this instance.  This implementation returns this instance itself.
        /// </summary>
        /// <returns>This instance.</returns>
        public IEvaluator GetCachingWrapper()
        {
            // No separate caching wrapper is made, because results depend on parameter values that
            // change on every call.
            return this;
        }

        /// <overloads>
        /// Evaluates the <see cref="MotionEvaluator{TResult,TResultDerivative}"/> with the specified parameters.
        /// </overloads>
        /// <summary>
        /// Evaluates the <see cref="MotionEvaluator{TResult,TResultDerivative}"/> with the specified parameters.
        /// </summary>
        /// <param name="date">The JulianDate of the evaluation.</param>
        /// <param name="parameter1">The first parameter for this evaluator.</param>
        /// <param name="parameter2">The second parameter for this evaluator.</param>
        /// <param name="parameter3">The third parameter for this evaluator.</param>
        /// <param name="parameter4">The fourth parameter for this evaluator.</param>
        /// <param name="parameter5">The fifth parameter for this evaluator.</param>
        /// <returns>
        /// The result of evaluating the <see cref="MotionEvaluator{TResult,TResultDerivative}"/>.
        /// </returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4, TParameter5 parameter5)
        {
            // Order matters: caches are cleared, then parameters are set, then evaluation runs.
            // Otherwise stale results from earlier parameter values could be returned.
            foreach (var cachingEvaluator in m_cachingEvaluators)
                cachingEvaluator.ClearCache();

            // Parameter values are written into shared evaluator state. This is why the instance
            // cannot be evaluated from two threads at once.
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;
            m_parameter5.Value = parameter5;

            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates the <see cref="MotionEvaluator{TResult,TResultDerivative}"/> with the specified parameters.
        /// </summary>
        /// <param name="date">The JulianDate of the evaluation.</param>
        /// <param name="order">The requested Motion order.</param>
        /// <param name="parameter1">The first parameter for this evaluator.</param>
        /// <param name="parameter2">The second parameter for this evaluator.</param>
        /// <param name="parameter3">The third parameter for this evaluator.</param>
        /// <param name="parameter4">The fourth parameter for this evaluator.</param>
        /// <param name="parameter5">The fifth parameter for this evaluator.</param>
        /// <returns>
        /// The <see cref="Motion{TResult,TResultDerivative}"/> from evaluating the
        /// <see cref="MotionEvaluator{TResult,TResultDerivative}"/> with the requested <paramref name="order"/>.
        /// </returns>
        public Motion<TResult, TResultDerivative> Evaluate(JulianDate date, Int32 order, TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4, TParameter5 parameter5)
        {
            // Same clear, set and evaluate order as the other overload, so results never come from
            // caches filled with earlier parameter values.
            foreach (var cachingEvaluator in m_cachingEvaluators)
                cachingEvaluator.ClearCache();
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;
            m_parameter3.Value = parameter3;
            m_parameter4.Value = parameter4;
            m_parameter5.Value = parameter5;

            return m_evaluatorToParameterize.Evaluate(date, order);
        }

        #endregion
    }
}
