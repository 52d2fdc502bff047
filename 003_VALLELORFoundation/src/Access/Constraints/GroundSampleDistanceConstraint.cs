using System;
using System.Runtime.CompilerServices;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Platforms;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// The ground sample distance of a link at the nadir point. When this constraint is active, access
    /// is only available when the nadir ground sample distance is within the specified limits, and the
    /// access end point is always shortened to match the ground sample distance. See <see
    /// cref="IGroundSampleDistanceService" /> for an explanation of ground sample distance.
    /// </summary>
    /// <threadsafety>
    /// <para>
    /// This type is completely thread safe and its members can be called concurrently
    /// (except the Clone functionality) from multiple threads without any synchronization.
    /// </para>
    /// <para>
    /// Instances of this class are read-only once they have been passed to <see
    /// cref="HalfLink.Constraints"/> method (or its add method) and new instances will be created
    /// via the Clone method when needed. However, since passing instances to the <see
    /// cref="HalfLink.Constraints"/> method (or its add method) makes them read-only, any reference
    /// that exists before the add is done could be used to change the instance as all references
    /// will change after this call. For example, assigning a derived instance to the properties of
    /// this instance before calling add will also change the property of this instance because
    /// assigning values to derived properties will not cause a new instance to be created and the
    /// change will effect all instances.  Clone should be called before passing the instance to
    /// the <see cref="HalfLink.Constraints"/> method (or its add method) to avoid
    /// this situation.
    /// </para>
    /// </threadsafety>
    /// <seealso cref="AccessConstraint" />
    /// <seealso cref="Link" />
    /// <seealso cref="ImagingDeviceExtension"/>
    public class GroundSampleDistanceConstraint : MinimumMaximumAccessConstraint, ILinkConstraint
    {
        private const int TypeHashCode = 1903858772;

        private CentralBody m_centralBody;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets or sets the CentralBody user to determine the ground sample distance.
        /// </summary>
        /// <value>The CentralBody to determine the ground sample distance.</value>
        /// <exception cref="ObjectFrozenException">Property cannot be set because the instance is frozen.</exception>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                ThrowIfFrozen();
                m_centralBody = value;
            }
        }

        /// <summary>
        /// Gets or sets the end of the link to which this constraint applies.
        /// </summary>
        /// <value>The service provider for the end of the link to which this constraint applies.</value>
        /// <exception cref="ObjectFrozenException">Property cannot be set because the instance is frozen.</exception>
        /// <seealso cref="ConstrainedLinkEnd" />
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the position of the constrained link the corresponds to ConstrainedLink.
        /// </summary>
        /// <value>The position within a link for the modeled link.</value>
        /// <exception cref="ObjectFrozenException">Property cannot be set because the instance is frozen.</exception>
        /// <see cref="ConstrainedLink" />
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLinkEnd = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        public GroundSampleDistanceConstraint()
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="centralBody">The CentralBody to use for the calculation.</param>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="centralBody" /> is null.</exception>
        public GroundSampleDistanceConstraint(CentralBody centralBody, double minimumValue)
            : this(null, LinkRole.Transmitter, centralBody, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="constrainedLink">The service provider for the end of the link to which this constraint applies.</param>
        /// <param name="constrainedLinkEnd">The position within a link for the modeled link.
        /// <paramref name="constrainedLink" /> corresponds to this position.</param>
        /// <param name="centralBody">The CentralBody to use for the calculation.</param>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="centralBody" /> is null.</exception>
        public GroundSampleDistanceConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd,
                                              CentralBody centralBody, double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative.</exception>
        public GroundSampleDistanceConstraint(double minimumValue)
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="constrainedLink">The service provider for the end of the link to which this constraint applies.</param>
        /// <param name="constrainedLinkEnd">The position within a link for the modeled link.
        /// <paramref name="constrainedLink" /> corresponds to this position.</param>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative.</exception>
        public GroundSampleDistanceConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, 
                                              double minimumValue)
            : this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, minimumValue, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="centralBody">The CentralBody to use for the calculation.</param>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <param name="maximumValue">The maximum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative or
        /// greater than <paramref name="maximumValue" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="centralBody" /> is null.</exception>
        public GroundSampleDistanceConstraint(CentralBody centralBody, double minimumValue, double maximumValue)
            : this(null, LinkRole.Transmitter, centralBody, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="constrainedLink">The service provider for the end of the link to which this constraint applies.</param>
        /// <param name="constrainedLinkEnd">The position within a link for the modeled link.
        /// <paramref name="constrainedLink" /> corresponds to this position.</param>
        /// <param name="centralBody">The CentralBody to use for the calculation.</param>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <param name="maximumValue">The maximum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative or 
        /// greater than <paramref name="maximumValue" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="centralBody" /> is null.</exception>
        public GroundSampleDistanceConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, CentralBody 
                                              centralBody, double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, centralBody, (double?)minimumValue, (double?)maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <param name="maximumValue">The maximum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative or
        /// greater than <paramref name="maximumValue" />.</exception>
        public GroundSampleDistanceConstraint(double minimumValue, double maximumValue)
            : this(null, LinkRole.Transmitter, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroundSampleDistanceConstraint" /> class.
        /// </summary>
        /// <param name="constrainedLink">The service provider for the end of the link to which this constraint applies.</param>
        /// <param name="constrainedLinkEnd">The position within a link for the modeled link.
        /// <paramref name="constrainedLink" /> corresponds to this position.</param>
        /// <param name="minimumValue">The minimum ground sample distance.</param>
        /// <param name="maximumValue">The maximum ground sample distance.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="minimumValue" /> is negative or
        /// greater than <paramref name="maximumValue" />.</exception>
        public GroundSampleDistanceConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, 
            double minimumValue, double maximumValue)
            : this(constrainedLink, constrainedLinkEnd, CentralBodiesFacet.GetFromContext().Earth, minimumValue, maximumValue)
        {
        }

        /// <summary>
        /// All public constructors funnel here. The limits are nullable so that a limit left null
        /// is never assigned and keeps the base class default. The public overloads without a
        /// central body pass the context's Earth.
        /// </summary>
        private GroundSampleDistanceConstraint(IServiceProvider constrainedLink, LinkRole constrainedLinkEnd, 
            CentralBody centralBody, double? minimumValue, double? maximumValue)
        {
            // Fixes this constraint's position among the other constraints in a query.
            // TotalAngularRateConstraint uses 18.
            EvaluationOrder = 20;

            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = constrainedLinkEnd;

            m_centralBody = centralBody;

            // Assigning through the MinimumValue and MaximumValue properties, not base fields,
            // runs whatever checks the base setters apply.
            if (minimumValue != null)
                MinimumValue = (double)minimumValue;

            if (maximumValue != null)
                MaximumValue = (double)maximumValue;
        }

        #region Clone
        /// <summary>
        /// Initializes a new <see cref="GroundSampleDistanceConstraint" /> instance as a
        /// copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The instance being used as the basis for the new <see cref="GroundSampleDistanceConstraint" />
        /// instance.</param>
        /// <param name="context">The mapping of the copied instances within the object
        /// graph being copied.</param>
        protected GroundSampleDistanceConstraint(GroundSampleDistanceConstraint existingInstance, CopyContext context) 
            : base(existingInstance, context)
        {
            // UpdateReference maps each reference to its copy within the current copy graph, so
            // objects shared in the source graph stay shared in the clone.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);

            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            // LinkRole is an enum, so it is copied by value and needs no mapping.
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Returns a new instance of <see cref="GroundSampleDistanceConstraint"/>
        /// that is a copy of this instance.
        /// </summary>
        /// <param name="context">The mapping of the copied instances within the object
        /// graph being copied.</param>
        /// <returns>The new <see cref="GroundSampleDistanceConstraint" /> instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new GroundSampleDistanceConstraint(this, context);
        }
        #endregion

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            // The link is typed only as IServiceProvider, so it goes through EnumerateAnyObject;
            // the central body uses the typed Enumerate.
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.Enumerate(m_centralBody);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The seed keeps this type's hash apart from other constraint types. The fields hashed
            // here must stay the same set compared in CheckForSameDefinition, so that equal
            // definitions give equal hashes.
            return HashCode.Combine(961878962,
                                    DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                                    m_constrainedLinkEnd.GetHashCode(),
                                    DefinitionalObject.GetDefinitionHashCode(m_centralBody));
        }

        /// <summary>
        /// Builds the evaluators that calculate values that are then used to perform this
        /// query on the linkinfo collected.
        /// If the constraint provides information that would allow the user to construct
        /// the coarse query screen more effectively (e.g. the limit of the range), the builder can
        /// be used to provide this information.
        /// </summary>
        /// <param name="builder">The <see cref="ConstraintQueryBuilder" /> that will contain informatoin
        /// about the query being performed.</param>
        /// <param name="group">The <see cref="EvaluatorGroup" /> for which the function should evaluate any contributions.</param>
        /// <seealso cref="AccessConstraint.ShouldUseCoarseStepForQueryStart" />
        /// <seealso cref="ConstraintQueryBuilder"/>
        /// <exception cref="ArgumentNullException"><paramref name="group" /> is null.</exception>
        /// <exception cref="PropertyInvalidException"><paramref name="CentralBody" /> is null.</exception>
        /// <threadsafety>
        /// This member is safe to call from any thread. Value providers are executed in
        /// a thread safe way by the query routines. However, it is possible that this member
        /// is called from within the evaluator of another constraint within the same query so
        /// care should be taken in the providers to avoid locking that could lead to deadlocks.
        /// </threadsafety>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            // All argument and property checks run before any service lookup, so a bad call fails
            // before anything is added to the builder.
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");
            if (m_centralBody == null)
                throw new PropertyInvalidException("CentralBody",
                                                   PropertyInvalidException.PropertyCannotBeNull);
        
            // The detector pitch and focal length are read once, here, so a change to either after
            // the build is not seen by evaluators already made.
            var link = this.GetConstrainedLinkEnd();
            var detectorPitchService = ServiceHelper.GetService<IDetectorPitchService>(
                                                            link,
                                                            PlatformsLocalization.IDetectorPitchServiceUnavailable);

            double detector_pitch = detectorPitchService.DetectorPitch;

            var focalLengthService = ServiceHelper.GetService<IFocalLengthService>(
                                                            link,
                                                            PlatformsLocalization.IFocalLengthServiceUnavailable);
            double focal_length = focalLengthService.FocalLength;
            // Ratio of pixel pitch to focal length, passed to ComputeGroundSampleDistance. For
            // example, a pitch of 1e-5 and a focal length of 0.5 give 2e-5.
            double focal_constant = detector_pitch / focal_length;
            // A zero focal length with a nonzero pitch makes the ratio infinite, which is reported
            // as a division by zero.
            if (double.IsInfinity(focal_constant))
            {
                throw new DivideByZeroException(PlatformsLocalization.FocalLengthMustNotBeZero);
            }

            ILinkService linkService = LinkHelper.GetLinkService(m_constrainedLink);
            // The evaluators are registered against the participant at the other end of the link
            // from the constrained one.
            LinkRole oppositeEnd = ((m_constrainedLinkEnd == LinkRole.Receiver) ? LinkRole.Transmitter : LinkRole.Receiver);
            IServiceProvider oppositeLink = LinkHelper.GetParticipantByRole(linkService, oppositeEnd);
            // Chooses the displacement of the constrained end relative to the opposite end,
            // whichever role each end plays.
            var displacement =
                (oppositeEnd == LinkRole.Transmitter)
                ? linkService.GetReceiverDisplacementRelativeToTransmitter()
                : linkService.GetTransmitterDisplacementRelativeToReceiver();

            // The elevation-angle evaluator is added whenever either limit is enabled, and before
            // the min/max checks below. If no limit is enabled, no evaluator is added at all.
            if (IsMinimumEnabled || IsMaximumEnabled)
            {
                AccessConstraintEvaluator evaluator =
                    group.CreateEvaluator<AccessConstraintEvaluator, EvaluatorType, double, VectorDisplacement>(
                        CreateEvaluator,
                        EvaluatorType.ElevationAngle,
                        focal_constant,
                        displacement);
                builder.AddConstraintFunction(evaluator, oppositeLink);
            }
            if (IsMaximumEnabled && IsMinimumEnabled)
            {
                // Max below min is rejected only when building the query, not when the values are
                // set.
                if (MaximumValue < MinimumValue)
                    throw new PropertyInvalidException("MaximumValue",
                                                       PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            }
            if (IsMinimumEnabled)
            {
                // A negative minimum is likewise rejected only at build time. The maximum is not
                // checked for sign here.
                if (MinimumValue < 0)
                    throw new PropertyInvalidException("MinimumValue",
                                                       PlatformsLocalization.MinimumCannotBeLessThanZero);

                AccessConstraintEvaluator evaluator =
                    group.CreateEvaluator<AccessConstraintEvaluator, EvaluatorType, double, VectorDisplacement>(
                        CreateEvaluator,
                        EvaluatorType.Minimum,
                        focal_constant,
                        displacement);
                builder.AddConstraintFunction(evaluator, oppositeLink);
            }
            if (IsMaximumEnabled)
            {
                AccessConstraintEvaluator evaluator =
                    group.CreateEvaluator<AccessConstraintEvaluator, EvaluatorType, double, VectorDisplacement>(
                        CreateEvaluator,
                        EvaluatorType.Maximum,
                        focal_constant,
                        displacement);

                builder.AddConstraintFunction(evaluator, oppositeLink);
            }
        }

        /// <summary>
        /// Callback handed to group.CreateEvaluator. It builds the azimuth/elevation/range
        /// evaluator on the central body for the chosen displacement, so CentralBody must be
        /// non-null by this point, which BuildQueryEvaluator checks.
        /// </summary>
        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, EvaluatorType evaluatorType,
                                                          double focal_constant, VectorDisplacement displacement)
        {
            var motionEval = CentralBody.GetAzimuthElevationRangeEvaluator(displacement, group);
            return new Evaluator(group, this, evaluatorType, focal_constant, motionEval);
        }

        /// <summary>
        /// Evaluates the constraint against <paramref name="other" /> and returns true if it represents the
        /// same constraint.
        /// </summary>
        /// <param name="other">The other constraint to compare against.</param>
        /// <returns>
        /// True if the constraint is the same as this one.
        /// </returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            // A null other, or one of a different type, yields false rather than an exception.
            GroundSampleDistanceConstraint union = other as GroundSampleDistanceConstraint;
            
            return (union != null &&
                    DefinitionalObject.AreSameDefinition(m_centralBody, union.m_centralBody) &&
                    DefinitionalObject.AreSameDefinition(m_constrainedLink, union.m_constrainedLink) &&
                    m_constrainedLinkEnd == union.m_constrainedLinkEnd);
        }

        /// <summary>
        /// Selects what an Evaluator returns: a ground sample distance tested as a lower or an
        /// upper bound, or the raw elevation angle.
        /// </summary>
        enum EvaluatorType
        { 
            Minimum = 0,
            Maximum = 1,
            ElevationAngle = 2
        };

        /// <summary>
        /// One threshold function of the query. It computes either the ground sample distance or
        /// the elevation angle from the azimuth/elevation/range of the link.
        /// </summary>
        private sealed class Evaluator : MinMaxThresholdEvaluator
        {
            MotionEvaluator<AzimuthElevationRange> m_evaluator;
            double m_focal_constant;
            Evaluator<JulianDate> m_sampling;
            bool m_isElevationAngle;

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                // Thread safe only when the motion evaluator is, and the sampling evaluator too
                // when there is one.
                get { return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe); }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }

            public Evaluator(EvaluatorGroup group, GroundSampleDistanceConstraint constraint, EvaluatorType evaluatorType, double focal_constant,
                MotionEvaluator<AzimuthElevationRange> motionEval)
                : base(constraint, (evaluatorType != EvaluatorType.Maximum))
            {
                m_focal_constant = focal_constant;
                m_evaluator = motionEval;
                m_isElevationAngle = (evaluatorType == EvaluatorType.ElevationAngle);

                // m_sampling stays null unless the constraint asks for sampling suggestions, so
                // every use of it checks for null.
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(
                        constraint,
                        AccessConstraintSampling.StandardMaximumMotionPerSample,
                        group);
                }
                // Only the elevation-angle evaluator overrides the tolerance, setting it to
                // DefaultTolerance.
                if (evaluatorType == EvaluatorType.ElevationAngle)
                {
                    Tolerance = DefaultTolerance;
                }
            }

            #region Clone
            /// <summary>
            /// Copy constructor used by derived classes to clone existing instances.
            /// </summary>
            /// <param name="existingInstance">The existing instance being cloned.</param>
            /// <param name="context">The context for an in-progress copy operation.</param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_focal_constant = existingInstance.m_focal_constant;
                // Fields are first copied as-is, then replaced with their copies by
                // UpdateEvaluatorReferences.
                m_evaluator = existingInstance.m_evaluator;
                m_sampling = existingInstance.m_sampling;
                m_isElevationAngle = existingInstance.m_isElevationAngle;
                UpdateEvaluatorReferences(context);
            }

            /// <inheritdoc />            
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }
            #endregion

            /// <inheritdoc />
            public override double Evaluate(JulianDate date)
            {
                var ad = m_evaluator.Evaluate(date);
                // Elevation is returned raw, not passed through
                // GetConstraintValueFromFunctionValue as the distance is.
                if (m_isElevationAngle)
                    return ad.Elevation;
                double result = ImagingDeviceExtension.ComputeGroundSampleDistance(ad, m_focal_constant);
                return GetConstraintValueFromFunctionValue(result);
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                // Only the value is returned. No derivatives are supplied, whatever order is asked
                // for.
                return new Motion<double>(new[] { Evaluate(x) });
            }

            /// <inheritdoc />
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {  
                if (m_sampling != null && m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);
                // Returning the same date means there is no suggestion, when sampling is off or
                // unavailable at x.
                return x;  
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability follows only the motion evaluator. The sampling evaluator does not
                // limit it.
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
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
                    // Both owned evaluators are disposed here. m_sampling may be null.
                    m_evaluator.Dispose();
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }
        }
    }
}
