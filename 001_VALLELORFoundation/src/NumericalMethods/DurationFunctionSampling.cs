using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// The default strategy for how to sample a function.  Properties are provided to control the maximum size of
    /// a step between samples, as well as controlling the step size used near interesting points like local
    /// minimums and maximums.
    /// </summary>
    public sealed class DurationFunctionSampling : DefinitionalObject, IEquatable<DurationFunctionSampling>
    {
        /// <summary>
        /// Gets or sets the minimum allowable size of a step between samples.
        /// The default value is 0.01 seconds.
        /// </summary>
        public Duration MinimumStep
        {
            get
            {
                return m_minimum;
            }

            set
            {
                // Checked before assigning, so a frozen instance keeps its previous value.
                ThrowIfFrozen();
                m_minimum = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum allowable size of a step between samples.
        /// The default value is 360 seconds.
        /// </summary>
        public Duration MaximumStep
        {
            get
            {
                return m_maximum;
            }

            set
            {
                ThrowIfFrozen();
                m_maximum = value;
            }
        }

        /// <summary>
        /// Gets or sets the default size of a step between samples.
        /// This is the size used if the function provides no step size.
        /// The default value is 60 seconds.
        /// </summary>
        public Duration DefaultStep
        {
            get
            {
                return m_default;
            }

            set
            {
                ThrowIfFrozen();
                m_default = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the step between samples that is used near interesting points in the function,
        /// like local minimums/maximums, singularities, etc.
        /// The default value is 0.1 seconds.
        /// </summary>
        public Duration TrendingStep
        {
            get
            {
                return m_trending;
            }

            set
            {
                ThrowIfFrozen();
                m_trending = value;
            }
        }

        /// <summary>
        /// Gets or sets the numerical integration tolerance.
        /// The default value is 0.005 seconds.
        /// </summary>
        public Duration Tolerance
        {
            get
            {
                return m_tolerance;
            }

            set
            {
                ThrowIfFrozen();
                // Zero is rejected as well as negative values. Unlike the step properties, this is
                // enforced on assignment.
                if (value.TotalSeconds <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyMustBePositive);
                }
                m_tolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the sampling suggestions provided by the function,
        /// or if this object should determine a step size.  If true, the function may prevent
        /// this object from sampling parts of the function that are not applicable (i.e., interpolation functions
        /// that don't exist, functions that don't exist at the requested dates, etc.).  True is the default.
        /// </summary>
        public bool UseFunctionSamplingSuggestion
        {
            get
            {
                return m_useFunctionSamplingSuggestion;
            }

            set
            {
                ThrowIfFrozen();
                m_useFunctionSamplingSuggestion = value;
            }
        }

        /// <summary>
        /// The defaults pass ValidateProperties: 0.01 &lt;= 60 &lt;= 360 seconds.
        /// </summary>
        private Duration m_minimum = Duration.FromSeconds(0.01);
        private Duration m_maximum = Duration.FromSeconds(360.0);
        private Duration m_default = Duration.FromSeconds(60.0);
        private Duration m_trending = Duration.FromSeconds(0.1);
        private Duration m_tolerance = Duration.FromSeconds(0.005);
        private bool m_useFunctionSamplingSuggestion = true;

        /// <summary>
        /// Initializes a new <see cref="DurationFunctionSampling"/> instance.
        /// </summary>
        public DurationFunctionSampling()
        { }

        /// <summary>
        /// Used by Clone. It copies all six settings, so the copy compares equal to this instance.
        /// </summary>
        private DurationFunctionSampling(DurationFunctionSampling existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_minimum = existingInstance.m_minimum;
            m_maximum = existingInstance.m_maximum;
            m_default = existingInstance.m_default;
            m_trending = existingInstance.m_trending;
            m_tolerance = existingInstance.m_tolerance;
            m_useFunctionSamplingSuggestion = existingInstance.m_useFunctionSamplingSuggestion;
        }

        /// <summary>
        /// Initializes a new instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance that should be deep-copied into this new instance.</param>
        public DurationFunctionSampling(DurationFunctionSampling existingInstance)
        {
            // Copies the same fields as the CopyContext constructor. Both must be kept in step
            // when a field is added.
            m_minimum = existingInstance.m_minimum;
            m_maximum = existingInstance.m_maximum;
            m_default = existingInstance.m_default;
            m_trending = existingInstance.m_trending;
            m_tolerance = existingInstance.m_tolerance;
            m_useFunctionSamplingSuggestion = existingInstance.m_useFunctionSamplingSuggestion;
        }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.Clone"]/*' />
        public override object Clone(CopyContext context)
        {
            return new DurationFunctionSampling(this, context);
        }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.EnumerateDependencies"]/*' />
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        { }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.ComputeCurrentDefinitionHashCode"]/*' />
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Covers the same six fields as CheckForSameDefinition. Adding a field to only one of
            // them would let equal definitions hash differently.
            return HashCode.Combine(
                1472889726,
                m_default.GetHashCode(),
                m_maximum.GetHashCode(),
                m_minimum.GetHashCode(),
                m_tolerance.GetHashCode(),
                m_trending.GetHashCode(),
                m_useFunctionSamplingSuggestion.GetHashCode());
        }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.CheckForSameDefinition"]/*' />
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            var otherVariable = other as DurationFunctionSampling;
            return (otherVariable != null) &&
                   m_default.Equals(otherVariable.m_default) &&
                   m_maximum.Equals(otherVariable.m_maximum) &&
                   m_minimum.Equals(otherVariable.m_minimum) &&
                   m_tolerance.Equals(otherVariable.m_tolerance) &&
                   m_trending.Equals(otherVariable.m_trending) &&
                   m_useFunctionSamplingSuggestion == otherVariable.m_useFunctionSamplingSuggestion;
        }

        /// <summary>
        /// Determines whether this <see cref="DurationFunctionSampling"/> equals another one.  Equality is based on the values of all properties.
        /// </summary>
        /// <param name="other">The object to compare to this one.</param>
        /// <returns><c>true</c> if the objects have equal property values; otherwise <c>false</c>.</returns>
        public bool Equals(DurationFunctionSampling other)
        {
            return
                other != null &&
                m_minimum == other.m_minimum &&
                m_maximum == other.m_maximum &&
                m_default == other.m_default &&
                m_trending == other.m_trending &&
                m_tolerance == other.m_tolerance &&
                m_useFunctionSamplingSuggestion == other.m_useFunctionSamplingSuggestion;
        }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.Equals"]/*'/>
        public override bool Equals(object obj)
        {
            return Equals(obj as DurationFunctionSampling);
        }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.GetHashCode"]/*'/>
        public override int GetHashCode()
        {
            // Built from the fields that Equals compares, so equal instances give equal hash
            // codes.
            return HashCode.Combine(m_minimum.GetHashCode(),
                                    m_maximum.GetHashCode(),
                                    m_default.GetHashCode(),
                                    m_trending.GetHashCode(),
                                    m_tolerance.GetHashCode(),
                                    m_useFunctionSamplingSuggestion.GetHashCode());
        }

        /// <summary>
        /// Gets an object that computes samples according to the rules defined by this instance of
        /// <see cref="DurationFunctionSampling"/> and an optional <see cref="Function{TX,TY}.NextSampleSuggestion"/>.
        /// </summary>
        /// <returns>An object that computes samples according to the rules defined by this instance of
        /// <see cref="DurationFunctionSampling"/>.</returns>
        public IDurationFunctionSampler GetFunctionSampler()
        {
            // A null function offers no suggestions, so steps come only from DefaultStep,
            // MinimumStep and MaximumStep.
            return GetFunctionSampler(null);
        }

        /// <summary>
        /// Gets an object that computes samples according to the rules defined by this instance of
        /// <see cref="DurationFunctionSampling"/> and an optional <see cref="Function{TX,TY}.NextSampleSuggestion"/>.
        /// </summary>
        /// <param name="function">The function that will be sampled.</param>
        /// <returns>An object that computes samples according to the rules defined by this instance of
        /// <see cref="DurationFunctionSampling"/>.</returns>
        public IDurationFunctionSampler GetFunctionSampler(Function<Duration, double> function)
        {
            // Consistency is checked only here, not in the setters. An invalid combination fails
            // when a sampler is requested, not when a property is set.
            ValidateProperties();

            // The strategy takes its own copy of the settings. Later assignments on this object do
            // not affect samplers already returned.
            return new FunctionSamplingStrategy(this, function);
        }

        private void ValidateProperties()
        {
            // A zero minimum would let a suggestion behind the last sample be clamped to a zero
            // step, and sampling would stall. Values within 1e-10 of zero are rejected along with
            // negative ones.
            if (m_minimum.EqualsEpsilon(Duration.FromSeconds(0.0), 1e-10))
            {
                throw new PropertyInvalidException("MinimumStep", PropertyInvalidException.PropertyMustBePositive);
            }

            if (m_minimum < Duration.FromSeconds(0.0))
            {
                throw new PropertyInvalidException("MinimumStep", PropertyInvalidException.PropertyMustBePositive);
            }

            // The order MinimumStep <= DefaultStep <= MaximumStep must hold, with equality allowed
            // at each end.
            if (m_minimum > m_maximum)
            {
                throw new PropertyInvalidException("MaximumStep", CoreLocalization.MustBeGreaterThanOrEqualToMinimum);
            }

            if (m_default < m_minimum)
            {
                throw new PropertyInvalidException("DefaultStep", CoreLocalization.MustBeGreaterThanOrEqualToMinimum);
            }

            if (m_default > m_maximum)
            {
                throw new PropertyInvalidException("DefaultStep", CoreLocalization.MustBeLessThanOrEqualToMaximum);
            }
        }

        /// <summary>
        /// Returned by GetFunctionSampler. It snapshots the step settings and keeps the optional
        /// function.
        /// </summary>
        private sealed class FunctionSamplingStrategy :
            IDurationFunctionSampler,
            IThreadAware,
            ICloneWithContext
        {
            private Duration m_minimum;
            private Duration m_maximum;
            private Duration m_default;
            private Duration m_trending;
            private bool m_useFunctionSamplingSuggestion;
            private Function<Duration, double> m_function;

            public bool UsesFunctionSuggestion
            {
                get
                {
                    return m_useFunctionSamplingSuggestion;
                }
            }

            public bool IsThreadSafe
            {
                // With no function, only fields fixed at construction are read. Otherwise, thread
                // safety follows the function.
                get { return m_function == null || m_function.IsThreadSafe; }
            }

            public FunctionSamplingStrategy(DurationFunctionSampling sampling, Function<Duration, double> function)
            {
                m_minimum = sampling.MinimumStep;
                m_maximum = sampling.MaximumStep;
                m_default = sampling.DefaultStep;
                m_trending = sampling.TrendingStep;
                m_useFunctionSamplingSuggestion = sampling.UseFunctionSamplingSuggestion;
                m_function = function;
            }

            private FunctionSamplingStrategy(FunctionSamplingStrategy existingInstance, CopyContext context)
            {
                // The mapping is added before the function reference is updated, so it is already
                // present while the context handles the function.
                context.AddObjectMapping(existingInstance, this);

                m_minimum = existingInstance.m_minimum;
                m_maximum = existingInstance.m_maximum;
                m_default = existingInstance.m_default;
                m_trending = existingInstance.m_trending;
                m_useFunctionSamplingSuggestion = existingInstance.m_useFunctionSamplingSuggestion;
                m_function = context.UpdateReference(existingInstance.m_function);
            }

            /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DurationFunctionSampler.GetNextSample"]/*'/>
            public Duration GetNextSample(Duration intervalStart, Duration intervalStop, Duration lastSample)
            {
                // Leaving the suggestion equal to lastSample signals "no suggestion", and
                // GetNextSamplePoint then uses DefaultStep. This covers both disabled suggestions
                // and a missing function.
                Duration functionSuggestion = lastSample;
                if (m_useFunctionSamplingSuggestion && m_function != null)
                {
                    functionSuggestion = m_function.GetNextSampleSuggestion(lastSample);
                }
                return GetNextSamplePoint(lastSample, intervalStart, intervalStop, functionSuggestion);
            }

            /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DurationFunctionSampler.GetNextSamplePoint"]/*'/>
            public Duration GetNextSamplePoint(Duration lastSample, Duration firstPoint, Duration lastPoint, Duration functionSuggestion)
            {
                // Example with the defaults over an interval from 0 to 1000 s. From 0, the next
                // sample is 0.1. From 0.1 with no suggestion it is 60.1. A suggestion 500 s ahead
                // is limited to a 360 s step, and one 0.001 s ahead is raised to a 0.01 s step.
                Duration next;

                // If the last sample time is close to the start of the interval
                // then use the trending value as the step size (unless it's zero)
                if (lastSample.EqualsEpsilon(firstPoint, 1e-10) && (m_trending.Days > 0 || m_trending.Seconds > 0.0))
                {
                    next = lastSample.Add(m_trending);
                }

                // Otherwise use the function's suggestion, if enabled
                else
                {
                    // When suggestions are disabled, next equals lastSample, and the check below
                    // replaces it with a DefaultStep.
                    next = (m_useFunctionSamplingSuggestion ? functionSuggestion : lastSample);

                    // If the step we computed is equal to the last time, use the default
                    // step size instead
                    if (next.EqualsEpsilon(lastSample, 1e-10))
                    {
                        next = lastSample.Add(m_default);
                    }

                    // Don't allow the step size to go beyond our range
                    Duration deltat = next.Subtract(lastSample);
                    // Since MinimumStep is validated positive, this branch always advances by at
                    // least MinimumStep, even when the suggestion lay behind lastSample.
                    if (deltat > m_maximum)
                    {
                        next = lastSample.Add(m_maximum);
                    }
                    else if (deltat < m_minimum)
                    {
                        next = lastSample.Add(m_minimum);
                    }
                }
                // Close to the end, the sample is pulled back to TrendingStep before lastPoint.
                // Example: with lastSample 990 and lastPoint 1000, a candidate of 1050 becomes
                // 999.9.
                if (next >= lastPoint)
                {
                    Duration preLastPoint = lastPoint.Subtract(m_trending);
                    if (preLastPoint > lastSample)
                    {
                        next = preLastPoint;
                    }
                    else
                    {
                        // When pulling back would not advance and lastSample is still at the
                        // start, the midpoint is taken. Example: an interval from 0 to 0.05 with a
                        // 0.1 trending step gives 0.025.
                        if (lastSample.EqualsEpsilon(firstPoint, 1e-10))
                        {
                            double sec = (lastPoint - firstPoint).TotalSeconds;
                            preLastPoint = firstPoint + Duration.FromSeconds(sec / 2.0);
                            if (preLastPoint > lastSample)
                            {
                                next = preLastPoint;
                            }
                        }
                    }
                }
                // The result may still lie at or beyond lastPoint. From 999.9 in the example
                // above, 1059.9 is returned unchanged.
                return next;
            }

            public object Clone(CopyContext context)
            {
                return new FunctionSamplingStrategy(this, context);
            }
        }
    }
}
