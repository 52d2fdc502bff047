using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Describes how a JulianDate-based function is to be sampled.  Properties are provided to control
    /// the maximum size of a step between samples, as well as controlling the step size used near
    /// interesting points like local minimums and maximums.
    /// </summary>
    public sealed class JulianDateFunctionSampling : DefinitionalObject, IEquatable<JulianDateFunctionSampling>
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
        /// like local min/max, singularities, etc.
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
                // Zero is rejected as well as negative values. This check runs on assignment,
                // while the step properties are only checked when a sampler is requested.
                if (value.TotalSeconds <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyMustBePositive);
                }
                m_tolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the sampling suggestions provided by the function,
        /// or if this object should determine a step size.
        /// If true, the function may prevent this object from sampling parts of the function that are not
        /// applicable (i.e., interpolation functions that don't exist, functions that don't exist at the
        /// requested dates, etc.).  True is the default.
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
        /// The defaults satisfy ValidateProperties: 0.01 &lt;= 60 &lt;= 360 seconds.
        /// </summary>
        private Duration m_minimum = Duration.FromSeconds(0.01);
        private Duration m_maximum = Duration.FromSeconds(360.0);
        private Duration m_default = Duration.FromSeconds(60.0);
        private Duration m_trending = Duration.FromSeconds(0.1);
        private Duration m_tolerance = Duration.FromSeconds(0.005);
        private bool m_useFunctionSamplingSuggestion = true;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public JulianDateFunctionSampling()
        { }

        /// <summary>
        /// Used by Clone. It copies all six settings, so the clone compares equal to this instance.
        /// </summary>
        private JulianDateFunctionSampling(JulianDateFunctionSampling existingInstance, CopyContext context)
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
        [Obsolete("This constructor has been deprecated in favor of the CopyContext constructor.")]
        public JulianDateFunctionSampling(JulianDateFunctionSampling existingInstance)
        {
            // Copies the same six fields as the CopyContext constructor. When a field is added,
            // both constructors must copy it.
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
            return new JulianDateFunctionSampling(this, context);
        }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.EnumerateDependencies"]/*' />
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        { }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.ComputeCurrentDefinitionHashCode"]/*' />
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Covers the same six fields that CheckForSameDefinition compares. A field added to
            // one must be added to the other, or equal definitions could hash differently.
            return HashCode.Combine(1335123053,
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
            var otherVariable = other as JulianDateFunctionSampling;
            return (otherVariable != null) &&
                   m_default.Equals(otherVariable.m_default) &&
                   m_maximum.Equals(otherVariable.m_maximum) &&
                   m_minimum.Equals(otherVariable.m_minimum) &&
                   m_tolerance.Equals(otherVariable.m_tolerance) &&
                   m_trending.Equals(otherVariable.m_trending) &&
                   m_useFunctionSamplingSuggestion == otherVariable.m_useFunctionSamplingSuggestion;
        }

        /// <summary>
        /// Determines whether this <see cref="JulianDateFunctionSampling"/> equals another one.  Equality is based on the values of all properties.
        /// </summary>
        /// <param name="other">The object to compare to this one.</param>
        /// <returns><c>true</c> if the objects have equal property values; otherwise <c>false</c>.</returns>
        public bool Equals(JulianDateFunctionSampling other)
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
            return Equals(obj as JulianDateFunctionSampling);
        }

        /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="DefinitionalObject.GetHashCode"]/*'/>
        public override int GetHashCode()
        {
            // Built from the same fields that Equals compares, so equal instances give equal hash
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
        /// <see cref="JulianDateFunctionSampling"/> and an optional <see cref="Function{TX,TY}.NextSampleSuggestion"/>.
        /// </summary>
        /// <returns>An object that computes samples according to the rules defined by this instance of
        /// <see cref="JulianDateFunctionSampling"/>.</returns>
        public IJulianDateFunctionSampler GetFunctionSampler()
        {
            // A null function gives no suggestions, so steps come only from DefaultStep,
            // MinimumStep and MaximumStep.
            return GetFunctionSampler(null);
        }

        /// <summary>
        /// Gets an object that computes samples according to the rules defined by this instance of
        /// <see cref="JulianDateFunctionSampling"/> and an optional <see cref="Function{TX,TY}.NextSampleSuggestion"/>.
        /// </summary>
        /// <param name="function">The function that will be sampled.</param>
        /// <returns>An object that computes samples according to the rules defined by this instance of
        /// <see cref="JulianDateFunctionSampling"/>.</returns>
        public IJulianDateFunctionSampler GetFunctionSampler(Function<JulianDate, double> function)
        {
            // Settings are checked here rather than in the setters, so they can pass through
            // inconsistent states while being edited. An invalid combination fails only when a
            // sampler is requested.
            ValidateProperties();

            // The strategy reads the settings once. Assignments made to this object afterwards do
            // not reach a sampler already handed out.
            return new FunctionSamplingStrategy(this, function);
        }

        private void ValidateProperties()
        {
            // With a zero minimum, a suggestion lying behind the last sample would be clamped to a
            // zero step, and sampling would not move forward. Values within 1e-10 of zero are
            // rejected, as well as negative ones.
            if (m_minimum.EqualsEpsilon(Duration.FromSeconds(0.0), 1e-10))
            {
                throw new PropertyInvalidException("MinimumStep", PropertyInvalidException.PropertyMustBePositive);
            }

            if (m_minimum < Duration.FromSeconds(0.0))
            {
                throw new PropertyInvalidException("MinimumStep", PropertyInvalidException.PropertyMustBePositive);
            }

            // The required order is MinimumStep <= DefaultStep <= MaximumStep, with equality
            // allowed at each end.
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
        /// The sampler handed out by GetFunctionSampler. It holds a snapshot of the step settings
        /// plus the optional function.
        /// </summary>
        private sealed class FunctionSamplingStrategy :
            IJulianDateFunctionSampler,
            IThreadAware,
            ICloneWithContext
        {
            private Duration m_minimum;
            private Duration m_maximum;
            private Duration m_default;
            private Duration m_trending;
            private bool m_useFunctionSamplingSuggestion;
            private Function<JulianDate, double> m_function;

            public bool UsesFunctionSuggestion
            {
                get
                {
                    return m_useFunctionSamplingSuggestion;
                }
            }

            public bool IsThreadSafe
            {
                // Without a function, the sampler only reads fields fixed at construction. With a
                // function, thread safety follows the function's own setting.
                get { return m_function == null || m_function.IsThreadSafe; }
            }

            public FunctionSamplingStrategy(JulianDateFunctionSampling sampling, Function<JulianDate, double> function)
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
                // The mapping is registered before the function reference is updated, so it
                // already exists while the context handles the function.
                context.AddObjectMapping(existingInstance, this);

                m_minimum = existingInstance.m_minimum;
                m_maximum = existingInstance.m_maximum;
                m_default = existingInstance.m_default;
                m_trending = existingInstance.m_trending;
                m_useFunctionSamplingSuggestion = existingInstance.m_useFunctionSamplingSuggestion;
                m_function = context.UpdateReference(existingInstance.m_function);
            }

            /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="JulianDateFunctionSampler.GetNextSample"]/*'/>
            public JulianDate GetNextSample(JulianDate intervalStart, JulianDate intervalStop, JulianDate lastSample)
            {
                // A suggestion equal to lastSample means "no suggestion": GetNextSamplePoint sees
                // a zero step and falls back to DefaultStep. The same happens when suggestions are
                // disabled or no function was given.
                JulianDate functionSuggestion = lastSample;
                if (m_useFunctionSamplingSuggestion && m_function != null)
                {
                    functionSuggestion = m_function.GetNextSampleSuggestion(lastSample);
                }
                return GetNextSamplePoint(lastSample, intervalStart, intervalStop, functionSuggestion);
            }

            /// <include file='../Shared/Documentation.xml' path='Documentation/Member[@name="JulianDateFunctionSampler.GetNextSamplePoint"]/*'/>
            public JulianDate GetNextSamplePoint(JulianDate lastSample, JulianDate firstPoint, JulianDate lastPoint, JulianDate functionSuggestion)
            {
                // Worked example with the defaults over an interval from 0 to 1000 s. From 0, the
                // next sample is 0.1, the trending step. From 0.1 with no suggestion it is 60.1. A
                // suggestion 500 s ahead is cut to a 360 s step, and one 0.001 s ahead is raised
                // to a 0.01 s step.
                JulianDate next;

                // If the last sample time is close to the start of the interval
                // then use the trending value as the step size (unless it's zero)
                if (lastSample.EqualsEpsilon(firstPoint, 1e-10) && (m_trending.Days > 0 || m_trending.Seconds > 0.0))
                {
                    next = lastSample.Add(m_trending);
                }

                // Otherwise use the function's suggestion, if enabled
                else
                {
                    // With suggestions disabled, next starts equal to lastSample, which the check
                    // below turns into a DefaultStep.
                    next = (m_useFunctionSamplingSuggestion ? functionSuggestion : lastSample);

                    // If the step we computed is equal to the last time, use the default
                    // step size instead
                    if (next.EqualsEpsilon(lastSample, 1e-10))
                    {
                        next = lastSample.Add(m_default);
                    }

                    // Don't allow the step size to go beyond our range
                    Duration deltat = next.Subtract(lastSample);
                    // MinimumStep is validated positive, so every result of this branch lies at
                    // least MinimumStep after lastSample, even when the suggestion lay behind it.
                    if (deltat > m_maximum)
                    {
                        next = lastSample.Add(m_maximum);
                    }
                    else if (deltat < m_minimum)
                    {
                        next = lastSample.Add(m_minimum);
                    }
                }
                // Near the end, the sample is pulled back to TrendingStep before lastPoint, so the
                // edge is approached with a fine step. Example: with lastSample 990 and lastPoint
                // 1000, a candidate of 1050 becomes 999.9.
                if (next >= lastPoint)
                {
                    JulianDate preLastPoint = lastPoint.Subtract(m_trending);
                    if (preLastPoint > lastSample)
                    {
                        next = preLastPoint;
                    }
                    else
                    {
                        // If the pull-back would not move forward and lastSample is still at the
                        // interval start, the midpoint is used instead. Example: an interval from
                        // 0 to 0.05 with a 0.1 trending step gives 0.025.
                        if (lastSample.EqualsEpsilon(firstPoint, 1e-10))
                        {
                            double sec = (lastPoint - firstPoint).TotalSeconds;
                            preLastPoint = firstPoint.AddSeconds(sec / 2.0);
                            if (preLastPoint > lastSample)
                            {
                                next = preLastPoint;
                            }
                        }
                    }
                }
                // The result can still lie at or past lastPoint. Continuing the example above,
                // from 999.9 the candidate 1059.9 is returned unchanged.
                return next;
            }

            public object Clone(CopyContext context)
            {
                return new FunctionSamplingStrategy(this, context);
            }
        }
    }
}
