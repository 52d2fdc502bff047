/*
 * Defines a vector whose value at each date is the cross product of two other vectors, with the
 * second observed in the first's axes before they are multiplied. The definitional object holds
 * the two operands, lists them as dependencies, and hashes and compares by their definitions in
 * order. GetEvaluator has the group build a nested evaluator from evaluators of both operands.
 * That evaluator gives the product and its derivatives, and it combines the operands'
 * availability, thread safety and time variation.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// The cross product of two vectors, first × second, expressed in the axes of the first.
    /// </summary>
    public class VectorCrossProduct : Vector
    {
        private Vector m_first;
        private Vector m_second;

        /// <summary>Initializes the cross product first × second.</summary>
        public VectorCrossProduct(Vector first, Vector second)
        {
            m_first = first;
            m_second = second;
        }

        /// <summary>Initializes a copy of another instance.</summary>
        protected VectorCrossProduct(VectorCrossProduct existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_first = context.UpdateReference(existingInstance.m_first);
            m_second = context.UpdateReference(existingInstance.m_second);
        }

        /// <inheritdoc/>
        public override object Clone(CopyContext context)
        {
            return new VectorCrossProduct(this, context);
        }

        /// <inheritdoc/>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_first);
            enumerator.Enumerate(m_second);
        }

        /// <inheritdoc/>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // The operands are hashed in order, matching CheckForSameDefinition, since swapping
            // them negates the product.
            return HashCode.Combine(
                1064263127,
                DefinitionalObject.GetDefinitionHashCode(m_first),
                DefinitionalObject.GetDefinitionHashCode(m_second));
        }

        /// <inheritdoc/>
        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorCrossProduct o = other as VectorCrossProduct;
            // Both operands must match in the same order; a cross product with first and second
            // swapped is not the same definition.
            return o != null &&
                   DefinitionalObject.AreSameDefinition(m_first, o.m_first) &&
                   DefinitionalObject.AreSameDefinition(m_second, o.m_second);
        }

        /// <inheritdoc/>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // Creation goes through the group, which calls CreateEvaluator when it needs a new
            // evaluator for this definition.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The first operand is used unchanged, so the result's components are in the first
            // vector's axes, as DefinedInIntervals reports.
            VectorEvaluator first = m_first.GetEvaluator(group);
            // Both vectors must have components in the same axes: the second is observed in the first's.
            VectorEvaluator second = GeometryTransformer.Advanced.ObserveVectorInOtherVectorsAxes(m_second, m_first, group);
            return new Evaluator(first, second);
        }

        private sealed class Evaluator : VectorEvaluator
        {
            private VectorEvaluator m_first;
            private VectorEvaluator m_second;

            public Evaluator(VectorEvaluator first, VectorEvaluator second)
            {
                m_first = first;
                m_second = second;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The fields are first copied as they are, then remapped through the context to
                // the evaluators it holds for them.
                m_first = existingInstance.m_first;
                m_second = existingInstance.m_second;
                UpdateEvaluatorReferences(context);
            }

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // The product shares the first operand's axes, so its axes over time are the
                // first's.
                get { return m_first.DefinedInIntervals; }
            }

            public override bool IsThreadSafe
            {
                // True only when both operand evaluators are safe to share across threads.
                get { return m_first.IsThreadSafe && m_second.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_first.IsTimeVarying || m_second.IsTimeVarying; }
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_first = context.UpdateReference(m_first);
                m_second = context.UpdateReference(m_second);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                // Both operands are evaluated at the same date, so the second's components are
                // already in the first's axes.
                return m_first.Evaluate(date).Cross(m_second.Evaluate(date));
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                Motion<Cartesian> a = m_first.Evaluate(date, order);
                Motion<Cartesian> b = m_second.Evaluate(date, order);
                // The order is capped at the lowest order either operand returned, so that a[i]
                // and b[k - i] exist for every term. For example, if 2 is asked for and b gives
                // only 1, the result holds the value and first derivative.
                order = Math.Min(order, Math.Min(a.Order, b.Order));

                // Leibniz rule: the k-th derivative of a × b is the sum over i of C(k, i) a⁽ⁱ⁾ × b⁽ᵏ⁻ⁱ⁾.
                var result = new Cartesian[order + 1];
                for (int k = 0; k <= order; k++)
                {
                    Cartesian sum = Cartesian.Zero;
                    for (int i = 0; i <= k; i++)
                    {
                        // For k = 2 this sums a × b'' + 2 a' × b' + a'' × b, with coefficients
                        // C(2,0) = 1, C(2,1) = 2 and C(2,2) = 1, and keeps the order of each cross
                        // product.
                        sum += NumericalMethods.Advanced.Binomial.BinomialCoefficient(k, i) * a[i].Cross(b[k - i]);
                    }
                    result[k] = sum;
                }
                return new Motion<Cartesian>(result);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_first.IsAvailable(date) && m_second.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The product exists only where both operands do, so their availability intervals
                // are intersected.
                return m_first.GetAvailabilityIntervals(consideredIntervals).Intersect(m_second.GetAvailabilityIntervals(consideredIntervals));
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Both operand evaluators held by this evaluator are disposed with it.
                    m_first.Dispose();
                    m_second.Dispose();
                }
            }
        }
    }
}
