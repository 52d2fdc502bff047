/*
 * Expresses a vector in a chosen set of axes by rotating it from the axes it is defined in.
 * Building an evaluator requires both the vector and the axes to be set. It then inspects the
 * intervals over which the vector's evaluator is defined in particular axes, and picks one of
 * three paths. If there is a single interval whose axes already match the target, the vector's own
 * evaluator is returned. If there is a single interval with different axes, one fixed axes
 * transformation is used. Otherwise a separate transformation is built for each interval.
 */
using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Represents a vector relative to an axes.
    /// </summary>
    public class VectorInAxes : Vector
    {
        /// <summary>
        /// Either field may stay null until an evaluator is requested, and CreateEvaluator rejects
        /// null at that point.
        /// </summary>
        private Vector m_vector;
        private Axes m_axes;

        /// <summary>
        /// Gets or sets the vector to observe.
        /// </summary>
        public Vector VectorToObserve
        {
            get { return m_vector; }
            set
            {
                // Setting a value is refused once the object is frozen, so a frozen definition
                // cannot change under evaluators built from it.
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        /// <summary>
        /// Gets or sets the axes the vector is observed in.
        /// </summary>
        public Axes InAxes
        {
            get {
                return m_axes;
            }
            set
            {
                ThrowIfFrozen();
                m_axes = value;
            }
        }

        /// <summary>
        /// Initializes a new instance without a vector or axes.
        /// </summary>
        public VectorInAxes()
        {
        }

        /// <summary>
        /// Constructor that accepts any vector and an Axes in which the vector is observed.
        /// </summary>
        /// <param name="vectorToObserve">Vector to observe.</param>
        /// <param name="inAxes">Axes in which the vector is observed.</param>
        public VectorInAxes(Vector vectorToObserve, Axes inAxes)
        {
            // No validation happens here; null arguments surface later as PropertyInvalidException
            // from CreateEvaluator.
            m_vector = vectorToObserve;
            m_axes = inAxes;
        }
        
        #region ICloneableWithContext Members

        /// <summary>
        /// Initializes a new instance as a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The object to be copied.</param>
        /// <param name="context">The context of the copy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null" />.</exception>
        protected VectorInAxes(VectorInAxes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The copy context remaps the references, so copying a whole object graph links this
            // copy to the copied axes and vector where they exist.
            m_axes = context.UpdateReference(existingInstance.m_axes);
            m_vector = context.UpdateReference(existingInstance.m_vector);
        }

        /// <summary>
        /// Creates a new instance that is an exact copy of this instance.
        /// </summary>
        public override object Clone(CopyContext context)
        {
            return new VectorInAxes(this, context);
        }

        #endregion

        /// <summary>
        /// Enumerates the dependencies of this object.
        /// </summary>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_axes);
            enumerator.Enumerate(m_vector);
        }

        #region Equality members
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
{
    // The hash mixes a fixed seed with the definition hashes of both members, matching the two
    // members compared in CheckForSameDefinition.
    return HashCode.Combine(-58346047,
                            DefinitionalObject.GetDefinitionHashCode(m_axes),
                            DefinitionalObject.GetDefinitionHashCode(m_vector));
}

        protected override bool CheckForSameDefinition(Vector other)
        {
            VectorInAxes vectorInAxes = other as VectorInAxes;
            // Only another VectorInAxes qualifies, and then only if both the vector and the axes
            // have the same definition.
            return (vectorInAxes != null &&
                   Vector.AreSameDefinition(m_vector, vectorInAxes.m_vector) &&
                   Axes.AreSameDefinition(m_axes, vectorInAxes.m_axes));
        }
        #endregion

        /// <summary>
        /// Retrieves an evaluator that can be used to efficiently evaluate this instance at a sequence of dates.
        /// </summary>
        /// <param name="group">The evaluator group the evaluator should be a part of.</param>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new System.ArgumentNullException("group");
            }

            // Construction is delegated to the group, with CreateEvaluator as the factory that
            // receives the group.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // The axes are checked before the vector, so when both are null the error names
            // InAxes.
            if (m_axes == null)
            {
                throw new PropertyInvalidException("InAxes", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (m_vector == null)
            {
                throw new PropertyInvalidException("VectorToObserve", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The unwrapped axes are used both for the same-definition comparison below and as the
            // target of every transformation.
            Axes axes = GeometryTransformer.Advanced.Unwrap(m_axes);
            Vector vector = GeometryTransformer.Advanced.Unwrap(m_vector);

            VectorEvaluator vectorEvaluator = vector.GetEvaluator(group);
            // These intervals give the axes in which the vector's raw values are expressed over
            // time.
            TimeIntervalCollection<Axes> intervals = vectorEvaluator.DefinedInIntervals;

            // A count of zero or of two or more goes to the interval-switching evaluator.
            if (intervals.Count != 1)
            {
                return new Evaluator(group, vectorEvaluator, intervals, axes);
            }

            Axes definedIn = intervals[0].Data;
            if (definedIn.IsSameDefinition(axes))
            {
                // No rotation is needed, so the inner evaluator is returned without any wrapper.
                return vectorEvaluator;
            }

            return new SingleAxesEvaluator(group, vectorEvaluator, definedIn, axes);
        }

        #region private class Evaluator
        /// <summary>
        /// Rotates the vector into the target axes using the transformation for the defined-in
        /// interval that contains each date.
        /// </summary>
        private sealed class Evaluator : VectorEvaluator
        {
            private VectorEvaluator m_evaluator;
            /// <summary>
            /// Holds one axes transformation per defined-in interval of the vector, keyed by the
            /// same time spans.
            /// </summary>
            private TimeIntervalCollection<AxesEvaluator> m_axesEvaluators;
            private Axes m_inAxes;
            
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // Output is always expressed in the target axes, whichever interval the input came
                // from.
                get { return CreateConstantDefinedIn(m_inAxes); }
            }

            public override bool IsThreadSafe
            {
                get
                {
                    return m_evaluator.IsThreadSafe &&
                        EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_axesEvaluators);
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return (m_evaluator.IsTimeVarying ||
                        EvaluatorHelper.TimeIntervalCollectionIsTimeVarying(m_axesEvaluators));
                }
            }

            /// <summary>
            /// For each defined-in interval, this builds a transformation from that interval's axes
            /// into the target axes and stores it under the same span.
            /// </summary>
            public Evaluator(EvaluatorGroup group, VectorEvaluator evaluator, TimeIntervalCollection<Axes> definedInCollection, Axes inAxes)
            {
                m_evaluator = evaluator;
                m_inAxes = inAxes;
                m_axesEvaluators = new TimeIntervalCollection<AxesEvaluator>();
                foreach (TimeInterval<Axes> interval in definedInCollection)
                {
                    Axes axes = interval.Data;
                    AxesEvaluator axesEvaluator = GeometryTransformer.GetAxesTransformation(axes, m_inAxes, group);
                    m_axesEvaluators.Add(interval.ChangeData(axesEvaluator));
                }
            }

            /// <summary>
            /// The copy first takes the original's references, and UpdateEvaluatorReferences then
            /// swaps in their mapped counterparts.
            /// </summary>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_inAxes = context.UpdateReference(existingInstance.m_inAxes);
                m_axesEvaluators = existingInstance.m_axesEvaluators;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                // A new collection is built because the copy constructor assigned the original's
                // collection. Editing that collection in place would also change the instance
                // being copied.
                TimeIntervalCollection<AxesEvaluator> newCollection = new TimeIntervalCollection<AxesEvaluator>();
                foreach (TimeInterval<AxesEvaluator> oldInterval in m_axesEvaluators)
                {
                    newCollection.Add(oldInterval.ChangeData(context.UpdateReference(oldInterval.Data)));
                }
                m_axesEvaluators = newCollection;
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                Cartesian value = m_evaluator.Evaluate(date);
                // The transformation is chosen by the date, so the vector's axes and the rotation
                // applied to it stay in step across interval boundaries.
                TimeInterval<AxesEvaluator> axesInterval = m_axesEvaluators.FindIntervalContainingDate(date);
                AxesEvaluator axesEvaluator = axesInterval.Data;
                UnitQuaternion orientation = axesEvaluator.Evaluate(date);
                return value.Rotate(orientation);
            }

            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> computedVector = m_evaluator.Evaluate(x, order);
                // The requested order is reduced to what the vector supplied. For example, if 2 is
                // requested and the vector returns order 1, the axes are evaluated only to order
                // 1.
                order = Math.Min(order, computedVector.Order);

                TimeInterval<AxesEvaluator> axesInterval = m_axesEvaluators.FindIntervalContainingDate(x);
                AxesEvaluator axes = axesInterval.Data;

                Motion<UnitQuaternion, Cartesian> transformMotion = axes.Evaluate(x, order);
                // The order is clamped again to what the rotation motion supplied, so the
                // transform never reads derivatives that either input lacks.
                order = Math.Min(order, transformMotion.Order);

                // The rotation motion and the vector motion are combined into a result of the
                // final order.
                return RotationalTransformation.Transform(transformMotion, computedVector, order);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Disposes the vector evaluator and every per-interval axes evaluator that
                    // this instance holds.
                    m_evaluator.Dispose();
                    foreach (TimeInterval<AxesEvaluator> interval in m_axesEvaluators)
                    {
                        AxesEvaluator evaluator = interval.Data;
                        evaluator.Dispose();
                    }
                }
            }

            /// <summary>
            /// For each interval, availability is the axes availability intersected with the
            /// vector's availability and with that interval's span, and the pieces are then
            /// gathered together. For example, a vector available on [0,10] with intervals [0,5]
            /// and [5,10] yields axes availability clipped to each half.
            /// </summary>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection intervals = m_evaluator.GetAvailabilityIntervals(consideredIntervals);
                TimeIntervalCollection results = new TimeIntervalCollection();
                foreach (TimeInterval<AxesEvaluator> interval in m_axesEvaluators)
                {
                    AxesEvaluator axes = interval.Data;
                    TimeIntervalCollection axesIntervals = axes.GetAvailabilityIntervals(consideredIntervals);
                    axesIntervals = axesIntervals.Intersect(intervals);
                    axesIntervals = axesIntervals.Intersect(interval.RemoveData());
                    results.Add(axesIntervals);
                }
                return results;
            }

            public override bool IsAvailable(JulianDate date)
            {
                // If the vector is unavailable, the method answers at once without looking up an
                // axes interval.
                if (!m_evaluator.IsAvailable(date))
                {
                    return false;
                }

                TimeInterval<AxesEvaluator> axesInterval = m_axesEvaluators.FindIntervalContainingDate(date);
                // A date outside every defined-in interval has no transformation, so it is
                // reported as unavailable.
                if (axesInterval == null)
                {
                    return false;
                }
                AxesEvaluator axes = axesInterval.Data;
                return axes.IsAvailable(date);
            }
        }
        #endregion

        #region private class SingleAxesEvaluator
        /// <summary>
        /// This is the one-interval case, so a single transformation is applied at every date and
        /// no interval lookup is needed.
        /// </summary>
        private sealed class SingleAxesEvaluator : VectorEvaluator
        {
            private VectorEvaluator m_evaluator;
            private AxesEvaluator m_axesEvaluator;
            private Axes m_inAxes;
            
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_inAxes); }
            }

            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe && m_axesEvaluator.IsThreadSafe; }
            }

            public override bool IsTimeVarying
            {
                get { return (m_evaluator.IsTimeVarying || m_axesEvaluator.IsTimeVarying); }
            }

            public SingleAxesEvaluator(EvaluatorGroup group, VectorEvaluator evaluator, Axes definedIn, Axes inAxes)
            {
                m_evaluator = evaluator;
                m_inAxes = inAxes;
                // The transformation is built once here, from the vector's single defined-in axes
                // to the target axes.
                m_axesEvaluator = GeometryTransformer.GetAxesTransformation(definedIn, inAxes, group);
            }

            private SingleAxesEvaluator(SingleAxesEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_inAxes = context.UpdateReference(existingInstance.m_inAxes);
                m_axesEvaluator = existingInstance.m_axesEvaluator;
                // As in the multi-interval evaluator, the copied references are replaced through
                // the context after the copy.
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_axesEvaluator = context.UpdateReference(m_axesEvaluator);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                Cartesian value = m_evaluator.Evaluate(date);
                UnitQuaternion orientation = m_axesEvaluator.Evaluate(date);
                return value.Rotate(orientation);
            }

            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                Motion<Cartesian> computedVector = m_evaluator.Evaluate(x, order);
                order = Math.Min(order, computedVector.Order);

                Motion<UnitQuaternion, Cartesian> transformMotion = m_axesEvaluator.Evaluate(x, order);
                // The order is clamped twice, first by the vector's motion and then by the
                // rotation's motion, before the two are combined.
                order = Math.Min(order, transformMotion.Order);

                return RotationalTransformation.Transform(transformMotion, computedVector, order);
            }

            public override object Clone(CopyContext context)
            {
                return new SingleAxesEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_evaluator.Dispose();
                    m_axesEvaluator.Dispose();
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection intervals = m_evaluator.GetAvailabilityIntervals(consideredIntervals);
                TimeIntervalCollection results = new TimeIntervalCollection();

                AxesEvaluator axes = m_axesEvaluator;
                TimeIntervalCollection axesIntervals = axes.GetAvailabilityIntervals(consideredIntervals);
                // Availability is the intersection of the axes and vector availability; unlike the
                // multi-interval case, it is not clipped to the defined-in interval.
                axesIntervals = axesIntervals.Intersect(intervals);
                results.Add(axesIntervals);

                return results;
            }

            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date) &&
                    m_axesEvaluator.IsAvailable(date);
            }
        }
        #endregion
    }
}
