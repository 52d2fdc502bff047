namespace VALLELOR.Foundation.Access.Constraints {
    using System;
    using VALLELOR.Foundation.Celestial;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Geometry;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.Time;
    
    /// <summary>
    /// Represents an <see cref="AccessConstraint"/> for computing whether the azimuth angle
    /// from a link's asset to the other asset is within a central body's 
    /// reference frame is within the specified interval.
    /// </summary>
    public class AzimuthAngleConstraint : CircularAccessConstraint, ILinkConstraint {
        /// <summary>
        /// This value is never read in the code shown; the hash below uses its own seed.
        /// </summary>
        private const int TypeHashCode = 475724660;
        /// <summary>
        /// This may be null until the evaluator is built, and BuildQueryEvaluator rejects a null
        /// value.
        /// </summary>
        private CentralBody m_centralBody;
        /// <summary>
        /// A null link is allowed here; the displacement helper resolves the link when the
        /// evaluator is built.
        /// </summary>
        private IServiceProvider m_constrainedLink;
        /// <summary>
        /// This selects which end of the link the azimuth is measured from.
        /// </summary>
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets or sets the central body upon whose surface the
        /// position of the object whose azimuth is to be measured
        /// is located. The reference frame of the central body is used to
        /// compute the constraint.
        /// </summary>
        /// <exception cref="InvalidOperationException"> Thrown if the object is frozen.</exception>
        public CentralBody CentralBody {
            // Returns the body whose fixed frame supplies the azimuth reference.
            get {
                return m_centralBody;
            }
            set {
                // The body takes part in the definition hash, so it cannot change after freezing.
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the link representing the analysis between two
        /// objects at the ends of the link.
        /// </summary>
        /// <exception cref="InvalidOperationException"> Thrown if the object is frozen.</exception>
        public IServiceProvider ConstrainedLink {
            get {
                return m_constrainedLink;
            }
            set {
                // The link is part of the definition, so a frozen constraint must keep it.
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the end of the link for whose object to 
        /// apply the constraint.
        /// </summary>
        /// <exception cref="InvalidOperationException"> Thrown if the object is frozen.</exception>
        public LinkRole ConstrainedLinkEnd {
            get {
                return m_constrainedLinkEnd;
            }
            set {
                // Changing the end changes the measured azimuth, so it is blocked once frozen.
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthAngleConstraint"/> class.
        /// </summary>
        public AzimuthAngleConstraint()
            : this(null, LinkRole.Source, CentralBodiesFacet.GetFromContext().Earth, null, null) {
        }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthAngleConstraint"/> class.
        /// By default, the constraint is evaluated from the source end of the link to
        /// the target. The central body used by default is the Earth.
        /// </summary>
        /// <param name="centralBody">The central body to which the constraint relates; 
        /// the angles are computed in the central body's fixed frame.</param>
        /// <param name="startAngle">The lower bound of the angular region, in radians.</param>
        /// <param name="stopAngle">The upper bound of the angular region, in radians.</param>
        public AzimuthAngleConstraint(CentralBody centralBody, double startAngle, double stopAngle) :
            this(null, LinkRole.Source, centralBody, startAngle, stopAngle) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthAngleConstraint"/> class.
        /// The central body used by default is the Earth.
        /// </summary>
        /// <param name="constrainedLink">The link upon which to apply the constraint.</param>
        /// <param name="constrainedLinkEnd">The end of the link to which the constraint applies.</param>
        /// <param name="centralBody">The central body to which the constraint relates.</param>
        /// <param name="startAngle">The lower bound of the angular region, in radians.</param>
        /// <param name="stopAngle">The upper bound of the angular region, in radians.</param>
        public AzimuthAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody, double startAngle, double stopAngle) :
            this(constrainedLink, constrainedLinkEnd, centralBody, new double?(startAngle), new double?(stopAngle)) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthAngleConstraint"/> class.
        /// By default, the constraint is evaluated from the source end of the link to the target.
        /// The central body used by default is the Earth.
        /// </summary>
        /// <param name="startAngle">The lower bound of the angular region, in radians.</param>
        /// <param name="stopAngle">The upper bound of the angular region, in radians.</param>
        public AzimuthAngleConstraint(double startAngle, double stopAngle) :
            this(null, LinkRole.Source, CentralBodiesFacet.GetFromContext().Earth, startAngle, stopAngle) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthAngleConstraint"/> class.
        /// The central body used by default is the Earth.
        /// </summary>
        /// <param name="constrainedLink">The link upon which to apply the constraint.</param>
        /// <param name="constrainedLinkEnd">The end of the link to which the constraint applies.</param>
        /// <param name="startAngle">The lower bound of the angular region, in radians.</param>
        /// <param name="stopAngle">The upper bound of the angular region, in radians.</param>
        public AzimuthAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, double startAngle, double stopAngle) :
            this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, startAngle, stopAngle) {
        }

        /// <summary>
        /// Null angles mean the region is left at the base default; SetAngularRegion is called only
        /// when both bounds are given.
        /// </summary>
        private AzimuthAngleConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody centralBody, double? startAngle, double? stopAngle) {
            // An order of 20 places this constraint relative to other constraints in the
            // evaluation sequence.
            EvaluationOrder = 20;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;
            m_centralBody = centralBody;
            // If only one bound has a value, it is ignored, because a region needs both a start
            // and a stop.
            if (startAngle.HasValue && stopAngle.HasValue) {
                SetAngularRegion(startAngle.Value, stopAngle.Value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthAngleConstraint"/> class.
        /// </summary>
        /// <param name="existingInstance">Existing instance to copy.</param>
        /// <param name="context">Context used to ensure correct copying of inner references.</param>
        protected AzimuthAngleConstraint(AzimuthAngleConstraint existingInstance, CopyContext context)
            : base (existingInstance, context) {
            // References are remapped through the context so that a deep copy points at the copied
            // body and link, not the originals.
            m_centralBody = context.UpdateReference<CentralBody>(existingInstance.m_centralBody);
            m_constrainedLink = context.UpdateReference<IServiceProvider>(existingInstance.m_constrainedLink);
            // This is an enum value, so a plain assignment copies it.
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        #region ICommonObject Members

        /// <summary>
        /// Clones this instance of <see cref="AzimuthAngleConstraint"/>.
        /// </summary>
        /// <param name="context">Context used to ensure correct copying of inner references.</param>
        /// <returns>Cloned instance.</returns>
        public override object Clone(CopyContext context) {
            // The copy constructor remaps the inner references through the context.
            return new AzimuthAngleConstraint(this, context);
        }

        #endregion

        /// <summary>
        /// Enumerates the dependencies for a derived object.
        /// </summary>
        /// <param name="enumerator">The enumerator to call for each dependency.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="enumerator"/> is <c>null</c>.
        /// </exception>
        protected override void EnumerateDependenciesOfCircularAccessConstraintDerivedObject(DependencyEnumerator enumerator) {
            // The link is typed only as IServiceProvider, so it is enumerated as an arbitrary
            // object.
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.Enumerate(m_centralBody);
        }

        /// <summary>
        /// Computes the definition hash code for a give derived object.
        /// </summary>
        /// <returns>The current hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForCircularAccessConstraintDerivedObject() {
            // Make sure to distinguish the internal fields.
            return HashCode.Combine(
                143313870,
                DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                m_constrainedLinkEnd.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_centralBody)
            );
        }

        #region CircularAccessConstraint Members

        /// <summary>
        /// Builds a constraint evaluator for this access constraint. The constraint evaluator returns 0 if the
        /// constraint is met and NaN if the constraint is not met. The constraint evaluator should include a call to
        /// the <see cref="ConstraintQueryBuilder.EnumerateDependency">ConstraintQueryBuilder.EnumerateDependency</see>
        /// method.
        /// </summary>
        /// <param name="builder">
        /// The constraint builder to help ensure that temporary evaluators may be reused by other constraints
        /// evaluators.
        /// </param>
        /// <param name="group">
        /// The evaluator group to which the created evaluators should be a part of for better evaluator
        /// sharing.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="group"/> is <c>null</c> or <paramref name="builder"/> is
        /// <c>null</c>.
        /// </exception>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group) {
            // Both arguments are checked before any state, so a null argument is reported ahead of
            // an invalid property.
            if (group == null) {
                throw new ArgumentNullException("group");
            }
            if (builder == null) {
                throw new ArgumentNullException("builder");
            }

            // The azimuth is computed in this body's fixed frame, so there is nothing to evaluate
            // against without it.
            if (m_centralBody == null) {
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            }

            // The helper resolves the link and its constrained end into a vector, which it
            // expresses in the central body fixed frame.
            VectorDisplacement displacementInCentralBodyFixed =
                AccessConstraintHelper.GetDisplacementVectorForLinkConstraint(this);

            // Passing through the group lets constraints with an equal displacement share one
            // evaluator.
            AccessConstraintEvaluator evaluator = group.CreateEvaluator(CreateEvaluator, displacementInCentralBodyFixed);
            builder.AddConstraintFunction(evaluator);
        }

        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, VectorDisplacement displacement) {
            // Only the azimuth of the returned azimuth-elevation-range is used later.
            MotionEvaluator<AzimuthElevationRange> motionEval = CentralBody.GetAzimuthElevationRangeEvaluator(displacement, group);

            return new Evaluator(this, motionEval);
        }

        /// <summary>
        /// Determines whether the specified object has the same definition as the current object.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>True if the specified object has the same definition; otherwise, false.</returns>
        protected override bool CheckForSameDefinition(CircularAccessConstraint other) {
            // A constraint of another type never matches; otherwise the body, link and end must
            // all agree, which mirrors the definition hash.
            AzimuthAngleConstraint azAngleConstraint = other as AzimuthAngleConstraint;
            return azAngleConstraint != null &&
                   DefinitionalObject.AreSameDefinition(m_centralBody, azAngleConstraint.m_centralBody) &&
                   DefinitionalObject.AreSameDefinition(m_constrainedLink, azAngleConstraint.m_constrainedLink) &&
                   m_constrainedLinkEnd == azAngleConstraint.m_constrainedLinkEnd;
        }

        #endregion

        #region Nested type: Evaluator

        /// <summary>
        /// Wraps the azimuth-elevation-range evaluator and maps azimuth into the constraint's
        /// angular region.
        /// </summary>
        private sealed class Evaluator : CircularAccessConstraintEvaluator {
            private MotionEvaluator<AzimuthElevationRange> m_evaluator;

#region CircularAccessConstraintEvaluator Members

            /// <summary>
            /// Gets a value indicating whether evaluation is thread-safe.
            ///  </summary>
            public override bool IsThreadSafe { 
                get {
                    // Thread safety and time variation are delegated to the wrapped motion
                    // evaluator, which holds all of the state.
                    return m_evaluator.IsThreadSafe;
                } 
            }

            /// <summary>
            /// Gets a value indicating whether the evaluator is a function of time.
            /// </summary>
            /// <value><c>true</c> if time varying; otherwise, <c>false</c>.</value>
            public override bool IsTimeVarying {
                get {
                    return m_evaluator.IsTimeVarying;
                }
            }

#endregion

            public Evaluator(AzimuthAngleConstraint constraint, MotionEvaluator<AzimuthElevationRange> motionEval)
                : base(constraint) {
                m_evaluator = motionEval;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context) {
                // The reference is copied first, then remapped, so that the clone points at the
                // context's copy of the motion evaluator.
                m_evaluator = existingInstance.m_evaluator;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates evaluator references to more recent instances according to
            /// to the given <see cref="CopyContext"/>.
            /// </summary>
            /// <param name="context">The context containing information about
            /// what new references subclasses should update to.</param>
            /// <exception cref="ObjectFrozenException"> Thrown if the object is frozen.</exception>
            public override void UpdateEvaluatorReferences(CopyContext context) {
                m_evaluator = context.UpdateReference<MotionEvaluator<AzimuthElevationRange>>(m_evaluator);
            }

            /// <summary>
            /// Only the value is returned, with no derivatives, whatever order is requested.
            /// </summary>
            public override Motion<double> Evaluate(JulianDate x, int order) {
                return new Motion<double>(Evaluate(x));
            }

            /// <summary>
            /// Returns the constraint value: true when the azimuth angle is in range
            /// and false when it is not.
            /// </summary>
            /// <param name="x">The time at which to compute the constraint.</param>
            /// <returns>True when the azimuth angle is in range. False when it isn't.</returns>
            public override double Evaluate(JulianDate x) {
                double azimuth = m_evaluator.Evaluate(x).Azimuth;

                // The base maps the azimuth against the start and stop region; the summary says
                // the result is 0 inside and NaN outside.
                return GetFunctionValueInDomain(azimuth);
            }

            public override JulianDate GetNextSampleSuggestion(JulianDate x) {
                // The first derivative is requested so the azimuth rate can bound the step to the
                // next sample.
                Motion<AzimuthElevationRange> aer = m_evaluator.Evaluate(x, 1);

                // If the evaluator cannot give a rate, returning x itself offers no step beyond
                // the current time.
                if (aer.Order < 1) {
                    // We don't know enough about the function at this point to make a suggestion.
                    return x;
                }

                // Azimuth becomes a discontinuous function somewhere along the way; since start might be
                // greater than stop. However, at this point, we're guaranteed that azimuths and all angular
                // motion values are wrapped into the correct constraint ranges. So we can look at azimuth's
                // motion for each step, and bound our next suggestion.
                double nextSample = Math.Abs(AccessConstraintSampling.StandardMaximumMotionPerSample / aer[1].Azimuth);

                // This guard keeps Duration.FromSeconds from overflowing when the rate is very
                // small, zero, or NaN.
                if (nextSample < Duration.MaxValue.TotalSeconds) {
                    return x + Duration.FromSeconds(nextSample);
                }

                return JulianDate.MaxValue;
            }

            /// <summary>
            /// Returns the periods for availability over the
            /// <paramref name="consideredIntervals"/> specified.
            /// </summary>
            /// <param name="consideredIntervals">Times for which to consider
            /// availability.</param>
            /// <returns>The availability interval collection.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals) {
                // Availability follows the wrapped evaluator, because azimuth exists only where
                // the geometry does.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Returns if this constraint is available for the <paramref name="date"/> specified.
            /// </summary>
            /// <param name="date">JulianDate for which to test for
            /// availability.</param>
            /// <returns><c>true</c> when the constraint is available on the specified
            /// date; otherwise, <c>false</c>.</returns>
            public override bool IsAvailable(JulianDate date) {
                return m_evaluator.IsAvailable(date);
            }

            /// <summary>
            /// Clones this instance of <see cref="Evaluator"/>.
            /// </summary>
            /// <param name="context">Context used to ensure correct copying of inner references.</param>
            /// <returns>Cloned instance.</returns>
            public override object Clone(CopyContext context) {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Releases unmanaged resources and performs other cleanup operations before the
            /// <see cref="CircularAccessConstraintEvaluator"/> is reclaimed by garbage
            /// collection.
            /// </summary>
            /// <param name="disposing">True when this was called from
            /// <see cref="AEvaluator.Dispose"/> and false when this was called
            /// by the finalizer.</param>
            protected override void Dispose(bool disposing) {
                if (disposing) {
                    // The wrapped evaluator is released only on explicit disposal; during
                    // finalization it may already have been collected.
                    m_evaluator.Dispose();
                }
            }
        }
#endregion
    }
}
