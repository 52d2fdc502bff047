using System;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Defines <see cref="Axes"/> relative to <see cref="Axes"/> that are rotations of the provided <see cref="Axes"/> with respect to the axes of a <see cref="Geometry.Point"/>.
    /// </summary>
    public class AxesInPointsAxes : Axes
    {
        private Axes m_axesToObserve;
        private Point m_point;

        /// <summary>
        /// Gets or sets the <see cref="Axes"/> to rotate.  
        /// </summary>
        public Axes AxesToObserve
        {
            get
            {
                return m_axesToObserve;
            }

            set
            {
                ThrowIfFrozen();
                m_axesToObserve = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Geometry.Point"/> whose axes are what the <see cref="AxesToObserve"/> will be observed in. 
        /// </summary>
        public Point Point
        {
            get
            {
                return m_point;
            }

            set
            {
                ThrowIfFrozen();
                m_point = value;
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public AxesInPointsAxes()
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="axesToObserve">The axes to observe.</param>
        /// <param name="point">The point whose axes will observe the <paramref name="axesToObserve"/>.</param>
        /// <exception cref="ArgumentException">
        /// When <paramref name="point"/> is a <see cref="PointRoot"/>
        /// </exception>
        public AxesInPointsAxes(Axes axesToObserve, Point point)
        {
            // A PointRoot is refused here with an ArgumentException.
            if (point is PointRoot)
            {
                throw new ArgumentException(CoreLocalization.PointRootNoTransformation, "point");
            }
            m_axesToObserve = axesToObserve;
            m_point = point;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// The context to use while copying.
        /// Normally, <see cref="DefinitionalObject.Clone(CopyContext)"/> is called
        /// to clone an existing instance.  <see cref="DefinitionalObject.Clone(CopyContext)"/> then
        /// creates a <see cref="CopyContext"/> that is passed to this constructor.
        /// </param>
        protected AxesInPointsAxes(AxesInPointsAxes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // UpdateReference lets a copy made within one context point at the copied axes and
            // point when those are copied in the same context.
            m_axesToObserve = context.UpdateReference(existingInstance.m_axesToObserve);
            m_point = context.UpdateReference(existingInstance.m_point);
        }

        /// <summary>
        /// Creates a new instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="context">Context for how the copy should be made.</param>
        /// <returns>A copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new AxesInPointsAxes(this, context);
        }

        /// <summary>
        /// Enumerates the direct references that this instance holds on other <see cref="DefinitionalObject"/> instances.
        /// </summary>
        /// <param name="enumerator">An instance of <see cref="DependencyEnumerator"/> that is executing this call.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // Both references are reported so dependency tracking sees every object this
            // definition relies on. This must list the same fields that the hash and equality use.
            enumerator.Enumerate(m_axesToObserve);
            enumerator.Enumerate(m_point);
        }

        /// <summary>
        /// Calculates the current definitional hash code of this instance;
        /// does not use the cache.
        /// </summary>
        /// <returns>The current definitional hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The fixed seed separates this type's hash from other axes built on the same two
            // references. The hash must stay consistent with CheckForSameDefinition, which
            // compares the same two fields.
            return HashCode.Combine(
                188903375,
                DefinitionalObject.GetDefinitionHashCode(m_axesToObserve),
                DefinitionalObject.GetDefinitionHashCode(m_point));
        }

        /// <summary>
        /// Gets an evaluator for once the object is fully defined.
        /// </summary>
        /// <param name="group">The group the evaluator will be a part of; should never be null.</param>
        /// <returns>The evaluator.</returns>
        /// <exception cref="ArgumentNullException">When group is null.</exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            return group.CreateEvaluator<AxesEvaluator>(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Null Point or AxesToObserve is reported only here, when the evaluator is built. The
            // setters accept null.
            if (Point == null)
            {
                throw new PropertyInvalidException("Point", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (AxesToObserve == null)
            {
                throw new PropertyInvalidException("AxesToObserve", PropertyInvalidException.PropertyCannotBeNull);
            }

            Point thisPoint = Point;
            // The observed axes are unwrapped before use, and the unwrapped axes are what every
            // AxesInAxes built below observes.
            Axes thisAxesToObserve = GeometryTransformer.Advanced.Unwrap(AxesToObserve);

            PointEvaluator pointEvaluator = thisPoint.GetEvaluator(group);
            // The point's evaluator is used only to read its DefinedInIntervals and is never
            // evaluated, so the group is told to forget it as a dependency of the evaluator built
            // here.
            group.ForgetDependency(pointEvaluator);
            TimeIntervalCollection<ReferenceFrame> ownerDefinedIn = pointEvaluator.DefinedInIntervals;

            // With exactly one reference frame, a plain AxesInAxes evaluator is returned and no
            // per-date interval lookup is needed. Zero or several intervals go to the piecewise
            // Evaluator.
            if (ownerDefinedIn.Count == 1)
            {
                ReferenceFrame refFrame = ownerDefinedIn[0].Data;
                Axes thisOwnerAxes = refFrame.Axes;
                Axes axesInOwnerAxes = new AxesInAxes(thisAxesToObserve, thisOwnerAxes);
                return axesInOwnerAxes.GetEvaluator(group);
            }
            return new Evaluator(group, thisAxesToObserve, ownerDefinedIn);
        }

        /// <summary>
        /// Checks to see if this instance is the same definition as another instance.
        /// </summary>
        /// <param name="other">The other instance to compare against.</param>
        /// <returns>
        /// True if this instance has the same definition as <paramref name="other"/>; otherwise, false.
        /// </returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesInPointsAxes typedOther = other as AxesInPointsAxes;
            return typedOther != null && DefinitionalObject.AreSameDefinition(m_axesToObserve, typedOther.m_axesToObserve)
                                      && DefinitionalObject.AreSameDefinition(m_point, typedOther.m_point);
        }

        /// <summary>
        /// An evaluator of <see cref="AxesInPointsAxes"/>.
        /// </summary>
        private sealed class Evaluator : AxesEvaluator
        {
            private TimeIntervalCollection<AxesEvaluator> m_evaluators;
            private TimeIntervalCollection<Axes> m_definedIn;

            /// <summary>
            /// Gets a list of the times when this evaluator is defined in other axes.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get
                {
                    return m_definedIn;
                }
            }

            /// <summary>
            /// Gets whether or not this instance is doing any cashing or if the instance uses events internally.
            /// </summary>
            public override bool IsThreadSafe
            {
                get
                {
                    // This is thread safe only as judged by the helper over all per-interval
                    // evaluators.
                    return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators);
                }
            }

            /// <summary>
            /// Returns true if this <see cref="Evaluator" /> is time-varying; otherwise false.
            /// </summary>
            public override bool IsTimeVarying
            {
                get
                {
                    return EvaluatorHelper.TimeIntervalCollectionIsTimeVarying(m_evaluators);
                }
            }

            /// <summary>
            /// Initializes a new instance.
            /// </summary>
            /// <param name="group">Group this evaluator will be part of.</param>        
            /// <param name="axesToObserve">The axes to observe.</param>
            /// <param name="ownerDefinedIn">The reference frames from the owner this object is rotating against.</param>
            public Evaluator(EvaluatorGroup group, Axes axesToObserve, TimeIntervalCollection<ReferenceFrame> ownerDefinedIn)
            {
                m_definedIn = new TimeIntervalCollection<Axes>();
                m_evaluators = new TimeIntervalCollection<AxesEvaluator>();
                foreach (TimeInterval<ReferenceFrame> ownerDefinedInInterval in ownerDefinedIn)
                {
                    ReferenceFrame ownerDefinedInFrame = ownerDefinedInInterval.Data;
                    Axes ownerAxes = ownerDefinedInFrame.Axes;

                    // Add this definition
                    AxesInAxes definition = new AxesInAxes(axesToObserve, ownerAxes);
                    // m_definedIn and m_evaluators are filled in lockstep with the same intervals,
                    // so the frame axes and the evaluator for any date come from the same
                    // interval.
                    m_definedIn.Add(ownerDefinedInInterval.ChangeData(ownerAxes));
                    m_evaluators.Add(ownerDefinedInInterval.ChangeData(definition.GetEvaluator(group)));
                }
            }

            /// <summary>
            /// Initializes a new instance from another instance.
            /// </summary>
            /// <param name="existingInstance">Existing instance to make copy of.</param>
            /// <param name="context">Context for how the copy should be made.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = new TimeIntervalCollection<Axes>();
                foreach (TimeInterval<Axes> interval in existingInstance.m_definedIn)
                {
                    m_definedIn.Add(interval.ChangeData(context.UpdateReference(interval.Data)));
                }

                // This shares the source collection only until UpdateEvaluatorReferences replaces
                // it with remapped entries.
                m_evaluators = existingInstance.m_evaluators;

                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates all referenced <see cref="VALLELOR.Foundation.Infrastructure.EvaluatorBase"/> instances.
            /// </summary>
            /// <param name="context">The context.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                TimeIntervalCollection<AxesEvaluator> newevaluators = new TimeIntervalCollection<AxesEvaluator>();
                foreach (TimeInterval<AxesEvaluator> interval in m_evaluators)
                {
                    newevaluators.Add(
                        interval.ChangeData(context.UpdateReference(interval.Data)));
                }
                // A new collection is assigned rather than edited in place, because the copy
                // constructor starts out sharing the source instance's collection. Editing it
                // would redirect the source's evaluators as well.
                m_evaluators = newevaluators;
            }

            /// <summary>
            /// Evaluates the evaluator to compute the orientation of the axes as a <see cref="UnitQuaternion"/> at the given date.
            /// </summary>
            /// <param name="date">The date at which to evaluate the axes.</param>
            /// <returns>The requested orientation.</returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // The answer comes from the evaluator of the interval that contains the date.
                TimeInterval<AxesEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                AxesEvaluator axesEvaluator = interval.Data;
                return axesEvaluator.Evaluate(date);
            }

            /// <summary>
            /// Evaluates the evaluator to compute the orientation of the axes as a <see cref="Motion{UnitQuaternion, Cartesian}"/> at the given date.
            /// </summary>
            /// <param name="x">The date at which to evaluate the axes.</param>
            /// <param name="order">The order to which to compute the equation.  Use 0 to only return the value of the expression.  Use 1 to include the rate.  Use 2 for the value, rate, and acceleration.  The possibilities go on.</param>
            /// <returns>The value of the axes expression at the given value.</returns>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                TimeInterval<AxesEvaluator> interval = m_evaluators.FindIntervalContainingDate(x);
                AxesEvaluator evaluator = interval.Data;
                return evaluator.Evaluate(x, order);
            }

            /// <summary>
            /// Creates a new <see cref="Evaluator"/> from this instance.
            /// </summary>
            /// <param name="context">Context for how the copy should be made.  Not always normalized on the call to this routine.</param>
            /// <returns>A new <see cref="Evaluator"/> holding the same values as this instance.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Releases the resources (other than memory) held by this instance.
            /// </summary>
            /// <param name="disposing">Whether or not this instance is being disposed.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The per-interval evaluators were created by this evaluator, so it disposes
                    // them.
                    foreach (TimeInterval<AxesEvaluator> interval in m_evaluators)
                    {
                        AxesEvaluator evaluator = interval.Data;
                        evaluator.Dispose();
                    }
                }
            }

            /// <summary>
            /// Computes the availability of this evaluator.  For each interval, the availability of the
            /// evaluator defined over that interval is intersected with the interval itself, and the
            /// results are combined.
            /// </summary>
            /// <param name="consideredIntervals">Intervals to consider for finding availability.  Should not be null.</param>
            /// <returns>The intervals over which this evaluator is available.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection availability = new TimeIntervalCollection();
                foreach (TimeInterval<AxesEvaluator> interval in m_evaluators)
                {
                    AxesEvaluator thisEvaluator = interval.Data;
                    // The child's availability is clipped to its own interval, so only the part
                    // inside that interval counts. For example, a child available over 0–100 on an
                    // interval of 10–20 contributes only 10–20.
                    TimeIntervalCollection intervalAvailability =
                        thisEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(interval.RemoveData());
                    availability.Add(intervalAvailability);
                }
                return availability;
            }

            /// <summary>
            /// Tests to see if this instance and it's constituents are available at the time given.
            /// </summary>
            /// <param name="date">The date to test.</param>
            /// <returns>True if the time given is available; otherwise, false.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                TimeInterval<AxesEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                // A date outside every interval is reported as unavailable rather than looked up.
                if (interval == null)
                {
                    return false;
                }
                AxesEvaluator thisEvaluator = interval.Data;
                return thisEvaluator.IsAvailable(date);
            }
        }
    }
}
