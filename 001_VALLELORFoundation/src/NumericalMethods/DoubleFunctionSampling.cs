using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Defines the properties used to control how a function is sampled.
    /// </summary>
    public sealed class DoubleFunctionSampling : DefinitionalObject, IEquatable<DoubleFunctionSampling>
    {
        /// <summary>
        /// Gets or sets the minimum allowed step.
        /// </summary>
        /// <value>The minimum allowed step.  Default is 0.01.</value>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set the property on a frozen <see cref="DefinitionalObject"/>.
        /// </exception>
        public double MinimumStep
        {
            get { return m_minimum; }
            set
            {
                ThrowIfFrozen();
                m_minimum = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum allowed step.
        /// </summary>
        /// <value>The maximum allowed step.  Default is 360.0.</value>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set the property on a frozen <see cref="DefinitionalObject"/>.
        /// </exception>
        public double MaximumStep
        {
            get { return m_maximum; }
            set
            {
                ThrowIfFrozen();
                m_maximum = value;
            }
        }

        /// <summary>
        /// Gets or sets the default step size.
        /// </summary>
        /// <value>The default step size.  Default is 60.0.</value>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set the property on a frozen <see cref="DefinitionalObject"/>.
        /// </exception>
        public double DefaultStep
        {
            get { return m_default; }
            set
            {
                ThrowIfFrozen();
                m_default = value;
            }
        }

        /// <summary>
        /// Gets or sets a step size that will be used when bullets are considered to be trending, that is,
        /// all the bullets in the currently determined interval have the same value.
        /// </summary>
        /// <value>A step size used when the bullets in the currently determined interval have the same value.  Default is 0.1.</value>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set the property on a frozen <see cref="DefinitionalObject"/>.
        /// </exception>
        public double TrendingStep
        {
            get { return m_trending; }
            set
            {
                ThrowIfFrozen();
                m_trending = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance for determining if the function value at a new interval endpoint is constant over the interval.
        /// </summary>
        /// <value>The tolerance used to determine if the values of the function at interval ends are within numerical tolerance of the function value at the middle of the interval.  Default is 0.005.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when attempting to set the property to a value that is less than or equal to zero.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set the property on a frozen <see cref="DefinitionalObject"/>.
        /// </exception>
        public double Tolerance
        {
            get { return m_tolerance; }
            set
            {
                ThrowIfFrozen();
                if (value <= 0.0)
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyMustBePositive);
                m_tolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the function sampling suggestion.
        /// </summary>
        /// <value><see langword="true" /> if the function sampling suggestion will be used; otherwise, <see langword="false"/>.  Default is <see langword="true"/>.</value>
        /// <exception cref="InvalidOperationException">
        /// Thrown when attempting to set the property on a frozen <see cref="DefinitionalObject"/>.
        /// </exception>
        public bool UseFunctionSamplingSuggestion
        {
            get { return m_useFunctionSamplingSuggestion; }
            set
            {
                ThrowIfFrozen();
                m_useFunctionSamplingSuggestion = value;
            }
        }

// Default values
        private double m_minimum = 0.01;
        /// <summary>
        /// These defaults pass ValidateProperties: the minimum 0.01 is positive and the default
        /// 60.0 lies between 0.01 and 360.0.
        /// </summary>
        private double m_maximum = 360.0;
        private double m_default = 60.0;
        private double m_trending = 0.1;
        private double m_tolerance = 0.005;
        private bool m_useFunctionSamplingSuggestion = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleFunctionSampling"/> class.
        /// </summary>
        public DoubleFunctionSampling()
        {
        }

        #region Copying

        /// <summary>
        /// Used by Clone. It copies every definitional field. The list must match the fields
        /// compared in CheckForSameDefinition and hashed in ComputeCurrentDefinitionHashCode, or a
        /// copy would not be definitionally equal to its source.
        /// </summary>
        private DoubleFunctionSampling(DoubleFunctionSampling existingInstance, CopyContext context) : base(existingInstance, context)
        {
            m_minimum = existingInstance.m_minimum;
            m_maximum = existingInstance.m_maximum;
            m_default = existingInstance.m_default;
            m_trending = existingInstance.m_trending;
            m_tolerance = existingInstance.m_tolerance;
            m_useFunctionSamplingSuggestion = existingInstance.m_useFunctionSamplingSuggestion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleFunctionSampling"/> class to be a copy of an 
        /// existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing <see cref="DoubleFunctionSampling"/> instance whose values should be copied into this instance.</param>
        public DoubleFunctionSampling(DoubleFunctionSampling existingInstance)
        {
            // Copies the same six fields as the private copy constructor, without a CopyContext.
            // Keep both lists in step when a field is added.
            m_minimum = existingInstance.m_minimum;
            m_maximum = existingInstance.m_maximum;
            m_default = existingInstance.m_default;
            m_trending = existingInstance.m_trending;
            m_tolerance = existingInstance.m_tolerance;
            m_useFunctionSamplingSuggestion = existingInstance.m_useFunctionSamplingSuggestion;
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <param name="context">
        /// The <see cref="CopyContext"/> for the copy.
        /// </param>
        /// <returns>
        /// A copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new DoubleFunctionSampling(this, context);
        }

        #endregion

        /// <summary>
        /// Enumerates the instance dependencies using the provided dependency enumerator. Classes that derive from <see
        /// cref="DefinitionalObject" /> and contain references to other <see
        /// cref="DefinitionalObject" />s must override this method to expose those dependencies. 
        /// This method should not be called directly; to enumerate dependencies, 
        /// use <see cref="DefinitionalObject.EnumerateDependencies"/>.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
        }

        /// <summary>
        /// Returns the hash code of the current definition of this <see cref="DefinitionalObject" />.
        /// If the class derives from <see cref="DefinitionalObject" />, then it must override this method.
        /// </summary>
        /// <returns>
        /// The hash code of the current definition of the instance.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // Seven arguments bind to the params overload of Combine. The fixed leading constant
            // is mixed in ahead of the fields, so this is a different computation from GetHashCode
            // over the same values.
            return HashCode.Combine(1673339549, m_default.GetHashCode(), m_maximum.GetHashCode(),
                                    m_minimum.GetHashCode(), m_tolerance.GetHashCode(), m_trending.GetHashCode(), 
                                    m_useFunctionSamplingSuggestion.GetHashCode());
        }

        /// <summary>
        /// Implements a <see cref="DefinitionalObject" />-specific check for definitional equality.
        /// Derived classes which can be defined must override this method to compare the definitional properties
        /// of the instances.
        /// </summary>
        /// <param name="other">An instance of the same derived type as the class to compare to this one.</param>
        /// <returns>
        ///     <see langword="true" /> if the instances are definitionally equivalent; otherwise, <see langword="false" />.
        /// </returns>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            var that = other as DoubleFunctionSampling;

            // Doubles are compared exactly, so 0.01 and 0.010000000000000002 count as different
            // definitions.
            return (that != null) &&
                (m_default == that.m_default) &&
                (m_maximum == that.m_maximum) &&
                (m_minimum == that.m_minimum) &&
                (m_tolerance == that.m_tolerance) &&
                (m_trending == that.m_trending) &&
                (m_useFunctionSamplingSuggestion == that.m_useFunctionSamplingSuggestion);
        }


        #region IEquatable<DoubleFunctionSampling> Members

        /// <summary>
        /// Performs an equality test on two <see cref="DoubleFunctionSampling" /> instances.
        /// </summary>
        /// <param name="other">The instance to compare to this instance.</param>
        /// <returns>
        /// 	<see langword="true" /> if this instance is equal to <paramref name="other" />; otherwise, <see langword="false" />.
        /// </returns>
        public bool Equals(DoubleFunctionSampling other)
        {
            // This compares the same fields as CheckForSameDefinition. GetHashCode must hash
            // exactly these fields so that equal instances give equal hashes.
            return other != null &&
                m_minimum == other.m_minimum &&
                m_maximum == other.m_maximum &&
                m_default == other.m_default &&
                m_trending == other.m_trending &&
                m_tolerance == other.m_tolerance &&
                m_useFunctionSamplingSuggestion == other.m_useFunctionSamplingSuggestion;
        }

        #endregion

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj"><see cref="T:System.Object" /> to compare with the current instance.</param>
        /// <returns>
        /// <see langword="true" /> if <paramref name="obj" /> and this instance are the same type and represent the same value;
        /// otherwise, <see langword="false" />.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The "as" cast gives null for null and for any other type, and
            // Equals(DoubleFunctionSampling) returns false for null.
            return Equals(obj as DoubleFunctionSampling);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The settable fields feed the hash, so changing a property changes the hash. Do not
            // change an instance while it is a key in a hashed collection.
            return HashCode.Combine(m_minimum.GetHashCode(), m_maximum.GetHashCode(),
                m_default.GetHashCode(), m_trending.GetHashCode(), m_tolerance.GetHashCode(),
                m_useFunctionSamplingSuggestion.GetHashCode());
        }

        /// <summary>
        /// Creates an <see cref="IDoubleFunctionSampler"/> object with the <see cref="DoubleFunctionSampling"/> properties
        /// set on this <see cref="DoubleFunctionSampling"/>.
        /// </summary>
        /// <returns>A new <see cref="IDoubleFunctionSampler"/> instance.</returns>
        public IDoubleFunctionSampler GetFunctionSampler()
        {
            return GetFunctionSampler(null);
        }

        /// <summary>
        /// Creates an <see cref="IDoubleFunctionSampler"/> object that uses an input function to obtain
        /// sampling suggestions.
        /// </summary>
        /// <param name="function">A <see cref="Function{T,U}"/> whose sampling suggestion is used when
        /// <see cref="UseFunctionSamplingSuggestion"/> is <see langword="true"/>.</param>
        /// <returns>A new <see cref="IDoubleFunctionSampler"/> instance.</returns>
        public IDoubleFunctionSampler GetFunctionSampler(Function<double, double> function)
        {
            // Checks run here, not in the setters. This lets properties pass through inconsistent
            // states while being edited, for example raising the minimum above the maximum before
            // raising the maximum.
            ValidateProperties();

            // The sampler takes a snapshot of the step values, so later changes to this object do
            // not reach a sampler that already exists.
            return new FunctionSamplingStrategy(this, function);
        }

        private void ValidateProperties()
        {
            // Math.Abs(x) <= 0.0 holds only for zero of either sign. Together with the next check,
            // MinimumStep must be strictly positive.
            if (Math.Abs(m_minimum) <= 0.0)
                throw new PropertyInvalidException("MinimumStep", PropertyInvalidException.PropertyMustBePositive);

            if (m_minimum < 0.0)
                throw new PropertyInvalidException("MinimumStep", PropertyInvalidException.PropertyMustBePositive);

            // The minimum is checked against the maximum before the default is checked against
            // both. A default that passes therefore lies in [MinimumStep, MaximumStep].
            if (m_minimum > m_maximum)
                throw new PropertyInvalidException("MaximumStep", CoreLocalization.MustBeGreaterThanOrEqualToMinimum);

            if (m_default < m_minimum)
                throw new PropertyInvalidException("DefaultStep", CoreLocalization.MustBeGreaterThanOrEqualToMinimum);

            if (m_default > m_maximum)
                throw new PropertyInvalidException("DefaultStep", CoreLocalization.MustBeLessThanOrEqualToMaximum);
        }

        /// <summary>
        /// Sampler built from a validated DoubleFunctionSampling. It holds copies of the step
        /// values and an optional function, which may be null.
        /// </summary>
        private sealed class FunctionSamplingStrategy : IDoubleFunctionSampler
        {
            private double m_minimum;
            private double m_maximum;
            private double m_default;
            private double m_trending;
            private bool m_useFunctionSamplingSuggestion;
            private Function<double, double> m_function;

            public bool UsesFunctionSuggestion
            {
                get { return m_useFunctionSamplingSuggestion; }
            }

            public bool IsThreadSafe
            {
                // After construction the strategy only reads its own fields, so thread safety
                // depends only on the optional function.
                get { return (m_function == null) || (m_function.IsThreadSafe); }
            }

            public FunctionSamplingStrategy(DoubleFunctionSampling sampling, Function<double, double> function)
            {
                m_minimum = sampling.MinimumStep;
                m_maximum = sampling.MaximumStep;
                m_default = sampling.DefaultStep;
                m_trending = sampling.TrendingStep;
                m_useFunctionSamplingSuggestion = sampling.UseFunctionSamplingSuggestion;
                m_function = function;
            }

            /// <summary>
            /// The mapping is registered before the function reference is updated. The function
            /// resolves to its copy if one is already mapped; otherwise it stays the same object.
            /// </summary>
            private FunctionSamplingStrategy(FunctionSamplingStrategy existingInstance, CopyContext context)
            {
                context.AddObjectMapping(existingInstance, this);
                m_minimum = existingInstance.m_minimum;
                m_maximum = existingInstance.m_maximum;
                m_default = existingInstance.m_default;
                m_trending = existingInstance.m_trending;
                m_useFunctionSamplingSuggestion = existingInstance.m_useFunctionSamplingSuggestion;
                m_function = context.UpdateReference(existingInstance.m_function);
            }

            /// <summary>
            /// Gets the next sample.
            /// </summary>
            /// <param name="intervalStart">The inclusive beginning time of the interval to sample.</param>
            /// <param name="intervalStop">The inclusive ending time of the interval to sample.</param>
            /// <param name="lastSample">The last time sampled.</param>
            /// <returns>The next time to sample.</returns>
            public double GetNextSample(double intervalStart, double intervalStop, double lastSample)
            {
                // A suggestion equal to lastSample means "no suggestion". GetNextSamplePoint then
                // falls back to the default step.
                var functionSuggestion = lastSample;
                if ((m_useFunctionSamplingSuggestion) && (m_function != null))
                    functionSuggestion = m_function.GetNextSampleSuggestion(lastSample);
                return GetNextSamplePoint(lastSample, intervalStart, intervalStop, functionSuggestion);
            }

            /// <summary>
            /// Picks the next sample after lastSample in [firstPoint, lastPoint]. It takes a
            /// trending step at the start, otherwise a suggested or default step clamped to
            /// [minimum, maximum], and then pulls the result back from the interval end.
            /// </summary>
            public double GetNextSamplePoint(double lastSample, double firstPoint, double lastPoint,
                double functionSuggestion)
            {
                var newSample = lastSample;

                // At the interval start (within 1e-10) the trending step is taken without the
                // min/max clamp. With start 0 and trending 0.1 the result is 0.1. A trending step
                // of zero or less skips this branch.
                if ((Math.Abs(lastSample - firstPoint) < 1e-10) && (m_trending > 0.0))
                {
                    newSample = lastSample + m_trending;
                }
                else
                {
                    // Decide what step to take into the future: either a default (or maximum) increment, or one predicted by the function.
                    newSample = m_useFunctionSamplingSuggestion ? functionSuggestion : lastSample;
                    // A suggestion within 1e-10 of lastSample counts as none. With lastSample 100
                    // and default 60 the result is 160.
                    if (Math.Abs(newSample - lastSample) < 1e-10)
                        newSample = lastSample + m_default;

                    // The increment is clamped to [minimum, maximum]. A suggestion of 1000 from
                    // 100 gives 460 with maximum 360, and 100.001 gives 100.01 with minimum 0.01.
                    // A suggestion behind lastSample is also raised to lastSample + minimum, so
                    // this branch always moves forward.
                    var increment = newSample - lastSample;
                    if (increment > m_maximum)
                        newSample = lastSample + m_maximum;
                    else if (increment < m_minimum)
                        newSample = lastSample + m_minimum;
                }

                // If the decision puts us beyond the defined endpoint, move it back to the last possible spot. 
                // But be careful: if the last sample is at the first point of an interval (delaying starting time, for instance), then
                // back it up mid-interval
                if (newSample >= lastPoint)
                {
                    // With lastPoint 1000, trending 0.1 and lastSample 950, the result becomes
                    // 999.9.
                    var candidate = lastPoint - m_trending;
                    if (candidate > lastSample)
                        newSample = candidate;
                    else if (Math.Abs(lastSample - firstPoint) < 1e-10)
                    {
                        // Fallback when the interval is too short for lastPoint - trending to lie
                        // past the start. For an interval from 0 to 0.08 with trending 0.1, the
                        // candidate -0.02 is rejected and the midpoint 0.04 is used.
                        var halfIncrement = (lastPoint - firstPoint)/2.0;
                        candidate = firstPoint + halfIncrement;
                        if (candidate > lastSample)
                            newSample = candidate;
                    }
                }

                // When no candidate lies past lastSample, the value returned here can be at or
                // beyond lastPoint.
                return newSample;
            }

            public Object Clone(CopyContext context)
            {
                return new FunctionSamplingStrategy(this, context);
            }
        }
    }
}
