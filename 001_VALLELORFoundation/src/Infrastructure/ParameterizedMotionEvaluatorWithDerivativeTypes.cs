using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// This class enables the creation of <see cref="MotionEvaluator"/> objects with
    /// a MotionEvaluator{T, T} wrapped inside to allow position and velocity motion.
    /// </summary>
    /// <typeparam name="TParameter">The type of the parameter to parameterize over.</typeparam>
    /// <typeparam name="TResult">The result of the evaluator wrapper.</typeparam>
    /// <typeparam name="TResultDerivative">The derivative of the result.</typeparam>
    public class ParameterizedMotionEvaluatorWithDerivativeType1<TParameter, TResult, TResultDerivative> : IEvaluator, ICloneWithContext
    {
        #region Fields

        private MotionEvaluator<TResult, TResultDerivative> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter> m_parameter;
        private List<ICachingEvaluator> m_cachingEvaluators;

        #endregion Fields

        #region IThreadAware

        /// <summary>
        /// Gets whether or not the evaluator is thread safe.
        /// </summary>
        public bool IsThreadSafe
        {
            get
            {
                // Evaluate writes the shared parameter value and clears shared caches, so
                // concurrent calls on one instance would interfere.
                return false;
            }
        }

        #endregion IThreadAware

        #region Constructor

        internal ParameterizedMotionEvaluatorWithDerivativeType1(
            MotionEvaluator<TResult, TResultDerivative> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter> parameter,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter = parameter;
            // The internal constructor keeps the caller's list as given; only the copy constructor
            // makes its own list.
            m_cachingEvaluators = cachingEvaluators;
        }

        private ParameterizedMotionEvaluatorWithDerivativeType1(
            ParameterizedMotionEvaluatorWithDerivativeType1<TParameter, TResult, TResultDerivative> existingInstance,
            CopyContext context)
        {
            // The mapping is registered before child references are updated, so any reference back
            // to the original inside the tree resolves to this copy.
            context.AddObjectMapping(existingInstance, this);
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter = existingInstance.m_parameter;
            // A new list is made so that UpdateCollectionReferences can swap entries for their
            // copies without changing the original instance's list.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            // Until this runs, the fields still point at the original's children; this replaces
            // each with its mapped copy.
            UpdateEvaluatorReferences(context);
        }

        #endregion Constructor

        #region IEvaluator

        /// <summary>
        /// Updates the references to the parent and child evaluators.
        /// </summary>
        /// <param name="context">The context that manages child evaluators.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter = context.UpdateReference(m_parameter);
            // The caching evaluators are updated through the same context, so they map to the same
            // copies that the wrapped evaluator uses.
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        #endregion IEvaluator

        #region IAvailability

        /// <summary>
        /// Determines if the evaluator is available at the specified <see cref="JulianDate"/>.
        /// </summary>
        /// <param name="date">The <see cref="JulianDate"/> at which to determine availability.</param>
        /// <returns>Returns true if the point is available at the specified <see cref="JulianDate"/>.</returns>
        public bool IsAvailable(JulianDate date)
        {
            // Check the availability of this evaluator, its parameter, and the caching evaluators.
            return m_evaluatorToParameterize.IsAvailable(date) && m_parameter.IsAvailable(date) && EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Gets an array of <see cref="TimeIntervalCollection"/> over which the evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">The list of intervals to be considered when looking at availability.</param>
        /// <returns>Returns a collection of date intervals over which the evaluator is available.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // The result is the intersection, so the evaluator is available only where the wrapped
            // evaluator, the parameter and every caching evaluator are all available.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(m_parameter.GetAvailabilityIntervals(consideredIntervals)).Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        #endregion IAvailability

        #region ICloneWithContext

        /// <summary>
        /// Copies this evaluator for use as a node within another evaluator tree. This copy will have
        /// distinct references to the parent and child evaluators.
        /// </summary>
        /// <param name="context">
        /// The context that enables the copy to properly map evaluator dependencies onto cloned copies.
        /// </param>
        /// <returns>Returns a copy of this evaluator.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluatorWithDerivativeType1<TParameter, TResult, TResultDerivative>(this, context);
        }

        #endregion ICloneWithContext

        #region IDisposable

        /// <summary>
        /// Disposes of this evaluator freeing any caching resources in use. This method is
        /// specified by <see cref="System.IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this evaluator freeing any caching resources in use.
        /// </summary>
        /// <param name="disposing">True if we want to dispose.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This instance owns the wrapped evaluator, the parameter and the caching
                // evaluators, and disposes all of them.
                m_evaluatorToParameterize.Dispose();
                m_parameter.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        #endregion IDisposable

        #region ParameterizedMotionEvaluatorWithDerivativeType1 Methods

        /// <summary>
        /// Returns this instance.
        /// </summary>
        /// <returns>Returns this instance.</returns>
        /// <remarks>
        /// The base definition returns a new <see cref="CachingEvaluator"/> instance.  This
        /// override exists to allow this instance, instead of a caching wrapper, to be the
        /// wrapping evaluator for this instance.
        /// </remarks>
        public IEvaluator GetCachingWrapper()
        {
            return this;
        }

        /// <summary>
        /// Evaluates this motion evaluator at the given date and with the parameter passed.
        /// </summary>
        /// <param name="date">The date at which to evaluate.</param>
        /// <param name="parameter">The parameter to evaluate the evaluator at.</param>
        /// <returns>Returns the value that results from the evaluation.</returns>
        public TResult Evaluate(JulianDate date, TParameter parameter)
        {
            // Update the all the internal caches and _parameter to fit this evaluation.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
               // Caches are cleared before the new parameter is set, so no value computed under
               // the previous parameter is reused.
               cachingEvaluator.ClearCache();
            }

            // Update the parameter with the given value.
            m_parameter.Value = parameter;

            // Evaluate the specified evaluator and return the result.
            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates the Motion instance associated with this evaluator at the given date, order,
        /// and with the parameter passed.
        /// </summary>
        /// <param name="date">The date at which to evaluate.</param>
        /// <param name="order">The order of motion to evaluate.</param>
        /// <param name="parameter">The parameter to evaluate the evaluator at.</param>
        /// <returns>Returns the Motion instance that was associated with this evaluator resulting from the evaluation.</returns>
        public Motion<TResult, TResultDerivative> Evaluate(JulianDate date, int order, TParameter parameter)
        {
            // Update the all the internal caches and _parameter to fit this evaluation.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                // Same order as the single-value overload: clear the caches, set the parameter,
                // then evaluate.
                cachingEvaluator.ClearCache();
            }

            // Update the parameter with the given value.
            m_parameter.Value = parameter;

            // Evaluate the specified evaluator and return the result.
            return m_evaluatorToParameterize.Evaluate(date, order);
        }

        #endregion BaseEvaluatorOperations Methods
    }

    /// <summary>
    /// This class enables the creation of MotionEvaluator objects with a IMotionEvaluator wrapped inside.
    /// </summary>
    /// <typeparam name="TParameter1">The type of the first parameter to parameterize over.</typeparam>
    /// <typeparam name="TParameter2">The type of the second parameter to parameterize over.</typeparam>
    /// <typeparam name="TResult">The type of the wrapper evaluator.</typeparam>
    [SuppressMessage(
         "Microsoft.Design",
         "CA1005:AvoidExcessiveParametersOnGenericTypes",
         Justification = "This class provides the maximum level of functionality so many parameters are needed.")]
    public class ParameterizedMotionEvaluator2<TParameter1, TParameter2, TResult> : IEvaluator, ICloneWithContext
    {
        #region Fields
        private MotionEvaluator<TResult> m_evaluatorToParameterize;
        private EvaluatableParameterEvaluator<TParameter1> m_parameter1;
        private EvaluatableParameterEvaluator<TParameter2> m_parameter2;
        private List<ICachingEvaluator> m_cachingEvaluators;
        #endregion Fields

        #region IThreadAware

        /// <summary>
        /// Gets whether or not the evaluator is thread safe.
        /// </summary>
        public bool IsThreadSafe
        {
            get
            {
                // Evaluate writes both shared parameter values and clears shared caches, so
                // concurrent calls on one instance would interfere.
                return false;
            }
        }

        #endregion IThreadAware

        #region Constructor

        internal ParameterizedMotionEvaluator2(
            MotionEvaluator<TResult> evaluatorToParameterize,
            EvaluatableParameterEvaluator<TParameter1> parameter1,
            EvaluatableParameterEvaluator<TParameter2> parameter2,
            List<ICachingEvaluator> cachingEvaluators)
        {
            m_evaluatorToParameterize = evaluatorToParameterize;
            m_parameter1 = parameter1;
            m_parameter2 = parameter2;
            m_cachingEvaluators = cachingEvaluators;
        }

        private ParameterizedMotionEvaluator2(
            ParameterizedMotionEvaluator2<TParameter1, TParameter2, TResult> existingInstance,
            CopyContext context)
        {
            // The mapping is registered before child references are updated, so references back to
            // the original resolve to this copy.
            context.AddObjectMapping(existingInstance, this);
            m_evaluatorToParameterize = existingInstance.m_evaluatorToParameterize;
            m_parameter1 = existingInstance.m_parameter1;
            m_parameter2 = existingInstance.m_parameter2;
            // A new list is made so that updating references in the copy leaves the original's
            // list unchanged.
            m_cachingEvaluators = new List<ICachingEvaluator>(existingInstance.m_cachingEvaluators);

            UpdateEvaluatorReferences(context);
        }

        #endregion Constructor

        #region IEvaluator

        /// <summary>
        /// Updates the references to the child evaluators.
        /// </summary>
        /// <param name="context">The context that manages child evaluators.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_evaluatorToParameterize = context.UpdateReference(m_evaluatorToParameterize);
            m_parameter1 = context.UpdateReference(m_parameter1);
            m_parameter2 = context.UpdateReference(m_parameter2);
            EvaluatorHelper.UpdateCollectionReferences(m_cachingEvaluators, context);
        }

        #endregion IEvaluator

        #region IAvailability

        /// <summary>
        /// Determines if the evaluator is available at the specified <see cref="JulianDate"/>.
        /// </summary>
        /// <param name="date">The <see cref="JulianDate"/> at which to determine availability.</param>
        /// <returns>Returns true if the point is available at the specified <see cref="JulianDate"/>.</returns>
        public bool IsAvailable(JulianDate date)
        {
            // Check the availability of this evaluator, its parameters, and the caching evaluators.
            return m_evaluatorToParameterize.IsAvailable(date) && m_parameter1.IsAvailable(date) && m_parameter2.IsAvailable(date) && EvaluatorHelper.IsAvailable(date, m_cachingEvaluators);
        }

        /// <summary>
        /// Gets an array of <see cref="TimeIntervalCollection"/> over which the evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">The list of intervals to be considered when looking at availability.</param>
        /// <returns>Returns a collection of date intervals over which the evaluator is available.</returns>
        public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
        {
            // Available only where the wrapped evaluator, both parameters and every caching
            // evaluator are all available.
            return m_evaluatorToParameterize.GetAvailabilityIntervals(consideredIntervals).Intersect(m_parameter1.GetAvailabilityIntervals(consideredIntervals)).Intersect(m_parameter2.GetAvailabilityIntervals(consideredIntervals)).Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_cachingEvaluators));
        }

        #endregion IAvailability

        #region ICloneWithContext

        /// <summary>
        /// Copies this evaluator for use as a node within another evaluator tree. This copy will have
        /// distinct references to the parent and child evaluators.
        /// </summary>
        /// <param name="context">
        /// The context that enables the copy to properly map evaluator dependencies onto cloned copies.
        /// </param>
        /// <returns>Returns a copy of this evaluator.</returns>
        public object Clone(CopyContext context)
        {
            return new ParameterizedMotionEvaluator2<TParameter1, TParameter2, TResult>(this, context);
        }

        #endregion ICloneWithContext

        #region IDisposable

        /// <summary>
        /// Disposes of this evaluator freeing any caching resources in use. This method is
        /// specified by <see cref="System.IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this evaluator freeing any caching resources in use.
        /// </summary>
        /// <param name="disposing">True if we want to dispose.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This instance owns the wrapped evaluator, both parameters and the caching
                // evaluators, and disposes all of them.
                m_evaluatorToParameterize.Dispose();
                m_parameter1.Dispose();
                m_parameter2.Dispose();
                EvaluatorHelper.Dispose(m_cachingEvaluators, true);
            }
        }

        #endregion IDisposable

        #region ParameterizedMotionEvaluator2 Methods

        /// <summary>
        /// Returns this instance.
        /// </summary>
        /// <returns>Returns this instance.</returns>
        /// <remarks>
        /// The base definition returns a new <see cref="CachingEvaluator"/> instance.  This
        /// override exists to allow this instance, instead of a caching wrapper, to be the
        /// wrapping evaluator for this instance.
        /// </remarks>
        public IEvaluator GetCachingWrapper()
        {
            return this;
        }

        /// <summary>
        /// Evaluates this motion evaluator at the given date and with the parameter passed.
        /// </summary>
        /// <param name="date">The date of motion to evaluate.</param>
        /// <param name="parameter1">The first parameter to pass to the evaluator for evaluation.</param>
        /// <param name="parameter2">The second parameter to pass to the evaluator for evaluation.</param>
        /// <returns>Returns the value that results from the evaluation.</returns>
        public TResult Evaluate(JulianDate date, TParameter1 parameter1, TParameter2 parameter2)
        {
            // Update the all the internal caches and _parameter to fit this evaluation.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                 // Caches are cleared before either parameter changes, so no value cached under
                 // the previous pair is reused.
                 cachingEvaluator.ClearCache();
            }

            // Update the parameter with the given value.
            m_parameter1.Value = parameter1;
            // Both parameters are set before evaluating, so the wrapped evaluator never sees a mix
            // of old and new values.
            m_parameter2.Value = parameter2;

            // Evaluate the specified evaluator and return the result.
            return m_evaluatorToParameterize.Evaluate(date);
        }

        /// <summary>
        /// Evaluates the Motion instance associated with this evaluator at the given date, order,
        /// and with the parameter passed.
        /// </summary>
        /// <param name="date">The date at which to evaluate.</param>
        /// <param name="order">The order of motion to evaluate.</param>
        /// <param name="parameter1">The first parameter to pass to the evaluator for evaluation.</param>
        /// <param name="parameter2">The second parameter to pass to the evaluator for evaluation.</param>
        /// <returns>Returns the Motion instance that was associated with this evaluator resulting from the evaluation.</returns>
        public Motion<TResult> Evaluate(JulianDate date, int order, TParameter1 parameter1, TParameter2 parameter2)
        {
            // Update the all the internal caches and _parameter to fit this evaluation.
            foreach (ICachingEvaluator cachingEvaluator in m_cachingEvaluators)
            {
                // Same order as the single-value overload: clear the caches, set both parameters,
                // then evaluate.
                cachingEvaluator.ClearCache();
            }

            // Update the parameter with the given value.
            m_parameter1.Value = parameter1;
            m_parameter2.Value = parameter2;

            // Evaluate the specified evaluator and return the result.
            return m_evaluatorToParameterize.Evaluate(date, order);
        }

        #endregion BaseEvaluatorOperations Methods
    }
}
