using System;

namespace VALLELOR.Foundation.Infrastructure
{
    /// <summary>
    /// A <see cref="IEvaluator{TDiscreteEvaluation}"/> used as an argument to
    /// <see cref="IParameterizable"/> objects to specify how a given parameter's
    /// value is computed by that object.
    /// </summary>
    /// <typeparam name="T">The type of object produced by this evaluator.</typeparam>
    public class ParameterEvaluator<T> : IEvaluator<T>, IParameterEvaluator
    {
        /// <summary>
        /// Created lazily and then shared, so every caller of GetEvaluatableInstance on this object
        /// gets the same instance.
        /// </summary>
        internal EvaluatableParameterEvaluator<T> m_instance;

        /// <summary>
        /// Whether a default value was specified.
        /// </summary>
        /// <value>True if a default value was provided in the constructor to this parameter evaluator.</value>
        public bool HasDefaultValue { get; private set; }

        /// <summary>
        /// The default value to use.
        /// </summary>
        /// <value>The value given when the parameter evaluator was created.</value>
        public T DefaultValue { get; private set; }

        /// <summary>
        /// Gets a value indicating whether evaluation of this object is thread safe.
        /// </summary>
        /// <value>Whether the evaluation is thread-safe.</value>
        public bool IsThreadSafe { get{ return false; } }

        /// <summary>
        /// Returns whether the result of a call to the evaluator's <see cref="IEvaluator.Evaluate">Evaluate</see>
        /// method will change over time (generally the value that will be returned is a function of the specified time).
        /// </summary>
        /// <value>Whether the result of the <see cref="IEvaluator.Evaluate">Evaluate</see>
        /// method changes as a function of time.</value>
        public bool IsTimeVarying { get { return true; } }

        /// <summary>
        /// Creates a evaluator that does not source a default value.
        /// </summary>
        public ParameterEvaluator()
        {
            // Without a default, DefaultValue keeps default(T) and the evaluatable instance starts
            // with no value set from here.
            HasDefaultValue = false;
        }

        /// <summary>
        /// Creates an evaluator that sources the default value.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        public ParameterEvaluator(T defaultValue)
        {
            HasDefaultValue = true;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Copy constructor used by Clone.
        /// </summary>
        /// <param name="existingInstance">The existing instance.</param>
        /// <param name="context">The context.</param>
        protected ParameterEvaluator(ParameterEvaluator<T> existingInstance, CopyContext context)
        {
            // The context must not be null here. The mapping is registered first so
            // UpdateReference calls on this context can find this copy.
            context.AddObjectMapping(existingInstance, this);

            // The copy starts by sharing the original's instance, which may still be null, and
            // then lets the context substitute its mapping for it.
            m_instance = existingInstance.m_instance;
            
            UpdateEvaluatorReferences(context);
        }

        IParameterEvaluator IParameterEvaluator.GetEvaluatableInstance()
        {
            // Forwards to the internal method so interface callers get the same cached instance.
            return GetEvaluatableInstance();
        }

        internal EvaluatableParameterEvaluator<T> GetEvaluatableInstance()
        {
            // Only the first call creates the instance and applies the default; later calls return
            // the same instance without resetting its value.
            if (m_instance == null)
            {
                m_instance = new EvaluatableParameterEvaluator<T>();
                if (HasDefaultValue)
                    m_instance.Value = DefaultValue;
            }

            return m_instance;
        }

        /// <summary>
        /// Evaluates the parameter according to the implementation of this evaluator.
        /// </summary>
        /// <remarks>This method will only get called if the instance is not part of an
        /// <see cref="EvaluatorGroup"/>.  Otherwise, it is replaced by an evaluatable instance of this evaluator.
        /// </remarks>
        /// <param name="date">The time at which evaluation should take place.</param>
        /// <returns>The new evaluation.</returns>
        public virtual T Evaluate(Time.JulianDate date)
        {
            // Always throws: this placeholder has no value of its own and has to be evaluated
            // through its evaluatable instance.
            throw new InvalidOperationException(CoreLocalization.InvalidParameterization);
        }

        /// <summary>
        /// Updates references held by this object based on mappings in the specified <paramref name="context"/>.
        /// </summary>
        /// <param name="context">The context.</param>
        public void UpdateEvaluatorReferences(CopyContext context)
        {
            m_instance = context.UpdateReference(m_instance);
        }

        /// <summary>
        /// Determines whether this instance is available for use at given time.
        /// </summary>
        /// <param name="date">The time to check for availability.</param>
        /// <returns><b>true</b> if this instance is available the specified time; otherwise, <b>false</b>.</returns>
        public bool IsAvailable(Time.JulianDate date)
        {
            // Reports availability at every date, whatever the argument.
            return true;
        }

        /// <summary>
        /// Returns the time intervals over which this <see cref="IAvailability"/> instance can be used.
        /// </summary>
        /// <param name="consideredIntervals">The considered intervals.</param>
        /// <returns>The time intervals over which this <see cref="IAvailability"/> instance can be used, as a subset
        /// of the <paramref name="consideredIntervals"/>.</returns>
        public Time.TimeIntervalCollection GetAvailabilityIntervals(Time.TimeIntervalCollection consideredIntervals)
        {
            // Ignores consideredIntervals and reports all time as available.
            return Time.TimeIntervalCollection.Infinite;
        }

        /// <summary>
        /// Returns an evaluator that wraps this evaluator adding caching supprot when appropriate.
        /// </summary>
        /// <returns>An evaluator that possibly caches the results of wrapped evaluators.</returns>
        public virtual IEvaluator GetCachingWrapper()
        {
            // No caching wrapper is added; the evaluator is returned as it is.
            return this;
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <param name="context">The context to use when copying this instance.</param>
        /// <returns>The copy.</returns>
        public virtual object Clone(CopyContext context)
        {
            return new ParameterEvaluator<T>(this, context);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        { }
    }
}
