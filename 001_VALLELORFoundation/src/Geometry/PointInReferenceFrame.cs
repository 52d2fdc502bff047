/*
 * Exposes an existing point as seen from a chosen reference frame and produces evaluators that
 * report its position and motion in that frame. Requests for evaluators go through the
 * EvaluatorGroup, which calls back into CreateEvaluator. That method reads the frames the
 * underlying point is defined in over time and, for each one, finds the chain of frames that leads
 * to the target frame. A single defining frame with a single chain yields either the point's own
 * evaluator or a SimpleEvaluator that applies the chain. Frames or chains that change over time
 * are handled by interval-based evaluators that choose a sub-evaluator by date. Partial
 * derivatives follow a separate path: the observed point's partials are rotated by an
 * AxesInPointsAxes built from the frame's axes and the observed point.
 */
using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A point whose position and motion are expressed in a specified reference frame.
    /// </summary>
    public class PointInReferenceFrame : Point, IPartialDifferentiable, IEquatableDefinition
    {
        /// <summary>
        /// The point being observed, which may be defined in any frame. It may be null until an
        /// evaluator is requested, and is then validated.
        /// </summary>
        private Point m_point;
        /// <summary>
        /// Target frame that every evaluator built here reports the point in.
        /// </summary>
        private ReferenceFrame m_frame;

        public Point ObservedPoint
        {
            get { return m_point; }
            set
            {
                // ThrowIfFrozen makes both setters fail once the object has been frozen.
                ThrowIfFrozen();
                m_point = value;
            }
        }

        public ReferenceFrame Frame
        {
            get { return m_frame; }
            set
            {
                ThrowIfFrozen();
                m_frame = value;
            }
        }

        /// <summary>
        /// Three, one for each Cartesian component of the position.
        /// </summary>
        public int Dimension
        {
            get { return 3; }
        }

        public PointInReferenceFrame()
        {
        }

        /// <summary>
        /// Neither argument is checked here. Null values are only reported, as
        /// PropertyInvalidException, when CreateEvaluator runs.
        /// </summary>
        public PointInReferenceFrame(Point point, ReferenceFrame frame)
        {
            m_point = point;
            m_frame = frame;
        }

        /// <summary>
        /// Used by Clone. The context's UpdateReference decides which point and frame the new
        /// instance refers to.
        /// </summary>
        protected PointInReferenceFrame(PointInReferenceFrame existingInstance, VALLELOR.Foundation.Infrastructure.CopyContext context) 
            : base (existingInstance, context)
        {
            m_point = context.UpdateReference<Point>(existingInstance.m_point);
            m_frame = context.UpdateReference<ReferenceFrame>(existingInstance.m_frame);
        }

        public override object Clone(CopyContext context)
        {
            return new PointInReferenceFrame(this, context);
        }

        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            // Reports both the observed point and the target frame as dependencies.
            enumerator.Enumerate<Point>(m_point);
            enumerator.Enumerate<ReferenceFrame>(m_frame);
        }

        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // Combines a fixed seed with the definition hashes of the point and the frame. Two
            // instances with equal point and frame definitions therefore hash the same.
            return VALLELOR.Foundation.Infrastructure.HashCode.Combine(-1962591903,
                DefinitionalObject.GetDefinitionHashCode(m_point),
                DefinitionalObject.GetDefinitionHashCode(m_frame));
        }

        protected override bool CheckForSameDefinition(Point other)
        {
            // Only another PointInReferenceFrame can match. Its point and frame are compared by
            // definition through DefinitionalObject.AreSameDefinition, not by reference.
            PointInReferenceFrame otherPoint = other as PointInReferenceFrame;
            return otherPoint != null &&
                   DefinitionalObject.AreSameDefinition(m_point, otherPoint.m_point) &&
                   DefinitionalObject.AreSameDefinition(m_frame, otherPoint.m_frame);
        }

        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Only the group is checked here. The checks on Frame and ObservedPoint wait until the
            // group invokes CreateEvaluator.
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            return group.CreateEvaluator<PointEvaluator>(new EvaluatorGroup.Callback0<PointEvaluator>(CreateEvaluator));
        }

        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Frame is validated before ObservedPoint, so when both are null the exception names
            // Frame.
            if (m_frame == null)
            {
                throw new PropertyInvalidException("Frame", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_point == null)
            {
                throw new PropertyInvalidException("ObservedPoint", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Both the target frame and the point are unwrapped first, so the chain search and the
            // point's evaluator work on the unwrapped objects.
            ReferenceFrame targetFrame = GeometryTransformer.Advanced.Unwrap(m_frame);
            Point point = GeometryTransformer.Advanced.Unwrap(m_point);
            PointEvaluator pointEvaluator = point.GetEvaluator(group);
            // Each entry pairs a time interval with the frame the point is defined in during that
            // interval.
            TimeIntervalCollection<ReferenceFrame> definedInIntervals = pointEvaluator.DefinedInIntervals;
            // Exactly one entry means a single defining frame, which the static GetEvaluator
            // handles directly. Any other count goes to TimeVaryingPointEvaluator, which repeats
            // that step for each interval. For example, a point defined in frame A up to some date
            // and in frame B after it gives two entries and a time-varying evaluator.
            if (definedInIntervals.Count == 1)
            {
                ReferenceFrame pointDefinedIn = definedInIntervals[0].Data;
                return GetEvaluator(group, point, pointEvaluator, pointDefinedIn, targetFrame);
            }
            return new TimeVaryingPointEvaluator(group, point, pointEvaluator, definedInIntervals, targetFrame);
        }

        /// <summary>
        /// Builds an evaluator that carries a point, evaluated in pointDefinedIn, over to
        /// targetDefinedIn. CreateEvaluator calls it once for a single frame, and
        /// TimeVaryingPointEvaluator calls it once per interval.
        /// </summary>
        private static PointEvaluator GetEvaluator(EvaluatorGroup group, Point point, PointEvaluator pointEvaluator, ReferenceFrame pointDefinedIn, ReferenceFrame targetDefinedIn)
        {
            TimeIntervalCollection<ReferenceFrameTransformationChain> chains =
                ReferenceFrameTransformerHelper.ComputeTransformationChains(group, pointDefinedIn, targetDefinedIn);
            // The chain between the two frames can itself change over time. Any count other than
            // exactly one is handed to TimeVaryingChainEvaluator, which selects a chain by date.
            if (chains.Count != 1)
            {
                return new TimeVaryingChainEvaluator(group, pointEvaluator, chains, targetDefinedIn);
            }

            ReferenceFrameTransformationChain chain = chains[0].Data;
            // Handles the case where the last forward frame has this point as its origin. In that
            // frame the point sits at the zero offset, so the point evaluator is replaced by a
            // PointFixedOffset at Cartesian.Zero in that frame, and the frame is removed from the
            // forward list.
            if (chain.Forward.Count > 0 && chain.Forward[chain.Forward.Count - 1].Origin.IsSameDefinition(point))
            {
                // The removal is done on a new chain built from the one that was found, not on the
                // chain held in chains.
                chain = new ReferenceFrameTransformationChain(chain);
                ReferenceFrame lastFrame = chain.Forward[chain.Forward.Count - 1];
                chain.Forward.RemoveAt(chain.Forward.Count - 1);
                // The group is told to drop its dependency on the point evaluator before that
                // evaluator is replaced.
                group.ForgetDependency(pointEvaluator);
                pointEvaluator = new PointFixedOffset(lastFrame, Cartesian.Zero).GetEvaluator(group);
            }

            // An empty chain needs no transformation, so the point's evaluator is returned with no
            // wrapper.
            if (chain.Forward.Count == 0 && chain.Backward.Count == 0)
            {
                return pointEvaluator;
            }
            return new SimpleEvaluator(group, pointEvaluator, chain, targetDefinedIn);
        }

        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            // Both arguments are required. group is checked before independentVariables.
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (independentVariables == null)
            {
                throw new ArgumentNullException("independentVariables");
            }
            // independentVariables travels with the callback, and the group passes it to
            // CreatePartialEvaluator.
            return group.CreateEvaluator<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(
                new EvaluatorGroup.Callback1<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(CreatePartialEvaluator),
                independentVariables);
        }

        private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            // Partials can only be built when the observed point is itself partially
            // differentiable; otherwise ObservedPoint is reported as invalid.
            IPartialDifferentiable differentiablePoint = m_point as IPartialDifferentiable;
            if (differentiablePoint == null)
            {
                throw new PropertyInvalidException("ObservedPoint", CoreLocalization.PropertyDoesNotImplementIPartialDifferentiable);
            }

            // The rotation comes from an AxesInPointsAxes built from the frame's axes and the
            // observed point. This object is the subject, and the point supplies the partials that
            // get rotated.
            Axes transformation = new AxesInPointsAxes(m_frame.Axes, m_point);
            TransformedPartial partial = new TransformedPartial(this, differentiablePoint, transformation);
            return partial.GetPartialDerivativesEvaluator(independentVariables, group);
        }

        /// <summary>
        /// Handles a point whose defining frame changes over time. It holds one sub-evaluator per
        /// interval, each converting from that interval's frame to the single target frame, and
        /// delegates to one of them by date.
        /// </summary>
        private sealed class TimeVaryingPointEvaluator : PointEvaluator
        {
            private ReferenceFrame m_definedIn;
            /// <summary>
            /// Each interval is paired with the evaluator that applies within it. Several entries
            /// may wrap the same point evaluator.
            /// </summary>
            private TimeIntervalCollection<PointEvaluator> m_evaluators;

            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                // Built from the target frame alone, since every sub-evaluator converts to it.
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            public override bool IsThreadSafe
            {
                // Thread safety and time variation are judged over all sub-evaluators by the
                // EvaluatorHelper methods.
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe<PointEvaluator>(m_evaluators); }
            }

            public override bool IsTimeVarying
            {
                get { return EvaluatorHelper.TimeIntervalCollectionIsTimeVarying<PointEvaluator>(m_evaluators); }
            }

            public TimeVaryingPointEvaluator(EvaluatorGroup group, Point point, PointEvaluator pointEvaluator, TimeIntervalCollection<ReferenceFrame> definedInCollection, ReferenceFrame definedIn)
            {
                m_definedIn = definedIn;
                m_evaluators = new TimeIntervalCollection<PointEvaluator>();
                // The same point evaluator is paired with a conversion from each interval's frame,
                // so the result has one entry for each input interval.
                foreach (TimeInterval<ReferenceFrame> interval in definedInCollection)
                {
                    ReferenceFrame pointDefinedIn = interval.Data;
                    PointEvaluator evaluator = PointInReferenceFrame.GetEvaluator(group, point, pointEvaluator, pointDefinedIn, m_definedIn);
                    m_evaluators.Add(interval.ChangeData<PointEvaluator>(evaluator));
                }
            }

            private TimeVaryingPointEvaluator(TimeVaryingPointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference<ReferenceFrame>(existingInstance.m_definedIn);
                // The copied instance's collection is held only until UpdateEvaluatorReferences
                // replaces it with a new one, so the clone does not share the collection.
                m_evaluators = existingInstance.m_evaluators;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // Builds a new collection with the same intervals, each holding the evaluator the
                // context maps the old one to. The previous collection is not modified.
                TimeIntervalCollection<PointEvaluator> updated = new TimeIntervalCollection<PointEvaluator>();
                foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                {
                    updated.Add(interval.ChangeData<PointEvaluator>(context.UpdateReference<PointEvaluator>(interval.Data)));
                }
                m_evaluators = updated;
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                // The interval that contains the date selects the sub-evaluator, and the date is
                // passed on unchanged.
                TimeInterval<PointEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                PointEvaluator evaluator = interval.Data;
                return evaluator.Evaluate(date);
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                TimeInterval<PointEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                PointEvaluator evaluator = interval.Data;
                return evaluator.Evaluate(date, order);
            }

            public override object Clone(CopyContext context)
            {
                return new TimeVaryingPointEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                // Each sub-evaluator is disposed only when disposing is true.
                if (disposing)
                {
                    foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                    {
                        PointEvaluator evaluator = interval.Data;
                        evaluator.Dispose();
                    }
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection result = new TimeIntervalCollection();
                foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                {
                    PointEvaluator evaluator = interval.Data;
                    // Each sub-evaluator's availability is clipped to its own interval before it
                    // is added, so it only counts while its frame applies. For example, with
                    // intervals 0 to 10 and 10 to 20 whose evaluators are always available, the
                    // result covers 0 to 20.
                    TimeIntervalCollection available = evaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(interval.RemoveData());
                    result.Add(available);
                }
                return result;
            }

            public override bool IsAvailable(JulianDate date)
            {
                TimeInterval<PointEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                // A date that falls outside every interval returns false here, without reaching
                // any sub-evaluator.
                if (interval == null)
                {
                    return false;
                }
                PointEvaluator evaluator = interval.Data;
                return evaluator.IsAvailable(date);
            }
        }

        /// <summary>
        /// Handles a fixed defining frame whose chain to the target changes over time. It holds one
        /// sub-evaluator per chain interval and selects one by date, in the same way as
        /// TimeVaryingPointEvaluator.
        /// </summary>
        private sealed class TimeVaryingChainEvaluator : PointEvaluator
        {
            private ReferenceFrame m_definedIn;
            private TimeIntervalCollection<PointEvaluator> m_evaluators;

            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            public override bool IsThreadSafe
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe<PointEvaluator>(m_evaluators); }
            }

            public override bool IsTimeVarying
            {
                get { return EvaluatorHelper.TimeIntervalCollectionIsTimeVarying<PointEvaluator>(m_evaluators); }
            }

            public TimeVaryingChainEvaluator(EvaluatorGroup group, PointEvaluator pointEvaluator, TimeIntervalCollection<ReferenceFrameTransformationChain> chains, ReferenceFrame definedIn)
            {
                m_definedIn = definedIn;
                m_evaluators = new TimeIntervalCollection<PointEvaluator>();
                foreach (TimeInterval<ReferenceFrameTransformationChain> interval in chains)
                {
                    ReferenceFrameTransformationChain chain = interval.Data;
                    PointEvaluator evaluator;
                    // An interval with an empty chain uses the point evaluator directly. Every
                    // other interval wraps it in a SimpleEvaluator for that interval's chain.
                    if (chain.Forward.Count == 0 && chain.Backward.Count == 0)
                    {
                        evaluator = pointEvaluator;
                    }
                    else
                    {
                        evaluator = new SimpleEvaluator(group, pointEvaluator, chain, definedIn);
                    }
                    m_evaluators.Add(interval.ChangeData<PointEvaluator>(evaluator));
                }
            }

            private TimeVaryingChainEvaluator(TimeVaryingChainEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference<ReferenceFrame>(existingInstance.m_definedIn);
                // As in TimeVaryingPointEvaluator, UpdateEvaluatorReferences then replaces this
                // borrowed collection with a new one.
                m_evaluators = existingInstance.m_evaluators;
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                TimeIntervalCollection<PointEvaluator> updated = new TimeIntervalCollection<PointEvaluator>();
                foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                {
                    updated.Add(interval.ChangeData<PointEvaluator>(context.UpdateReference<PointEvaluator>(interval.Data)));
                }
                m_evaluators = updated;
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                TimeInterval<PointEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                PointEvaluator evaluator = interval.Data;
                return evaluator.Evaluate(date);
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                TimeInterval<PointEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                PointEvaluator evaluator = interval.Data;
                return evaluator.Evaluate(date, order);
            }

            public override object Clone(CopyContext context)
            {
                return new TimeVaryingChainEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                // Sub-evaluators are released only when disposing is true.
                if (disposing)
                {
                    foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                    {
                        PointEvaluator evaluator = interval.Data;
                        evaluator.Dispose();
                    }
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection result = new TimeIntervalCollection();
                foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                {
                    PointEvaluator evaluator = interval.Data;
                    // Availability of each sub-evaluator is limited to the interval its chain
                    // covers, and the limited intervals are combined.
                    TimeIntervalCollection available = evaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(interval.RemoveData());
                    result.Add(available);
                }
                return result;
            }

            public override bool IsAvailable(JulianDate date)
            {
                // A null interval means no chain covers the date, so the result is false.
                TimeInterval<PointEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                if (interval == null)
                {
                    return false;
                }
                PointEvaluator evaluator = interval.Data;
                return evaluator.IsAvailable(date);
            }
        }

        /// <summary>
        /// Applies one fixed chain of frame transformations to the point's value: the backward
        /// frames through their inverses first, then the forward frames.
        /// </summary>
        private sealed class SimpleEvaluator : PointEvaluator
        {
            private ReferenceFrame m_definedIn;
            private PointEvaluator m_pointEvaluator;
            /// <summary>
            /// Evaluators for the chain's forward frames, in chain order. They are applied from
            /// last to first.
            /// </summary>
            private List<ReferenceFrameEvaluator> m_forward;
            /// <summary>
            /// Evaluators for the chain's backward frames, in chain order. Each is inverted and
            /// applied from first to last.
            /// </summary>
            private List<ReferenceFrameEvaluator> m_backward;

            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            public override bool IsThreadSafe
            {
                get
                {
                    // Thread safe only when the point evaluator and every frame evaluator are
                    // thread safe.
                    return m_pointEvaluator.IsThreadSafe &&
                           EvaluatorHelper.EvaluatorCollectionIsThreadSafe<ReferenceFrameEvaluator>(m_forward) &&
                           EvaluatorHelper.EvaluatorCollectionIsThreadSafe<ReferenceFrameEvaluator>(m_backward);
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    // Time varying as soon as any one of the point or frame evaluators varies.
                    return m_pointEvaluator.IsTimeVarying ||
                           EvaluatorHelper.EvaluatorCollectionIsTimeVarying<ReferenceFrameEvaluator>(m_forward) ||
                           EvaluatorHelper.EvaluatorCollectionIsTimeVarying<ReferenceFrameEvaluator>(m_backward);
                }
            }

            /// <summary>
            /// Requests an evaluator from the group for each frame, keeping the chain's order in
            /// both lists.
            /// </summary>
            public SimpleEvaluator(EvaluatorGroup group, PointEvaluator pointEvaluator, ReferenceFrameTransformationChain chain, ReferenceFrame definedIn)
            {
                m_pointEvaluator = pointEvaluator;
                m_definedIn = definedIn;
                m_forward = new List<ReferenceFrameEvaluator>();
                foreach (ReferenceFrame frame in chain.Forward)
                {
                    m_forward.Add(frame.GetEvaluator(group));
                }
                m_backward = new List<ReferenceFrameEvaluator>();
                foreach (ReferenceFrame frame in chain.Backward)
                {
                    m_backward.Add(frame.GetEvaluator(group));
                }
            }

            private SimpleEvaluator(SimpleEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_pointEvaluator = existingInstance.m_pointEvaluator;
                m_definedIn = context.UpdateReference<ReferenceFrame>(existingInstance.m_definedIn);
                // Both lists are copied with List's copy constructor before their entries are
                // updated, so the copied instance's lists stay unchanged.
                m_forward = new List<ReferenceFrameEvaluator>(existingInstance.m_forward);
                m_backward = new List<ReferenceFrameEvaluator>(existingInstance.m_backward);
                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_pointEvaluator = context.UpdateReference<PointEvaluator>(m_pointEvaluator);
                EvaluatorHelper.UpdateCollectionReferences<ReferenceFrameEvaluator>(m_forward, context);
                EvaluatorHelper.UpdateCollectionReferences<ReferenceFrameEvaluator>(m_backward, context);
            }

            public override Cartesian Evaluate(JulianDate date)
            {
                // The evaluation starts with the point in its own frame. It then undoes each
                // backward transformation from first to last, and applies the forward
                // transformations from last to first. With backward B0, B1 and forward F0, F1, the
                // result is F0(F1(inverse B1(inverse B0(p)))).
                Cartesian result = m_pointEvaluator.Evaluate(date);
                for (int i = 0; i < m_backward.Count; i++)
                {
                    KinematicTransformation transformation = m_backward[i].Evaluate(date);
                    KinematicTransformation inverse = transformation.Invert();
                    result = inverse.Transform(result);
                }
                for (int i = m_forward.Count - 1; i >= 0; i--)
                {
                    result = m_forward[i].Evaluate(date).Transform(result);
                }
                return result;
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // Uses the same order as the position-only Evaluate, with order passed to every
                // frame evaluation and transformation so that the motion's derivatives are carried
                // through as well.
                Motion<Cartesian> result = m_pointEvaluator.Evaluate(date, order);
                for (int i = 0; i < m_backward.Count; i++)
                {
                    KinematicTransformation transformation = m_backward[i].Evaluate(date, order);
                    KinematicTransformation inverse = transformation.Invert();
                    result = inverse.Transform(result, order);
                }
                for (int i = m_forward.Count - 1; i >= 0; i--)
                {
                    result = m_forward[i].Evaluate(date, order).Transform(result, order);
                }
                return result;
            }

            public override object Clone(CopyContext context)
            {
                return new SimpleEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The forward and backward frame evaluators are disposed first, then the point
                    // evaluator if it is not null.
                    foreach (ReferenceFrameEvaluator evaluator in m_forward)
                    {
                        evaluator.Dispose();
                    }
                    foreach (ReferenceFrameEvaluator evaluator in m_backward)
                    {
                        evaluator.Dispose();
                    }
                    if (m_pointEvaluator != null)
                    {
                        m_pointEvaluator.Dispose();
                    }
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // The result is the intersection of the point's availability with that of every
                // forward and every backward frame evaluator.
                TimeIntervalCollection result = m_pointEvaluator.GetAvailabilityIntervals(consideredIntervals);
                result = result.Intersect(EvaluatorHelper.AvailabilityIntervals<ReferenceFrameEvaluator>(consideredIntervals, m_forward));
                return result.Intersect(EvaluatorHelper.AvailabilityIntervals<ReferenceFrameEvaluator>(consideredIntervals, m_backward));
            }

            public override bool IsAvailable(JulianDate date)
            {
                // True only when the point and all frame evaluators are available at the date.
                return m_pointEvaluator.IsAvailable(date) &&
                       EvaluatorHelper.IsAvailable<ReferenceFrameEvaluator>(date, m_forward) &&
                       EvaluatorHelper.IsAvailable<ReferenceFrameEvaluator>(date, m_backward);
            }
        }

        /// <summary>
        /// A partial-differentiable object that pairs a subject with a source of position partials
        /// and with axes whose rotation is applied to those partials.
        /// </summary>
        private class TransformedPartial : IPartialDifferentiable, IEquatableDefinition
        {
            private IPartialDifferentiable m_subject;
            /// <summary>
            /// Supplies the partials that are rotated. In CreatePartialEvaluator this is the
            /// observed point.
            /// </summary>
            private IPartialDifferentiable m_posID;
            private Axes m_transformation;
            /// <summary>
            /// Cached definition hash, where zero means it has not been computed yet.
            /// </summary>
            private int m_hashCode;

            public int Dimension
            {
                get { return 3; }
            }

            public TransformedPartial(IPartialDifferentiable subject, IPartialDifferentiable positionID, Axes transformation)
            {
                m_posID = positionID;
                m_subject = subject;
                m_transformation = transformation;
            }

            public bool IsSameDefinition(object other)
            {
                TransformedPartial otherPartial = other as TransformedPartial;
                // Matches only another TransformedPartial whose subject, partials source and
                // transformation all have the same definition. The subject and the partials source
                // are cast to IEquatableDefinition for the comparison.
                return otherPartial != null &&
                       DefinitionalObject.AreSameDefinition((IEquatableDefinition)m_subject, otherPartial.m_subject) &&
                       DefinitionalObject.AreSameDefinition((IEquatableDefinition)m_posID, otherPartial.m_posID) &&
                       DefinitionalObject.AreSameDefinition(m_transformation, otherPartial.m_transformation);
            }

            public int GetDefinitionHashCode()
            {
                // A computed hash of zero looks the same as "not computed", so it is recalculated
                // on every call.
                if (m_hashCode == 0)
                {
                    m_hashCode = GetHashCode();
                }
                return m_hashCode;
            }

            public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
            {
                return group.CreateEvaluator<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(
                    new EvaluatorGroup.Callback1<PartialDerivativesEvaluator, IList<IPartialDifferentiable>>(CreatePartialEvaluator),
                    independentVariables);
            }

            private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
            {
                // The partials source gets its own evaluator for the same independent variables,
                // and the axes provide an AxesEvaluator for the rotation. The new
                // PartialsEvaluator disposes both.
                return new PartialsEvaluator(m_subject,
                                             m_posID.GetPartialDerivativesEvaluator(independentVariables, group),
                                             m_transformation.GetEvaluator(),
                                             independentVariables);
            }

            private class PartialsEvaluator : PartialDerivativesEvaluator
            {
                private PartialDerivativesEvaluator m_originalPos;
                private AxesEvaluator m_transformation;

                public override bool IsThreadSafe
                {
                    get { return m_originalPos.IsThreadSafe && m_transformation.IsThreadSafe; }
                }

                public override bool IsTimeVarying
                {
                    get { return m_originalPos.IsTimeVarying || m_transformation.IsTimeVarying; }
                }

                /// <summary>
                /// The base receives the requested independent variables, the subject, and the
                /// independent variables of the unrotated partials evaluator.
                /// </summary>
                public PartialsEvaluator(IPartialDifferentiable subject, PartialDerivativesEvaluator originalPos, AxesEvaluator transformation, IList<IPartialDifferentiable> independentVariables)
                    : base(independentVariables, subject, originalPos.IndependentVariables)
                {
                    m_originalPos = originalPos;
                    m_transformation = transformation;
                }

                private PartialsEvaluator(PartialsEvaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    // The references are copied first, then replaced through the context by
                    // UpdateEvaluatorReferences.
                    m_originalPos = existingInstance.m_originalPos;
                    m_transformation = existingInstance.m_transformation;
                    UpdateEvaluatorReferences(context);
                }

                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_originalPos = context.UpdateReference<PartialDerivativesEvaluator>(m_originalPos);
                    m_transformation = context.UpdateReference<AxesEvaluator>(m_transformation);
                }

                public override object Clone(CopyContext context)
                {
                    return new PartialsEvaluator(this, context);
                }

                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        m_originalPos.Dispose();
                        m_transformation.Dispose();
                    }
                }

                public override Matrix EvaluatePartialsOfChildren(JulianDate date)
                {
                    // The unrotated partials at this date are premultiplied by the 3 by 3 matrix
                    // of the rotation quaternion. Each column is rotated, and the number of
                    // columns stays the same.
                    Matrix originalPartials = m_originalPos.Evaluate(date);
                    UnitQuaternion rotation = m_transformation.Evaluate(date);
                    Matrix3By3 rotationMatrix = new Matrix3By3(rotation);
                    return rotationMatrix * originalPartials;
                }

                public override bool IsAvailable(JulianDate date)
                {
                    // Available only when both the unrotated partials and the rotation are
                    // available at the date.
                    return m_originalPos.IsAvailable(date) && m_transformation.IsAvailable(date);
                }

                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    return m_originalPos.GetAvailabilityIntervals(consideredIntervals).Intersect(m_transformation.GetAvailabilityIntervals(consideredIntervals));
                }
            }
        }
    }
}
