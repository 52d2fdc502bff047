using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Expresses the position of a point in the <see cref="ReferenceFrame">Reference Frame</see>
    /// of another Point.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class PointInPointsFrame : Point
    {
        #region Fields & Properties

        private Point m_point;
        private Point m_frameOwner;

        /// <summary>
        /// Gets or sets the point observed from the <see cref="FrameOwner"/>.
        /// </summary>
        /// <value>Expression of the position.</value>
        public Point ObservedPoint
        {
            get { return m_point; }
            set
            {
                ThrowIfFrozen();
                m_point = value;
            }
        }

        /// <summary>
        /// Gets or sets the point which specifies what frame the observed position is computed in.
        /// </summary> 
        /// <value>The frame owner.</value> 
        public Point FrameOwner
        {
            get { return m_frameOwner; }
            set
            {
                ThrowIfFrozen();
                m_frameOwner = value;
            }
        }

        #endregion Fields & Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInPointsFrame"/> class.
        /// </summary>
        public PointInPointsFrame()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointInPointsFrame"/> class.
        /// </summary>
        /// <param name="observedPoint">The expression of position.</param>
        /// <param name="frameOwner">The point whose Reference Frame will be used to observe the position.</param>
        /// <remarks>The <paramref name="frameOwner"/> can not be <see cref="Points.Root"/>.</remarks>
        /// <exception cref="ArgumentException">frameOwner is the root point.</exception>
        public PointInPointsFrame(Point observedPoint, Point frameOwner)
        {
            // Only this constructor rejects the root point. The FrameOwner setter and the
            // parameterless constructor accept it, and null is rejected only when an evaluator is
            // created.
            if (frameOwner is PointRoot)
            {
                throw new System.ArgumentException(CoreLocalization.PointRootNoTransformation, "frameOwner");
            }

            m_frameOwner = frameOwner;
            m_point = observedPoint;
        }

        #endregion Constructors

        #region Cloning
        /// <summary>
        /// Initializes a new instance of the <see cref="PointInPointsFrame"/> class,
        /// copying the data from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy data from.</param>
        /// <param name="context">The context of the copy.</param>
        protected PointInPointsFrame(PointInPointsFrame existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            // The references are mapped through the copy context rather than assigned directly
            // from the existing instance.
            m_point = context.UpdateReference(existingInstance.m_point);
            m_frameOwner = context.UpdateReference(existingInstance.m_frameOwner);
        }

        /// <summary>
        /// Creates a new instance of <see cref="PointInPointsFrame"/>
        /// that is a copy of the current instance.
        /// </summary>
        /// <param name="context">The state of the copy operation in cases of cloning a tree or graph.</param>
        /// <returns>A new instance that is a copy of this instance.</returns>
        public override object Clone(Infrastructure.CopyContext context)
        {
            return new PointInPointsFrame(this, context);
        }
        #endregion Cloning

        #region Dependancy Traversing and Definition
        /// <summary>
        /// Enumerates any uncomputed dependencies that must be computed first
        /// before this <see cref="Infrastructure.DefinitionalObject"/> can be computed.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator that is coordinating dependency
        /// enumeration.  The enumerator returns other requested objects,
        /// and is also used to report those objects' own uncomputed dependencies.</param>
        protected override void EnumerateDependenciesOfPointDerivedObject(Infrastructure.DependencyEnumerator enumerator)
        {
            // Both points are reported because the frame owner's frame, not only the observed
            // point, decides the result.
            enumerator.Enumerate(m_point);
            enumerator.Enumerate(m_frameOwner);
        }

        /// <summary>
        /// Receives the object's definition hash code, which the class should fill in
        /// with its own contribution (if not frozen) or returns
        /// a cached value that was provided earlier (if frozen).  It should
        /// combines together the results of calling <see cref="Infrastructure.DefinitionalObject.GetDefinitionHashCode" />
        /// on any <see cref="Infrastructure.IEquatableDefinition"/>
        /// dependencies with any hash codes returned for other objects by EnumerateDependenciesOfPointDerivedObject.
        /// </summary>
        /// <returns>The object's definition hash code, if not frozen.  If the object is frozen,
        /// the cached hash code (as computed previously) is returned when this property is called.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // Equal definitions must give equal hashes, so the fields combined here must stay the
            // same as those compared in CheckForSameDefinition.
            return Infrastructure.HashCode.Combine(
                -1163070644,
                Infrastructure.DefinitionalObject.GetDefinitionHashCode(m_frameOwner),
                Infrastructure.DefinitionalObject.GetDefinitionHashCode(m_point));
        }

        /// <summary>
        /// Checks for a value equality on the Point definition.
        /// </summary>
        /// <param name="other">The other instance to compare to.</param>
        /// <returns>
        /// true if the instances are equal
        /// </returns>
        protected override bool CheckForSameDefinition(Point other)
        {
            PointInPointsFrame otherPoint = other as PointInPointsFrame;
            return otherPoint != null
                && Infrastructure.DefinitionalObject.AreSameDefinition(m_frameOwner, otherPoint.m_frameOwner)
                && Infrastructure.DefinitionalObject.AreSameDefinition(m_point, otherPoint.m_point);
        }
        #endregion Dependancy Traversing and Definition

        /// <summary>
        /// Returns an evaluator instance that can be used to evaluate the Point expression.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup"/> in which evaluators should check
        /// for previously-created shared instances, and in which new shared evaluators should be
        /// created if needed.</param>
        /// <returns>The evaluator instance.</returns>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new System.ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // These null checks run inside the group's factory, so they fire when the evaluator is
            // actually built, not on entry to GetEvaluator.
            if (m_frameOwner == null)
            {
                throw new PropertyInvalidException("FrameOwner", PropertyInvalidException.PropertyCannotBeNull);
            }
            if (m_point == null)
            {
                throw new PropertyInvalidException("ObservedPoint", PropertyInvalidException.PropertyCannotBeNull);
            }

            Point point = GeometryTransformer.Advanced.Unwrap(m_point);

            Point frameOwner = m_frameOwner;
            // Create an evaluator for the frame owner since its
            // frame may be time dependent.
            PointEvaluator frameOwnerEvaluator = frameOwner.GetEvaluator(group);
            // The frame owner's evaluator is needed only here, to read the frames it is defined
            // in. The returned evaluator does not keep it, and the group is told to forget it as a
            // dependency.
            group.ForgetDependency(frameOwnerEvaluator);

            // Each interval gives the ReferenceFrame the frame owner is defined in over that time;
            // the observed point is expressed in that same frame over the same interval.
            TimeIntervalCollection<ReferenceFrame> definedInCollection
                = frameOwnerEvaluator.DefinedInIntervals;

            // If we have only 1 ReferenceFrame for this point, we don't need to make a time aware evaluator.
            // This is an optimization for cases of reference frames that are time varying, but point in points frame is not.
            if (definedInCollection.Count == 1)
            {
                // With exactly one frame the result is a plain PointInReferenceFrame evaluator,
                // with no interval lookup on each call.
                ReferenceFrame definedIn = definedInCollection[0].Data;
                Point pointInReferenceFrame = new PointInReferenceFrame(point, definedIn);
                return pointInReferenceFrame.GetEvaluator(group);
            }

            // Two or more intervals, or none, go to the evaluator below; with none it has no
            // intervals and reports no availability.
            return new Evaluator(group, point, definedInCollection);
        }

        /// <summary>
        /// This evaluator holds one PointInReferenceFrame evaluator per interval of the frame owner
        /// and passes each call to the one whose interval contains the date.
        /// </summary>
        private sealed class Evaluator : PointEvaluator
        {
            private TimeIntervalCollection<PointEvaluator> m_evaluators;
            private TimeIntervalCollection<ReferenceFrame> m_definedIn;

            #region Properties

            /// <summary>
            /// Gets a collection representing the availability times for which this object is defined and the
            /// <see cref="ReferenceFrame"/> in which it is defined.
            /// </summary>
            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                get { return m_definedIn; }
            }

            /// <summary>
            /// Gets a flag indicating whether or not this instance is thread-safe, i.e. use of this
            /// instance and any of its descendants is not tied to a particular thread.
            /// </summary>
            /// <value><c>true</c> if this instance is thread-safe; otherwise, <c>false</c>.</value>
            public override bool IsThreadSafe
            {
                get { return Infrastructure.EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators); }
            }

            /// <summary>
            /// Gets a flag indicating whether or not this instance is time varying.
            /// A time varying instance has <see cref="Call.Evaluate(JulianDate)">Evaluate</see> functions
            /// that accept parameters, usually a <see cref="JulianDate">JulianDate</see>.
            /// </summary>
            /// <value><c>true</c> if this instance is time varying; otherwise, <c>false</c>.</value>
            public override bool IsTimeVarying
            {
                get { return Infrastructure.EvaluatorHelper.TimeIntervalCollectionIsTimeVarying(m_evaluators); }
            }
            #endregion

            #region Constructors
            public Evaluator(EvaluatorGroup group, Point point, TimeIntervalCollection<ReferenceFrame> definedInCollection)
            {

                m_definedIn = new TimeIntervalCollection<ReferenceFrame>();
                m_evaluators = new TimeIntervalCollection<PointEvaluator>();
                foreach (TimeInterval<ReferenceFrame> definedInPair in definedInCollection)
                {
                    ReferenceFrame definedIn = definedInPair.Data;
                    Point pointInReferenceFrame = new PointInReferenceFrame(point, definedIn);
                    // m_definedIn and m_evaluators are filled in the same loop, so they carry the
                    // same intervals in the same order.
                    m_definedIn.Add(definedInPair);
                    m_evaluators.Add(definedInPair.ChangeData<PointEvaluator>(pointInReferenceFrame.GetEvaluator(group)));
                }
            }

            #region Cloning

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class,
            /// copying the data from an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy data from.</param>
            /// <param name="context">The context of the copy.</param>
            private Evaluator(Evaluator existingInstance, Infrastructure.CopyContext context)
                : base(existingInstance, context)
            {
                // The copy takes the original's collection only briefly. UpdateEvaluatorReferences
                // replaces it with a new collection, so the copy never shares it with the original
                // or changes it.
                m_evaluators = existingInstance.m_evaluators;
                m_definedIn = new TimeIntervalCollection<ReferenceFrame>();
                foreach (TimeInterval<ReferenceFrame> definedInPair in existingInstance.m_definedIn)
                {
                    // Frames are mapped through the copy context into a new collection, leaving
                    // the original's intervals unchanged.
                    m_definedIn.Add(definedInPair.ChangeData<ReferenceFrame>(context.UpdateReference(definedInPair.Data)));
                }
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the references of this instance to other <see cref="Call"/> derived instances.
            /// Called as part of <see cref="ICloneable.Clone"/>.
            /// </summary>
            /// <param name="context">The state of the copy operation.</param>
            public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
            {
                TimeIntervalCollection<PointEvaluator> evals = new TimeIntervalCollection<PointEvaluator>();
                foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                {
                    evals.Add(interval.ChangeData<PointEvaluator>(context.UpdateReference<PointEvaluator>(interval.Data)));
                }
                m_evaluators = evals;
            }

            /// <summary>
            /// Creates a new instance of <see cref="Evaluator"/>
            /// that is a copy of the current instance.
            /// </summary>
            /// <param name="context">The state of the copy operation in cases of cloning a tree or graph.</param>
            /// <returns>A new instance that is a copy of this instance.</returns>
            public override object Clone(Infrastructure.CopyContext context)
            {
                return new Evaluator(this, context);
            }
            #endregion Cloning
            #endregion Constructors

            #region Functions
            /// <summary>
            /// Evaluates the point at the specified date
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>A <see cref="Cartesian"/> instance representing this instance's vector expression.</returns>
            public override Coordinates.Cartesian Evaluate(JulianDate date)
            {
                // Only dates inside one of the intervals have an evaluator; dates outside them are
                // handled by IsAvailable, which returns false.
                TimeInterval<PointEvaluator> timeInterval = m_evaluators.FindIntervalContainingDate(date);
                PointEvaluator pointEvaluator = timeInterval.Data;

                return pointEvaluator.Evaluate(date);
            }

            /// <summary>
            /// Evaluates the specified expression at the specified date.
            /// </summary>
            /// <param name="x">The date.</param>
            /// <param name="order">The desired order of the motion.</param>
            /// <returns>A <see cref="Motion&lt;Cartesian&gt;" /> instance representing this instance's vector expression.</returns>
            public override Motion<Coordinates.Cartesian> Evaluate(JulianDate x, int order)
            {
                TimeInterval<PointEvaluator> timeInterval = m_evaluators.FindIntervalContainingDate(x);
                PointEvaluator pointEvaluator = timeInterval.Data;

                return pointEvaluator.Evaluate(x, order);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing">if set to <c>true</c>, then release the managed resources.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                    {
                        PointEvaluator eval = interval.Data;
                        // This disposes each per-interval evaluator that the constructor obtained.
                        eval.Dispose();
                    }
                }
            }

            #region Availability

            /// <summary>
            /// Gets the availability, i.e. time intervals of validity, of evaluator.
            /// </summary>
            /// <param name="consideredIntervals">Time intervals for which availability should
            /// be determined.</param>
            /// <returns>The time intervals, within the consideredInterval parameter, for
            /// which the instance is valid, i.e. for which Evaluate will return valid results.</returns>
            /// <remarks>The boundaries of the intervals that are returned should be treated as
            /// approximations and should not be relied on for high precision
            /// to determine if the instance is available (use IsAvailable instead).
            /// The availability determined by this function may include additional error such that
            /// the actual available interval may be wider than indicated but never less wide.</remarks>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection ret = new TimeIntervalCollection();
                foreach (TimeInterval<PointEvaluator> interval in m_evaluators)
                {
                    PointEvaluator data = interval.Data;

                    // Each evaluator counts only within its own interval, because a different
                    // frame applies outside it. The clipped pieces from all intervals are added
                    // together.
                    TimeIntervalCollection retInts =
                        data.GetAvailabilityIntervals(consideredIntervals).Intersect(interval.RemoveData());
                    ret.Add(retInts);
                }
                return ret;
            }

            /// <summary>
            /// Gets a value indicating whether this instance is available at the specified date.
            /// </summary>
            /// <param name="date">The date for which to check availability.</param>
            /// <returns>
            /// <c>true</c> if this instance is available at the specified date, otherwise <c>false</c>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                TimeInterval<PointEvaluator> timeInterval = m_evaluators.FindIntervalContainingDate(date);
                // A date in no interval is unavailable; this includes every date when there are no
                // intervals.
                if (timeInterval == null) return false;
                PointEvaluator pointEvaluator = timeInterval.Data;

                return pointEvaluator.IsAvailable(date);
            }

            #endregion Availability
            #endregion Functions
        }
    }
}
