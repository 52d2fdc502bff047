/*
 * Defines a point as another point displaced by a vector and evaluates it by adding the two. The
 * definition holds the vector and the base point, and copies, dependencies, hash codes and
 * definition equality all use both. CreateEvaluator builds the base point's evaluator and a vector
 * evaluator expressed in that point's axes. The nested Evaluator adds their values and derivatives
 * term by term and reports results in the base point's frame. It is available, thread safe and
 * time varying according to both inputs.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// The point reached by laying a vector off from another point: the tip of the vector when
    /// its tail is at the point.
    /// </summary>
    public class PointVectorToPoint : Point
    {
        private Vector m_vector;
        /// <summary>
        /// The tail of the vector; the result is expressed in this point's reference frame.
        /// </summary>
        private Point m_point;

        /// <summary>Initializes the point reached by laying <paramref name="vector"/> off from <paramref name="point"/>.</summary>
        public PointVectorToPoint(Vector vector, Point point)
        {
            m_vector = vector;
            m_point = point;
        }

        /// <summary>Initializes a copy of another instance.</summary>
        protected PointVectorToPoint(PointVectorToPoint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_vector = context.UpdateReference(existingInstance.m_vector);
            m_point = context.UpdateReference(existingInstance.m_point);
        }

        /// <inheritdoc/>
        public override object Clone(CopyContext context)
        {
            return new PointVectorToPoint(this, context);
        }

        /// <inheritdoc/>
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            // Both the vector and the base point are reported, since a change to either moves the
            // result.
            enumerator.Enumerate(m_vector);
            enumerator.Enumerate(m_point);
        }

        /// <inheritdoc/>
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            return HashCode.Combine(
                2035193377,
                GetDefinitionHashCode(m_vector),
                GetDefinitionHashCode(m_point));
        }

        /// <inheritdoc/>
        protected override bool CheckForSameDefinition(Point other)
        {
            PointVectorToPoint o = other as PointVectorToPoint;
            // Equal only when both the vector and the base point have the same definitions; a null
            // or any other Point type gives false.
            return o != null && AreSameDefinition(m_vector, o.m_vector) && AreSameDefinition(m_point, o.m_point);
        }

        /// <inheritdoc/>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            return group.CreateEvaluator(CreateEvaluator);
        }

        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The vector is observed in the axes of the point's frame, so the two add directly.
            PointEvaluator point = m_point.GetEvaluator(group);
            VectorEvaluator vector = GeometryTransformer.Advanced.ObserveVectorInPointsAxes(m_vector, m_point, group);
            return new Evaluator(point, vector);
        }

        private sealed class Evaluator : PointEvaluator
        {
            private PointEvaluator m_point;
            private VectorEvaluator m_vector;

            public Evaluator(PointEvaluator point, VectorEvaluator vector)
            {
                m_point = point;
                m_vector = vector;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_point = existingInstance.m_point;
                m_vector = existingInstance.m_vector;
                // Takes over the source's evaluators, then maps them through the copy context in
                // the same way as UpdateEvaluatorReferences.
                UpdateEvaluatorReferences(context);
            }

            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                // The sum is expressed in the base point's frame, since the vector evaluator was
                // created in that point's axes.
                get { return m_point.DefinedInIntervals; }
            }

            public override bool IsThreadSafe
            {
                // Thread safe only when both inner evaluators are; time varying when either one
                // is.
                get { return m_point.IsThreadSafe && m_vector.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return m_point.IsTimeVarying || m_vector.IsTimeVarying; }
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_point = context.UpdateReference(m_point);
                m_vector = context.UpdateReference(m_vector);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                return m_point.Evaluate(date) + m_vector.Evaluate(date);
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                Motion<Cartesian> point = m_point.Evaluate(date, order);
                Motion<Cartesian> vector = m_vector.Evaluate(date, order);
                // Either evaluator may return fewer derivatives than requested, so the order is
                // clamped to the lowest available: asking for order 2 when the vector gives only
                // order 1 yields two terms, position and velocity.
                order = Math.Min(order, Math.Min(point.Order, vector.Order));
                var result = new Cartesian[order + 1];
                for (int i = 0; i <= order; i++)
                {
                    // Position adds to position, velocity to velocity and so on, because the
                    // derivatives of a sum are the sums of the derivatives.
                    result[i] = point[i] + vector[i];
                }
                return new Motion<Cartesian>(result);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_point.IsAvailable(date) && m_vector.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Available only where both inputs are, so their intervals are intersected.
                return m_point.GetAvailabilityIntervals(consideredIntervals).Intersect(m_vector.GetAvailabilityIntervals(consideredIntervals));
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                // Disposes both inner evaluators only on an explicit dispose.
                if (disposing)
                {
                    m_point.Dispose();
                    m_vector.Dispose();
                }
            }
        }
    }
}
