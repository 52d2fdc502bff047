/*
 * Represents a scalar defined as the dot product of two Vector objects and builds a time-based
 * evaluator for it. GetEvaluator hands CreateEvaluator to an EvaluatorGroup. When called,
 * CreateEvaluator rejects unset vectors, takes an evaluator for vector one and another for vector
 * two from GeometryTransformer.Advanced.ObserveVectorInOtherVectorsAxes, and wraps both in the
 * nested Evaluator. That evaluator dots the two Cartesian values at a date, and for derivatives
 * combines the two motions with the general product rule. The two vector fields are the only
 * definitional state: setters refuse changes once frozen, and hashing, definition comparison,
 * dependency enumeration and cloning all read both.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A scalar which is the dot product of two vectors.
    /// </summary>
    public class ScalarDotProduct : Scalar
    {
        #region Properties

        /// <summary>
        /// Gets or sets the first vector.
        /// </summary>
        /// <exception cref="InvalidOperationException" />
        public Vector VectorOne
        {
            get { return m_vectorOne; }
            set
            {
                // Setting either vector after the object is frozen throws
                // InvalidOperationException, so a frozen definition keeps the vectors it had when
                // frozen.
                ThrowIfFrozen();
                m_vectorOne = value;
            }
        }

        /// <summary>
        /// Gets or sets the second vector.
        /// </summary>
        /// <exception cref="InvalidOperationException" />
        public Vector VectorTwo
        {
            get { return m_vectorTwo; }
            set
            {
                ThrowIfFrozen();
                m_vectorTwo = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarDotProduct"/> class.
        /// </summary>
        public ScalarDotProduct()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarDotProduct"/> class.
        /// </summary>
        /// <param name="one">The first vector.</param>
        /// <param name="two">The second vector.</param>
        public ScalarDotProduct(Vector one, Vector two)
        {
            // No null check is made here; a null vector is reported only when an evaluator is
            // built.
            m_vectorOne = one;
            m_vectorTwo = two;
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        protected ScalarDotProduct(ScalarDotProduct existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The vectors are passed through the copy context rather than assigned directly, so
            // the context determines which vector instance the clone refers to.
            m_vectorOne = context.UpdateReference(existingInstance.m_vectorOne);
            m_vectorTwo = context.UpdateReference(existingInstance.m_vectorTwo);
        }
        #endregion

        #region ICloneable Members

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new ScalarDotProduct(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_vectorOne);
            enumerator.Enumerate(m_vectorTwo);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // The constant seed separates this type's hash from other scalars built over the same
            // vectors; the vectors are combined in order, so swapping them can change the hash.
            return HashCode.Combine(
                1884705392,
                DefinitionalObject.GetDefinitionHashCode(m_vectorOne),
                DefinitionalObject.GetDefinitionHashCode(m_vectorTwo));
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Scalar other)
        {
            // Vectors are compared position by position, so a dot product of (a, b) is not the
            // same definition as one of (b, a), even though the values are equal.
            ScalarDotProduct downcastOther = other as ScalarDotProduct;
            return downcastOther != null &&
                    DefinitionalObject.AreSameDefinition(m_vectorOne, downcastOther.m_vectorOne) &&
                    DefinitionalObject.AreSameDefinition(m_vectorTwo, downcastOther.m_vectorTwo);
        }

        #endregion

        #region IScalar Members

        /// <inheritdoc />
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // Evaluator construction is deferred to the group, which invokes CreateEvaluator with
            // itself; the null checks on the vectors therefore run inside that callback, not here.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            if (m_vectorOne == null)
            {
                throw new PropertyInvalidException("VectorOne", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_vectorTwo == null)
            {
                throw new PropertyInvalidException("VectorTwo", PropertyInvalidException.PropertyCannotBeNull);
            }
            // Vector one is evaluated directly, while vector two's evaluator comes from
            // ObserveVectorInOtherVectorsAxes with vector one passed as the reference argument,
            // instead of from vector two's own GetEvaluator.
            VectorEvaluator one = m_vectorOne.GetEvaluator(group);
            VectorEvaluator two = GeometryTransformer.Advanced.ObserveVectorInOtherVectorsAxes(m_vectorTwo, m_vectorOne, group);
            return new Evaluator(one, two);
        }

        /// <summary>
        /// Holds the two vector evaluators and turns their Cartesian results into the dot product
        /// and its derivatives, disposing both when it is disposed.
        /// </summary>
        private sealed class Evaluator : ScalarEvaluator
        {
            #region Evaluator Overrides

            public override bool IsThreadSafe
            {
                // Thread safety needs both children to be thread safe, while time variation needs
                // only one of them to vary.
                get { return m_evaluatorOne.IsThreadSafe && m_evaluatorTwo.IsThreadSafe; }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return m_evaluatorOne.IsTimeVarying || m_evaluatorTwo.IsTimeVarying; }
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the Evaluator class.
            /// </summary>
            public Evaluator(VectorEvaluator one, VectorEvaluator two)
            {
                m_evaluatorOne = one;
                m_evaluatorTwo = two;
            }

            /// <summary>
            /// This constructor will be used when cloning an evaluator.
            /// </summary>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluatorOne = existingInstance.m_evaluatorOne;
                m_evaluatorTwo = existingInstance.m_evaluatorTwo;
                // The copied references are remapped through the context after copying, so a
                // cloned evaluator can point at cloned child evaluators.
                UpdateEvaluatorReferences(context);
            }
            #endregion

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluatorOne = context.UpdateReference(m_evaluatorOne);
                m_evaluatorTwo = context.UpdateReference(m_evaluatorTwo);
            }

            /// <inheritdoc />
            public override double Evaluate(JulianDate date)
            {
                //Evaluates the dot product of cartesian one dot cartesian two
                Cartesian cartesianOne = m_evaluatorOne.Evaluate(date);
                Cartesian cartesianTwo = m_evaluatorTwo.Evaluate(date);
                // The value is the plain dot product of the two Cartesians at the same date, e.g.
                // (1, 2, 3)·(4, 5, 6) = 4 + 10 + 18 = 32.
                return cartesianOne.Dot(cartesianTwo);
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> one = m_evaluatorOne.Evaluate(x, order);
                Motion<Cartesian> two = m_evaluatorTwo.Evaluate(x, order);
                // The children may return fewer derivatives than asked for, so the order is
                // lowered to the smallest of the requested order and both returned orders; a
                // request of 3, where one motion has order 2 and the other order 3, gives order 2
                // with three entries. This keeps every index used in ProductRule within both
                // motions.
                order = Math.Min(order, one.Order);
                order = Math.Min(order, two.Order);
                double[] result = ProductRule(one, two, order);
                return new Motion<double>(result);
            }

            /// <summary>
            /// Evaluates the derivative of a dot product of two vectors using Liebniz's Formula, or the product rule for derivatives.
            /// </summary>
            /// <param name="one">Motion of vector one.</param>
            /// <param name="two">Motion of vector two.</param>
            /// <param name="order">The order.</param>
            private static double[] ProductRule(Motion<Cartesian> one, Motion<Cartesian> two, int order)
            {
                // Entry k is the k-th derivative of one·two by the Leibniz rule, the sum over i
                // from 0 to k of C(k, i)·one[i]·two[k − i]; for k = 2 that is one''·two +
                // 2·one'·two' + one·two''. Entry 0 is the value itself.
                double[] statesOfScalarDotProduct = new double[order + 1];
                for (int k = 0; k <= order; ++k)
                {
                    statesOfScalarDotProduct[k] = 0;
                    for (int i = 0; i <= k; ++i)
                    {
                        int p = i;
                        int q  = k - i;
                        statesOfScalarDotProduct[k] += (NumericalMethods.Advanced.Binomial.BinomialCoefficient(k, i) * one[p].Dot(two[q]));

                    }
                }
                return statesOfScalarDotProduct;
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Children are disposed only on an explicit Dispose, not from the finalizer
                    // path.
                    m_evaluatorOne.Dispose();
                    m_evaluatorTwo.Dispose();
                }
            }

            #region State

            #region Overrides of Evaluator
            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The dot product is defined only where both vectors are, so the available
                // intervals are the intersection of the children's intervals.
                return m_evaluatorOne.GetAvailabilityIntervals(consideredIntervals).Intersect(m_evaluatorTwo.GetAvailabilityIntervals(consideredIntervals));
            }
            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluatorOne.IsAvailable(date) && m_evaluatorTwo.IsAvailable(date);
            }
            #endregion
            private VectorEvaluator m_evaluatorOne;
            private VectorEvaluator m_evaluatorTwo;

            #endregion
        }

        #endregion

        #region Fields

        /// <summary>
        /// Both fields stay null after the parameterless constructor; CreateEvaluator throws
        /// PropertyInvalidException for either one still null.
        /// </summary>
        private Vector m_vectorOne;
        private Vector m_vectorTwo;

        #endregion
    }
}
