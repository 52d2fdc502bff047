using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Describes a scalar quantity as a time-derivative of another scalar.  When zero time-derivative
    /// order is used (default) the copies the quantity of the source scalar.
    /// </summary>
    public class ScalarDerivative : Scalar
    {
        #region Properties

        /// <summary>
        /// Gets or sets the source scalar for this scalar.
        /// </summary>
        public Scalar Scalar
        {
            get { return m_scalar; }
            set
            {
                ThrowIfFrozen();
                m_scalar = value;
            }
        }

        /// <summary>
        /// Gets or sets the time-derivative order of this scalar.  Use zero order to copy the scalar quantity.
        /// </summary>
        public int Order
        {
            get { return m_order; }
            set
            {
                ThrowIfFrozen();
                m_order = value;
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Create a ScalarDerivative with a zero order and null source
        /// </summary>
        public ScalarDerivative()
        {
            // Zero order makes this scalar a copy of the source value.
            m_order = 0;
        }

        /// <summary>
        /// Create a scalar that is the time-derivative or copy of another scalar.
        /// </summary>
        /// <param name="scalar">The source scalar that this Scalar is based upon.</param>
        /// <param name="order">The time-derivative order of the scalar.</param>
        public ScalarDerivative(Scalar scalar, int order)
        {
            m_scalar = scalar;
            m_order = order;
        }

        /// <summary>
        /// ScalarDerivative constructor used during cloning operations.
        /// </summary>
        /// <param name="existingInstance">The original object that is being cloned.</param>
        /// <param name="context">Controls how the cloning operation is performed.</param>
        protected ScalarDerivative(ScalarDerivative existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_order = existingInstance.m_order;
            // The copy context may substitute the source scalar instead of sharing it.
            m_scalar = context.UpdateReference(existingInstance.m_scalar);
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new ScalarDerivative(this, context);
        }
        #endregion
        #region Equality
        /// <inheritdoc />
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            // The source scalar is the only dependency; Order is a plain value.
            enumerator.Enumerate(m_scalar);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // This must hash the same fields CheckForSameDefinition compares (order and the
            // source's definition). Otherwise equal definitions could hash differently.
            return HashCode.Combine(
                1389956709,
                m_order.GetHashCode(),
                GetDefinitionHashCode(m_scalar));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Scalar other)
        {
            ScalarDerivative sameTypeScalar = other as ScalarDerivative;
            return sameTypeScalar != null &&
                   AreSameDefinition(m_scalar, sameTypeScalar.m_scalar) &&
                   m_order == sameTypeScalar.m_order;
        }
        #endregion

        #region Evaluator Implementation
        /// <inheritdoc />
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            ScalarEvaluator cachedEvaluator =
                group.CreateEvaluator(
                    new EvaluatorGroup.Callback0<ScalarEvaluator>(CreateEvaluator));
            return cachedEvaluator;
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Scalar and Order are checked only when an evaluator is created. The setters accept
            // null or negative values.
            if (m_scalar == null)
            {
                throw new PropertyInvalidException("Scalar", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (m_order < 0)
            {
                throw new PropertyInvalidException("Order", PropertyInvalidException.PropertyCannotBeNegative);
            }

            return new Evaluator(group, this);
        }

        /// <summary>
        /// Reads the source's motion at a higher order and shifts it down by m_order.
        /// </summary>
        private sealed class Evaluator : ScalarEvaluator
        {
            public override bool IsThreadSafe
            {
                // Thread safety and time variation follow the source, because this evaluator only
                // reads from it.
                get { return m_zerothScalar.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_zerothScalar.IsTimeVarying; }
            }

            public Evaluator(EvaluatorGroup group, ScalarDerivative scalar)
            {
                m_zerothScalar = scalar.Scalar.GetEvaluator(group);
                m_order = scalar.Order;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // We don't need to deep clone the zeroth scalar, just copy the reference.
                m_zerothScalar = existingInstance.m_zerothScalar;
                m_order = existingInstance.m_order;
                // The reference is copied first and then remapped through the context.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_zerothScalar = context.UpdateReference(m_zerothScalar);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            public override double Evaluate(JulianDate date)
            {
                // Ask the source for derivatives up to m_order so that index m_order can exist.
                // For example, Order 2 requests the value, first and second derivatives.
                Motion<double> state = m_zerothScalar.Evaluate(date, m_order);

                // The source may supply fewer orders than requested. This check stops the code
                // from indexing past what was supplied.
                if (state.Order < m_order)
                {
                    throw new DataUnavailableException(CoreLocalization.ScalarDerivativeInfoNotFound);
                }

                // Element m_order is the m_order-th derivative. With Order 0 it is the source's
                // own value.
                return state[m_order];
            }

            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Derivatives 0..order of this scalar are derivatives m_order..m_order+order of
                // the source. For example, Order 1 with order 2 asks the source for up to 3.
                Motion<double> state = m_zerothScalar.Evaluate(date, order + m_order);

                if (state.Order < m_order)
                {
                    throw new DataUnavailableException(CoreLocalization.ScalarDerivativeInfoNotFound);
                }

                // Clamp to what the source actually supplied. For example, if the source returns
                // up to order 2 and m_order is 1, the result holds orders 0..1 even when more were
                // requested.
                order = Math.Min(order, state.Order - m_order);
                double[] result = new double[order + 1];
                for (int i = 0; i <= order; i++)
                {
                    // Shift down by m_order: element i here is element i+m_order of the source.
                    result[i] = state[i + m_order];
                }

                return new Motion<double>(result);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_zerothScalar.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_zerothScalar.GetAvailabilityIntervals(consideredIntervals);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && m_zerothScalar != null)
                {
                    m_zerothScalar.Dispose();
                }
            }

            private ScalarEvaluator m_zerothScalar;
            private int m_order;
        }
        #endregion

        #region Private Data
        private Scalar m_scalar;
        private int m_order;
        #endregion
    }
}
