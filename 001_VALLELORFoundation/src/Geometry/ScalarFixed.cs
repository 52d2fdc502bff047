namespace VALLELOR.Foundation.Geometry
{
    using System;
    using System.Collections.Generic;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.NumericalMethods.Advanced;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// A fixed scalar.
    /// </summary>
    /// <remarks>The fixed scalar value can be set during initialization using
    /// the corresponding overloaded constructor or using the <see cref="Value"/>
    /// property at any time as long as it is not frozen.</remarks>
    public class ScalarFixed : Scalar, IPartialDifferentiable
    {
        #region Fields

        double m_value;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the scalar value, a double.
        /// </summary>
        public double Value
        {
            get { return m_value; }
            set
            {
                // Once frozen, the value can no longer change, so the definition hash and
                // same-definition check stay stable.
                ThrowIfFrozen();
                m_value = value;
            }
        }
        
        #endregion
        
        #region IPartialDifferentiable Members

        /// <inheritdoc />
        public int Dimension
        {
            get { return 1; }
        }

        #endregion
        
        #region Initialization

        /// <summary>
        /// Initializes a new instance of the ScalarFixed class.
        /// </summary>
        public ScalarFixed()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ScalarFixed class with the specified value.
        /// </summary>
        /// <param name="fixedValue">A double value representing 
        /// a fixed scalar value.</param>
        public ScalarFixed(double fixedValue)
        {
            // This goes through the property, so it passes the same frozen check as any later
            // assignment.
            Value = fixedValue;
        }

        /// <summary>
        /// Initializes a new instance of the ScalarFixed class as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Context for the copy operation.  This indicates which instances need to be mapped to new values.</param>
        protected ScalarFixed(ScalarFixed existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // This copies the field directly and skips the frozen check, so a copy of a frozen
            // instance still carries its value.
            m_value = existingInstance.m_value;
        }

        #endregion

        #region Base class overrides

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new ScalarFixed(this, context);
        }

        #endregion
        
        #region DefinitionalObject Methods

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            // None
        }

        /// <inheritdoc />
        protected override Int32 ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // The fixed seed is combined with the value, so two fixed scalars with equal values
            // hash the same. This matches CheckForSameDefinition.
            return HashCode.Combine(63248827, m_value.GetHashCode());
        }

        /// <inheritdoc />
        protected override Boolean CheckForSameDefinition(Scalar other)
        {
            ScalarFixed fixedOther = other as ScalarFixed;
            // Any Scalar that is not a ScalarFixed compares as a different definition. A NaN value
            // never equals another NaN, so two NaN scalars never match.
            return fixedOther != null && m_value == fixedOther.m_value;
        }

        #endregion
        
        #region Evaluator

        /// <summary>
        /// Gets an evaluator for this Scalar.
        /// </summary>
        /// <param name="group">EvaluatorGroup that all returned <see cref="IEvaluator{T}"/> instances must belong to.</param>
        /// <returns>
        /// An evaluator for this Scalar. If <paramref name="group"/> is null,
        /// a standalone evaluator is returned.  Otherwise, the evaluator
        /// belongs to the specified group.
        /// </returns>
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            
            // The group decides whether to build a new evaluator with CreateEvaluator or to reuse
            // one it already holds.
            return group.CreateEvaluator<ScalarEvaluator>(CreateEvaluator);
        }

        /// <summary>
        /// Creates a new <see cref="ScalarEvaluator"/> that will evaluate this object.
        /// </summary>
        /// <param name="group">EvaluatorGroup that the <see cref="ScalarEvaluator"/> must belong to.</param>
        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The current value is copied into the evaluator. A later change to Value does not
            // reach evaluators that already exist.
            return new Evaluator(Value);
        }

        #endregion

        #region Partial Derivatives Evaluator

        /// <inheritdoc />
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (independentVariables == null)
            {
                throw new ArgumentNullException("independentVariables");
            }

            // Both arguments are checked before the group is asked, so a null group or list fails
            // here and not inside the factory.
            return group.CreateEvaluator<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(CreatePartialEvaluator, independentVariables);
        }

        /// <summary>
        /// Creates an evaluator for this <see cref="IPartialDifferentiable"/> object that computes
        /// the partial derivatives of this object relative to the specified <paramref name="independentVariables"/>
        /// when <see cref="IEvaluator{T}.Evaluate(VALLELOR.Foundation.Time.JulianDate)"/> is called.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> that the
        /// created evaluator will be a part of.</param>
        /// <param name="independentVariables">The independent variables to use when computing
        /// partial derivatives.</param>
        /// <returns>The evaluator.</returns>
        PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            // A constant depends on no variable, so its partial derivatives are taken with respect
            // to nothing.
            return PartialDerivativesFixed.CreatePartialDerivativesWithRespectToNothing(this)
                .GetPartialDerivativesEvaluator(independentVariables, group);
        }

        #endregion

        #region Evaluator

        /// <summary>
        /// Evaluates a ScalarFixed on a given JulianDate.
        /// </summary>
        class Evaluator : ScalarEvaluator
        {
            #region Private Fields
            readonly Double m_value;
            #endregion

            #region ScalarEvaluator Methods
            /// <inheritdoc />
            public override Boolean IsThreadSafe
            {
                // The only state is a readonly double, so concurrent calls cannot interfere.
                get { return true; }
            }

            /// <inheritdoc />
            public override Boolean IsTimeVarying
            {
                get { return false; }
            }
            #endregion

            #region Initialization

            /// <summary>
            /// Creates a new instance of the <see cref="ScalarFixed.Evaluator"/> class.
            /// </summary>
            public Evaluator(Double fixedValue)
            {
                m_value = fixedValue;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ScalarFixed.Evaluator"/> class as a copy of an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">Context for the copy operation.  This indicates which instances need to be mapped to new values.</param>
            protected Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_value = existingInstance.m_value;
            }
            #endregion
            
            #region ScalarEvaluator Methods
            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <inheritdoc />
            public override Double Evaluate(JulianDate date)
            {
                return m_value;
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // The array holds the value plus one entry per derivative order. Entries past
                // index 0 stay at their default of zero. For example, order 2 with value 5 gives
                // [5, 0, 0]. The order must be at least 0: order -1 makes an empty array, and the
                // write below then fails.
                var derivatives = new Double[order + 1];

                derivatives[0] = m_value;
                return new Motion<double>(derivatives);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Available everywhere!
                return TimeIntervalCollection.Infinite;
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <inheritdoc />
            public override IEvaluator GetCachingWrapper()
            {
                // Evaluation is a single field read, so no caching wrapper is needed and the
                // evaluator returns itself.
                return this;
            }
            #endregion
        }
        #endregion
    }
}
