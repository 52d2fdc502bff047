using System;
using VALLELOR.Foundation;
using VALLELOR.Foundation.Access;
using VALLELOR.Foundation.Access.Constraints;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Computes a constraint based on the position covariance of the link.  A link includes the 
    /// transmitter at link start and the receiver at link end.
    /// </summary>
    public class CovarianceSeparationConstraint : MinimumMaximumAccessConstraint, ICloneWithContext, ILinkConstraint
    {
        #region Fields

        const int TypeHashCode = -1352764551;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;

        Scalar m_transmitterSigmas;

        Scalar m_receiverSigmas;

        #endregion

        #region Constructors
        /// <overloads>
        /// Initializes a new instance of the <see cref="CovarianceSeparationConstraint"/> class.
        /// </overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="CovarianceSeparationConstraint"/> class.
        /// </summary>
        public CovarianceSeparationConstraint()
            : this(null, null, null, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CovarianceSeparationConstraint"/> class.
        /// </summary>
        /// <param name="minimumValue">
        /// The new minimum for the constraint.
        /// </param>
        public CovarianceSeparationConstraint(double minimumValue)
            : this(null, minimumValue, null, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CovarianceSeparationConstraint"/> class.
        /// </summary>
        /// <param name="constrainedLink">A link object that provides access to the positional 
        /// covariance and range values.</param>
        /// <param name="minimumValue">
        /// The new minimum for the constraint.
        /// </param>
        public CovarianceSeparationConstraint(IServiceProvider constrainedLink, double minimumValue)
            : this(constrainedLink, minimumValue, null, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CovarianceSeparationConstraint"/> class.
        /// </summary>
        /// <param name="minimumValue">
        /// The new minimum for the constraint.
        /// </param>
        /// <param name="maximumValue">
        /// The new maximum for the constraint.
        /// </param>
        public CovarianceSeparationConstraint(double minimumValue, double maximumValue)
            : this(null, minimumValue, maximumValue, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CovarianceSeparationConstraint"/> class.
        /// </summary>
        /// <param name="constrainedLink">A link object that provides access to the positional 
        /// covariance and range values.</param>
        /// <param name="minimumValue">
        /// The new minimum for the constraint.
        /// </param>
        /// <param name="maximumValue">
        /// The new maximum for the constraint.
        /// </param>
        public CovarianceSeparationConstraint(IServiceProvider constrainedLink,
            double minimumValue, double maximumValue)
            : this(constrainedLink, minimumValue, maximumValue, 0)
        {
        }

        private CovarianceSeparationConstraint(IServiceProvider constrainedLink,
            Double? minimumValue, Double? maximumValue, LinkRole end)
        {
            // This value sets where the constraint falls in the evaluation order relative to other
            // constraints.
            EvaluationOrder = 20;  // Completely arbitrary
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = end;

            if (minimumValue != null)
                MinimumValue = minimumValue.Value;
            if (maximumValue != null)
                MaximumValue = maximumValue.Value;

            // The two ends default to the same sigma factor. The properties below can replace it
            // with any Scalar, including a time-varying one.
            m_transmitterSigmas = 2.7954832077026364;
            m_receiverSigmas = 2.7954832077026364;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CovarianceSeparationConstraint"/> class.
        /// </summary>
        /// <param name="existingInstance">An existing <see cref="CovarianceSeparationConstraint"/>
        /// instance to configure this new instance with.</param>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the copy process.</param>
        /// <exception cref="ArgumentNullException"><paramref name="existingInstance"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null"/>.</exception>
        protected CovarianceSeparationConstraint(CovarianceSeparationConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The sigma factors are Scalars, so they are mapped through the copy context like the
            // link, not shared directly. The link end is an enum and is copied by value.
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_transmitterSigmas = context.UpdateReference(existingInstance.m_transmitterSigmas);
            m_receiverSigmas = context.UpdateReference(existingInstance.m_receiverSigmas);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the link that will be constrained.
        /// </summary>
        /// <value>
        /// The link that will be constrained.
        /// </value>
        public IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set { m_constrainedLink = value; }
        }

        /// <summary>
        /// Gets or sets the end of the link that will be constrained.
        /// </summary>
        public LinkRole ConstrainedLinkEnd
        {
            get { return m_constrainedLinkEnd; }
            set { m_constrainedLinkEnd = value; }
        }

        /// <summary>
        /// Gets or sets the scalar factor for the link transmitter position covariance ellipsoid.
        /// </summary>
        /// <value>
        /// The scalar: for 1 sigma, use 1.0; for 3 sigma use 3.0...
        /// </value>
        public Scalar TransmitterSigmaFactor
        {
            get { return m_transmitterSigmas; }
            set { m_transmitterSigmas = value; }
        }

        /// <summary>
        /// Gets or sets the scalar factor for the link receiver position covariance ellipsoid.
        /// </summary>
        /// <value>
        /// The scalar: for 1 sigma, use 1.0; for 3 sigma use 3.0...
        /// </value>
        public Scalar ReceiverSigmaFactor
        {
            get { return m_receiverSigmas; }
            set { m_receiverSigmas = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <param name="context">
        /// The <see cref="CopyContext"/> instance controlling the copy process.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null"/>.</exception>
        public override object Clone(CopyContext context)
        {
            return new CovarianceSeparationConstraint(this, context);
        }

        #endregion

        #region Internal and Private Members

        /// <summary>
        /// Computes the hash code used to compare two objects for equivalent definitions.
        /// </summary>
        protected override int ComputeCurrentDefinitionHashCodeForMinimumMaximumAccessConstraintDerivedObject()
        {
            // The sigma factors are not in this hash, though CheckForSameDefinition compares them.
            // Constraints that differ only in sigma factors hash alike yet compare unequal, which
            // the hash/equality contract allows.
            return HashCode.Combine(TypeHashCode, DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                ((int)m_constrainedLinkEnd).GetHashCode(), IsMinimumEnabled ? MinimumValue.GetHashCode() : 0,
                IsMaximumEnabled ? MaximumValue.GetHashCode() : 0);
        }

        /// <summary>
        /// Performs the enumerating with respect to a specified dependency enumerator.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator instance to enumerate dependencies to.</param>
        protected override void EnumerateDependenciesOfMinimumMaximumAccessConstraintDerivedObject(
            DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.EnumerateAnyObject(m_transmitterSigmas);
            enumerator.EnumerateAnyObject(m_receiverSigmas);
        }

        /// <summary>
        /// Returns the smallest of the three components, here the shortest semi-axis of an
        /// ellipsoid size.
        /// </summary>
        private static double MinimumComponent(Cartesian cart)
        {
            return Math.Min(cart.X, Math.Min(cart.Y, cart.Z));
        }

        /// <summary>
        /// Returns the largest of the three components, here the longest semi-axis of an ellipsoid
        /// size.
        /// </summary>
        private static double MaximumComponent(Cartesian cart)
        {
            return Math.Max(cart.X, Math.Max(cart.Y, cart.Z));
        }

        /// <summary>
        /// Builds a delegate that can be evaluated at future times to determine the covariance-based distance
        /// between two points.
        /// </summary>
        /// <param name="builder">A builder that can be used to construct and register any delegates needed to determine
        /// whether links are available at certain times.
        /// </param>
        /// <param name="group">Class that instances created by this evaluator will belong to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="builder"/> is null.</exception>
        /// <exception cref="PropertyInvalidException">MaximumValue is less than MinimumValue.</exception>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            // Find out locations of the constrained link and its transmitter and receiver,
            // and also the vector between them
            ILinkService transmitterReceiverLink = m_constrainedLink.GetService(typeof(ILinkService)) as ILinkService;

            if (transmitterReceiverLink == null)
            {
                throw new ServiceNotAvailableException(
                    PlatformsLocalization.ConstrainedLinkIsNotILinkService,
                    typeof(ILinkService), ConstrainedLink);
            }

            #region Transmitter Values
            // Handle the transmitter
            ScalarEvaluator transScalarEval = m_transmitterSigmas.GetEvaluator(group);
            ILocationPointCovarianceService transmitterLoc =
                transmitterReceiverLink.Transmitter.GetService(typeof(ILocationPointCovarianceService)) as
                ILocationPointCovarianceService;

            // Create covariances based on present values
            MotionEvaluator<Cartesian> xyzSigmasTrans = null;
            if (transmitterLoc != null)
            {
                xyzSigmasTrans = transmitterLoc.LocationPointCovariance.GetStandardDeviationEvaluator(group);
            }

            // If we have a covariance derived from position, that is used.  If the covariance scalar
            // evaluator value is zero, or if the position is available and is constant at zero, then
            // the user has not assigned a position.
            bool transmitterPositionAvailable = transmitterLoc != null &&
                ((transScalarEval.IsTimeVarying || transScalarEval.Evaluate(TimeConstants.J2000) != 0.0) &&
                 (xyzSigmasTrans != null && (xyzSigmasTrans.IsTimeVarying ||
                     xyzSigmasTrans.Evaluate(TimeConstants.J2000) != Cartesian.Zero)));
            // These evaluators were created only to probe for zero values; forgetting them keeps
            // the group from treating them as dependencies of the evaluators built below.
            group.ForgetDependency(transScalarEval);
            if (xyzSigmasTrans != null)
            {
                group.ForgetDependency(xyzSigmasTrans);
            }

            DynamicCovariance3By3 transmitterCovar;
            if (transmitterPositionAvailable)
            {
                transmitterCovar = transmitterLoc.LocationPointCovariance;
            }
            else
            {
                // A zero covariance stands in for a missing one. Its ellipsoid sizes are zero, so
                // the separation code treats this end as certain and measures from its center
                // point.
                transmitterCovar = new ConstantCovariance3By3(Cartesian.Zero, Axes.Root);
            }

            #endregion

            #region Receiver Values

            // Handle the receiver
            ScalarEvaluator receiverScalarEval = m_receiverSigmas.GetEvaluator(group);
            ILocationPointCovarianceService receiverLoc =
                transmitterReceiverLink.Receiver.GetService(typeof(ILocationPointCovarianceService)) as
                ILocationPointCovarianceService;

            // Create covariances based on present values
            MotionEvaluator<Cartesian> xyzSigmasRecv = null;
            if (receiverLoc != null)
            {
                xyzSigmasRecv = receiverLoc.LocationPointCovariance.GetStandardDeviationEvaluator(group);
            }

            // If we have a covariance derived from position, that is used.  If the covariance scalar
            // evaluator value is zero, or if the position is available and is constant at zero, then
            // the user has not assigned a position.
            bool receiverPositionAvailable =
                receiverLoc != null && ((receiverScalarEval.IsTimeVarying || receiverScalarEval.Evaluate(TimeConstants.J2000) != 0.0) &&
                    (xyzSigmasRecv != null && (xyzSigmasRecv.IsTimeVarying || 
                    xyzSigmasRecv.Evaluate(TimeConstants.J2000) != Cartesian.Zero)));
            // These evaluators were created only to probe for zero values; forgetting them keeps
            // the group from treating them as dependencies of the evaluators built below.
            group.ForgetDependency(receiverScalarEval);
            if (xyzSigmasRecv != null)
            {
                group.ForgetDependency(xyzSigmasRecv);
            }

            DynamicCovariance3By3 receiverCovar;
            if (receiverPositionAvailable)
            {
                receiverCovar = receiverLoc.LocationPointCovariance;
            }
            else
            {
                // A zero covariance stands in for a missing one. Its ellipsoid sizes are zero, so
                // the separation code treats this end as certain and measures from its center
                // point.
                receiverCovar = new ConstantCovariance3By3(Cartesian.Zero, Axes.Root);
            }

            #endregion

            EllipsoidSeparationPoints minimumPoints = new EllipsoidSeparationPoints();
            // Transmitter and receiver must both offer ILocationPointService; the as-cast yields
            // null otherwise and the LocationPoint access then throws NullReferenceException
            // rather than a descriptive exception.
            minimumPoints.FirstCenterPoint =
                (transmitterReceiverLink.Transmitter.GetService(typeof(ILocationPointService))
                as ILocationPointService).LocationPoint;
            minimumPoints.SecondCenterPoint =
                (transmitterReceiverLink.Receiver.GetService(typeof(ILocationPointService))
                as ILocationPointService).LocationPoint;
            minimumPoints.FirstCovariance = transmitterCovar;
            minimumPoints.SecondCovariance = receiverCovar;
            minimumPoints.FirstSigmaFactor = m_transmitterSigmas;
            minimumPoints.SecondSigmaFactor = m_receiverSigmas;
            Point minPoint1, minPoint2;
            minimumPoints.GetSurfacePoints(out minPoint1, out minPoint2);
            Vector transmitterToReceiverDisplacement = transmitterReceiverLink.GetReceiverDisplacementRelativeToTransmitter();
            Scalar transmitterToReceiverDistance = new EllipsoidToEllipsoidScalar(transmitterToReceiverDisplacement,
                transmitterCovar, m_transmitterSigmas, receiverCovar, m_receiverSigmas);
            // The ordering check runs only when both limits are enabled, so a disabled limit may
            // hold any value.
            if (IsMaximumEnabled && IsMinimumEnabled && MaximumValue < MinimumValue)
                 throw new PropertyInvalidException("MaximumValue", PlatformsLocalization.MaximumCannotBeLessThanMinimum);
            EllipsoidSizeDefinition transmitterEllipSize = new EllipsoidSizeDefinition(transmitterCovar,
                m_transmitterSigmas);
            EllipsoidSizeDefinition receiverEllipSize = new EllipsoidSizeDefinition(receiverCovar,
                m_receiverSigmas);
            TimeSamplingRange timeSampling = new TimeSamplingRange();
            timeSampling.MaximumRange = MaximumValue;
            timeSampling.MinimumRange = MinimumValue;
            // One tolerance serves both bounds, so the tighter of the two is used.
            timeSampling.RangeTolerance = Math.Min(MinimumTolerance, MaximumTolerance);

             // Each enabled limit registers two constraint functions: a coarse center-distance
             // check that uses the ellipsoid semi-axes, then the exact ellipsoid-to-ellipsoid
             // distance.
             if (IsMinimumEnabled)
            {
                // Only a limit that is enabled is validated; a negative minimum is rejected only
                // while the minimum is in use.
                if (MinimumValue < 0)
                    throw new PropertyInvalidException("MinimumValue", PlatformsLocalization.MinimumCannotBeLessThanZero);
                // timeSampling is a single shared object whose DisplacementVector is set again
                // before each CreateEvaluator call. Each evaluator therefore relies on the value
                // set just before its own creation.
                timeSampling.DisplacementVector = transmitterToReceiverDisplacement;
                AccessConstraintEvaluator TransReceiverMinEval = group.CreateEvaluator<AccessConstraintEvaluator, bool,
                    Vector, EllipsoidSizeDefinition, EllipsoidSizeDefinition, TimeSamplingRange>(
                    CreateBestCaseEvaluator, true, transmitterToReceiverDisplacement, transmitterEllipSize, receiverEllipSize, timeSampling);
                builder.AddConstraintFunction(TransReceiverMinEval);
                // The sampler for the exact check follows the displacement between the ellipsoid
                // surface points, not the center-to-center displacement.
                timeSampling.DisplacementVector = new VectorTrueDisplacement(minPoint1, minPoint2);
                AccessConstraintEvaluator transReceiverMinSepEval =
                    group.CreateEvaluator<AccessConstraintEvaluator, bool, Scalar, TimeSamplingRange>(
                    CreateRealEvaluator, true, transmitterToReceiverDistance, timeSampling);
                builder.AddConstraintFunction(transReceiverMinSepEval);
            }

            if (IsMaximumEnabled)
            {
                // timeSampling is reset to the center displacement because the minimum branch may
                // have left it set to the surface-point displacement.
                timeSampling.DisplacementVector = transmitterToReceiverDisplacement;
                AccessConstraintEvaluator TransReceiverMaxEval = group.CreateEvaluator<AccessConstraintEvaluator, bool,
                    Vector, EllipsoidSizeDefinition, EllipsoidSizeDefinition, TimeSamplingRange>(
                    CreateBestCaseEvaluator, false, transmitterToReceiverDisplacement, transmitterEllipSize, receiverEllipSize, timeSampling);
                builder.AddConstraintFunction(TransReceiverMaxEval);
                timeSampling.DisplacementVector = new VectorTrueDisplacement(minPoint1, minPoint2);
                AccessConstraintEvaluator transReceiverMaxSepEval =
                    group.CreateEvaluator<AccessConstraintEvaluator, bool, Scalar, TimeSamplingRange>(
                    CreateRealEvaluator, false, transmitterToReceiverDistance, timeSampling);
                builder.AddConstraintFunction(transReceiverMaxSepEval);
            }
        }

        /// <summary>
        /// Creates the evaluator this constraint uses.
        /// </summary>
        /// <param name="group">The evaluator group this evaluator must be created in.</param>
        /// <param name="isMin">Flag indicating if the evaluator ensures strict inequality.</param>
        /// <param name="displacement">The center to center displacement.</param>
        /// <param name="size1">The position sigma factors for the covariance of the first body.</param>
        /// <param name="size2">The position sigma factors for the covariance of the second body.</param>
        /// <param name="timeSampling">The time sampling routine for the link search.</param>
        /// <returns>The evaluator to evaluate this constraint.</returns>
        private AccessConstraintEvaluator CreateBestCaseEvaluator(EvaluatorGroup group, bool isMin,
            Vector displacement, EllipsoidSizeDefinition size1, EllipsoidSizeDefinition size2, 
            TimeSamplingRange timeSampling)
        {
            Evaluator<JulianDate> sampling = null;
            // The sampling evaluator is created only when the constraint asks for function
            // sampling suggestions; otherwise it stays null and sample suggestions return the
            // input date unchanged.
            if (Sampling.UseFunctionSamplingSuggestion) sampling = timeSampling.GetEvaluator(group); 
            // The displacement is reduced to its magnitude, the distance between centers, before
            // the semi-axis adjustment is applied.
            Scalar maxDist = new VectorMagnitude(displacement);
            return new BestCaseEvaluator(group, this, isMin, maxDist.GetEvaluator(group),
                size1.GetEvaluator(group), size2.GetEvaluator(group), sampling);
        }

        /// <summary>
        /// Creates the evaluator this constraint uses.
        /// </summary>
        /// <param name="group">The evaluator group this evaluator must be created in.</param>
        /// <param name="isMin">Flag indicating if the evaluator ensures strict inequality.</param>
        /// <param name="range">The <see cref="Scalar"/> object for the range.</param>
        /// <param name="timeSampling">The time sampling routine for the link search.</param>
        /// <returns>The evaluator to evaluate this constraint.</returns>
        private AccessConstraintEvaluator CreateRealEvaluator(EvaluatorGroup group, bool isMin,
            Scalar range, TimeSamplingRange timeSampling)
        {
            ScalarEvaluator relDistance = range.GetEvaluator(group);
            Evaluator<JulianDate> sampling = null;
            // The sampling evaluator is created only when the constraint asks for function
            // sampling suggestions; otherwise it stays null.
            if (Sampling.UseFunctionSamplingSuggestion) sampling = timeSampling.GetEvaluator(group);
            return new EllipsoidRangeEvaluator(group, this, isMin, relDistance, sampling);
        }

        /// <summary>
        /// Checks for same definition.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        protected override bool CheckForSameDefinition(MinimumMaximumAccessConstraint other)
        {
            CovarianceSeparationConstraint otherConstraint = other as CovarianceSeparationConstraint;
            return otherConstraint != null &&
                   DefinitionalObject.AreSameDefinition(m_constrainedLink, otherConstraint.m_constrainedLink) &&
                   DefinitionalObject.AreSameDefinition(m_transmitterSigmas, otherConstraint.m_transmitterSigmas) &&
                   DefinitionalObject.AreSameDefinition(m_receiverSigmas, otherConstraint.m_receiverSigmas);
        }
        #endregion

        #region Evaluators

        /// <summary>
        /// Computes the constraint value using the range to the ellipsoid along the displacement path.
        /// </summary>
        private sealed class EllipsoidRangeEvaluator : MinMaxThresholdEvaluator
        {
            private ScalarEvaluator m_evaluator;
            private Evaluator<JulianDate> m_sampling;

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe.
            /// </summary>
            /// <value>
            /// This property is <see langword="true"/> if and only if this instance is thread safe; 
            /// otherwise, <see langword="false"/>.
            /// </value>
            public override bool IsThreadSafe
            {
                get { return m_evaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe); }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is time varying.
            /// </summary>
            /// <value>
            /// This property is <see langword="true"/> if and only if this instance is time varying; 
            /// otherwise, <see langword="false"/>.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return m_evaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying); }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="EllipsoidRangeEvaluator"/> class.
            /// </summary>
            /// <param name="group">The group that will control the lifetime of the new evaluator.</param>
            /// <param name="constraint">The constraint to evaluate.</param>
            /// <param name="isMinimum">Whether this is a minimum constraint evaluator.</param>
            /// <param name="distanceEval">The distance these bodies are separated along the path.</param>
            /// <param name="timeSampling">The time sampling routine.</param>
            public EllipsoidRangeEvaluator(EvaluatorGroup group, CovarianceSeparationConstraint constraint,
                bool isMinimum, ScalarEvaluator distanceEval, Evaluator<JulianDate> timeSampling)
                : base(constraint, isMinimum)
            {
                m_evaluator = distanceEval;

                // The sampler is kept only under the same setting that made the factory create it,
                // so m_sampling may be null and every use of it checks.
                if (constraint.Sampling.UseFunctionSamplingSuggestion) m_sampling = timeSampling;
            }

            private EllipsoidRangeEvaluator(EllipsoidRangeEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_evaluator = existingInstance.m_evaluator;
                m_sampling = existingInstance.m_sampling;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the references to other objects using this instance with
            /// current references needed for the clone context being used.
            /// </summary>
            /// <param name="context">The context controlling the clone operation.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_evaluator = context.UpdateReference(m_evaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }
            #region Evaluators

            /// <summary>
            /// Gets the value of this evaluator at the specified date.
            /// </summary>
            /// <param name="date">The date of interest.</param>
            /// <param name="order">The order of derivatives to find.</param>
            /// <returns>Returns the evaluated value.</returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Only the value is returned, with no derivatives, whatever order is requested.
                var values = new Double[1];
                values[0] = Evaluate(date);
                return new Motion<double>(values);
            }

            /// <summary>
            /// Gets the constraint value for the model at the specified date.
            /// </summary>
            /// <param name="x">The date the function should be evaluated on.</param>
            /// <returns>Returns the evaluated value.</returns>
            public override double Evaluate(JulianDate x)
            {
                // Get the distance along the displacement path between the ellipsoids.
                double value = m_evaluator.Evaluate(x);

                return GetConstraintValueFromFunctionValue(value);
            }

            /// <summary>
            /// Gets the next sample suggestion from an input date, taking into 
            /// account the minimum and maximum values of the constraint.
            /// </summary>
            /// <param name="x">The date of interest.</param>
            /// <returns>The next suggested sample time.</returns>
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // Without an available sampler, the input date is returned, which leaves the next
                // sample to the caller's own stepping.
                return (m_sampling != null && m_sampling.IsAvailable(x)) ? m_sampling.Evaluate(x) : x;
            }

            /// <summary>
            /// Gets the availability intervals for the evaluator.
            /// </summary>
            /// <param name="consideredIntervals">The Intervals to consider.</param>
            /// <returns>The Time Intervals for the evaluator.</returns>
            /// <remarks>
            /// The results are always a subset of the <paramref name="consideredIntervals"/> paramater and are used to
            /// narrow down it's extents.  The filtering process may result in a result that is the same as the 
            /// <paramref name="consideredIntervals"/> or a subset of that parameter.
            /// </remarks>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
            }

            /// <summary>
            /// Determines whether this instance is available the specified date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>
            ///   <c>true</c> if this instance is available the specified date; otherwise, <c>false</c>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_evaluator.IsAvailable(date);
            }

            /// <summary>
            /// Creates a deep copy of this instance.
            /// </summary>
            /// <param name="context">
            /// The <see cref="CopyContext"/> instance controlling the copy process.
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="context"/> is <see langword="null"/>.
            /// </exception>
            /// <returns>A new copy of this instance and all objects it refers to.</returns>
            public override object Clone(CopyContext context)
            {
                return new EllipsoidRangeEvaluator(this, context);
            }
            #endregion

            #region IDisposable

            /// <summary>
            /// Disposes any managed resources referred to by this instance.
            /// </summary>
            /// <param name="disposing">
            /// Set to <see langword="true"/> by the Dispose() method; otherwise,
            /// this will be <see langword="false"/>.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_evaluator.Dispose();
                    if (m_sampling != null) m_sampling.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// A coarse bound check that adds the ellipsoid semi-axes to the center distance, rather
        /// than computing the exact ellipsoid-to-ellipsoid distance.
        /// </summary>
        private sealed class BestCaseEvaluator : MinMaxThresholdEvaluator
        {
            private ScalarEvaluator m_displacementEvaluator;
            private MotionEvaluator<Cartesian> m_size1Eval;
            private MotionEvaluator<Cartesian> m_size2Eval;
            private Evaluator<JulianDate> m_sampling;
            private bool m_isMinimum;

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe.
            /// </summary>
            /// <value>
            /// This property is <see langword="true"/> if and only if this instance is thread safe; 
            /// otherwise, <see langword="false"/>.
            /// </value>
            public override bool IsThreadSafe
            {
                get 
                { 
                    return m_displacementEvaluator.IsThreadSafe && (m_sampling == null || m_sampling.IsThreadSafe) &&
                        m_size1Eval.IsThreadSafe && m_size2Eval.IsThreadSafe;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is time varying.
            /// </summary>
            /// <value>
            /// This property is <see langword="true"/> if and only if this instance is time varying; 
            /// otherwise, <see langword="false"/>.
            /// </value>
            public override bool IsTimeVarying
            {
                get 
                { 
                    return m_displacementEvaluator.IsTimeVarying || (m_sampling != null && m_sampling.IsTimeVarying) ||
                        m_size1Eval.IsTimeVarying || m_size2Eval.IsTimeVarying;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="BestCaseEvaluator"/> class.
            /// </summary>
            /// <param name="group">The group that will control the lifetime of the new evaluator.</param>
            /// <param name="constraint">The constraint to evaluate.</param>
            /// <param name="isMinimum">Whether this is a minimum constraint evaluator.</param>
            /// <param name="distanceEval">The distance these bodies are separated along the path.</param>
            /// <param name="ellip1Axes">The covariance ellipsoid for the center of the first body.</param>
            /// <param name="ellip2Axes">The covariance ellipsoid for the center of the second body.</param>
            /// <param name="timeSampling">The time sampling routine.</param>
            public BestCaseEvaluator(EvaluatorGroup group, CovarianceSeparationConstraint constraint,
                bool isMinimum, ScalarEvaluator distanceEval,
                MotionEvaluator<Cartesian> ellip1Axes,
                MotionEvaluator<Cartesian> ellip2Axes,
                Evaluator<JulianDate> timeSampling)
                : base(constraint, isMinimum)
            {
                m_displacementEvaluator = distanceEval;
                m_size1Eval = ellip1Axes;
                m_size2Eval = ellip2Axes;
                m_isMinimum = isMinimum;

                if (constraint.Sampling.UseFunctionSamplingSuggestion) m_sampling = timeSampling;
            }

            private BestCaseEvaluator(BestCaseEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_displacementEvaluator = existingInstance.m_displacementEvaluator;
                m_sampling = existingInstance.m_sampling;
                m_size1Eval = existingInstance.m_size1Eval;
                m_size2Eval = existingInstance.m_size2Eval;
                m_isMinimum = existingInstance.m_isMinimum;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the references to other objects using this instance with
            /// current references needed for the clone context being used.
            /// </summary>
            /// <param name="context">The context controlling the clone operation.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_displacementEvaluator = context.UpdateReference(m_displacementEvaluator);
                m_sampling = context.UpdateReference(m_sampling);
                m_size1Eval = context.UpdateReference(m_size1Eval);
                m_size2Eval = context.UpdateReference(m_size2Eval);
            }

            #region Evaluators
            /// <summary>
            /// Gets the value of this evaluator at the specified date.
            /// </summary>
            /// <param name="date">The date of interest.</param>
            /// <param name="order">The order of derivatives to find.</param>
            /// <returns>Returns the evaluated value.</returns>
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // Only the value is returned, with no derivatives, whatever order is requested.
                var values = new Double[1];
                values[0] = Evaluate(date);
                return new Motion<double>(values);
            }

            /// <summary>
            /// Gets the constraint value for the model at the specified date.
            /// </summary>
            /// <param name="x">The date the function should be evaluated on.</param>
            /// <returns>Returns the evaluated value.</returns>
            public override double Evaluate(JulianDate x)
            {
                // Get the distance along the displacement path between the ellipsoids.
                double value = m_displacementEvaluator.Evaluate(x);

                // Sizes are radii, so we have to figure out what separation along the displacement that
                // this could imply.
                Cartesian size1 = m_size1Eval.Evaluate(x);
                Cartesian size2 = m_size2Eval.Evaluate(x);
                if (m_isMinimum)
                {
                    // For a minimum limit the smallest semi-axis of each ellipsoid is subtracted.
                    // Sizes (1,2,3) and (4,5,6) at a center distance of 100 give 100 - (1+4) = 95,
                    // the largest separation the two ellipsoids could leave, so this pre-check
                    // fails only when every orientation would violate the minimum.
                    value -= (MinimumComponent(size1) + MinimumComponent(size2));
                }
                else
                {
                    // For a maximum limit the largest semi-axis of each is subtracted. With the
                    // same sizes, 100 - (3+6) = 91 is the smallest possible separation, so this
                    // pre-check fails only when no orientation could meet the maximum.
                    value -= (MaximumComponent(size1) + MaximumComponent(size2));
                }

                return GetConstraintValueFromFunctionValue(value);
            }

            /// <summary>
            /// Gets the next sample suggestion from an input date, taking into 
            /// account the minimum and maximum values of the constraint.
            /// </summary>
            /// <param name="x">The date of interest.</param>
            /// <returns>The next suggested sample time.</returns>
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                return (m_sampling != null && m_sampling.IsAvailable(x)) ? m_sampling.Evaluate(x) : x;
            }

            /// <summary>
            /// Gets the availability intervals for the evaluator.
            /// </summary>
            /// <param name="consideredIntervals">The Intervals to consider.</param>
            /// <returns>The Time Intervals for the evaluator.</returns>
            /// <remarks>
            /// The results are always a subset of the <paramref name="consideredIntervals"/> paramater and are used to
            /// narrow down it's extents.  The filtering process may result in a result that is the same as the 
            /// <paramref name="consideredIntervals"/> or a subset of that parameter.
            /// </remarks>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability is the intersection of the distance and both size evaluators, each
                // narrowing the intervals in turn.
                return m_displacementEvaluator.GetAvailabilityIntervals(m_size1Eval.GetAvailabilityIntervals(
                    m_size2Eval.GetAvailabilityIntervals(consideredIntervals)));
            }

            /// <summary>
            /// Determines whether this instance is available the specified date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>
            ///   <c>true</c> if this instance is available the specified date; otherwise, <c>false</c>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return m_displacementEvaluator.IsAvailable(date) && m_size1Eval.IsAvailable(date) && m_size2Eval.IsAvailable(date);
            }

            /// <summary>
            /// Creates a deep copy of this instance.
            /// </summary>
            /// <param name="context">
            /// The <see cref="CopyContext"/> instance controlling the copy process.
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="context"/> is <see langword="null"/>.
            /// </exception>
            /// <returns>A new copy of this instance and all objects it refers to.</returns>
            public override object Clone(CopyContext context)
            {
                return new BestCaseEvaluator(this, context);
            }
            #endregion

            #region IDisposable

            /// <summary>
            /// Disposes any managed resources referred to by this instance.
            /// </summary>
            /// <param name="disposing">
            /// Set to <see langword="true"/> by the Dispose() method; otherwise,
            /// this will be <see langword="false"/>.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_displacementEvaluator.Dispose();
                    m_size1Eval.Dispose();
                    m_size2Eval.Dispose();
                    if (m_sampling != null) m_sampling.Dispose();
                }
            }
            #endregion
        }

        #endregion

        #region Private Evaluator Classes

        /// <summary>
        /// A Scalar whose value is the separation distance between two scaled covariance ellipsoids
        /// whose centers are joined by the given vector.
        /// </summary>
        private class EllipsoidToEllipsoidScalar : Scalar
        {
            #region Properties and Fields
            private DynamicCovariance3By3 m_covariance1;
            private DynamicCovariance3By3 m_covariance2;
            private Vector m_oneToTwo;
            private Scalar m_factor1;
            private Scalar m_factor2;

            /// <summary>
            /// Gets or sets the vector from the center of body One to the center of body Two.
            /// </summary>
            public Vector CenterOneToCenterTwo
            {
                get { return m_oneToTwo; }
                set { m_oneToTwo = value; }
            }

            /// <summary>
            /// Gets or sets the first body covariance.
            /// </summary>
            public DynamicCovariance3By3 CovarianceOne
            {
                get { return m_covariance1; }
                set { m_covariance1 = value; }
            }

            /// <summary>
            /// Gets or sets the second body covariance.
            /// </summary>
            public DynamicCovariance3By3 CovarianceTwo
            {
                get { return m_covariance2; }
                set { m_covariance2 = value; }
            }

            /// <summary>
            /// Gets or sets the scalar factor for object One.
            /// </summary>
            public Scalar ScaleFactorOne
            {
                get { return m_factor1; }
                set { m_factor1 = value; }
            }

            /// <summary>
            /// Gets or sets the scalar factor for object Two.
            /// </summary>
            public Scalar ScaleFactorTwo
            {
                get { return m_factor2; }
                set { m_factor2 = value; }
            }
            #endregion

            #region Constructors
            #region Default

            /// <summary>
            /// Initializes a new instance of the <see cref="EllipsoidToEllipsoidScalar"/> class.
            /// </summary>
            public EllipsoidToEllipsoidScalar()
            {
            }
            #endregion

            #region Values
            /// <summary>
            /// Initializes a new instance of the <see cref="EllipsoidToEllipsoidScalar"/> class.
            /// </summary>
            /// <param name="centerOneToCenterTwo">The center to center vector from one to two, 
            /// in the root axes.</param>
            /// <param name="covarianceOne">The covariance for the first ellipsoid.</param>
            /// <param name="scaleFactorOne">The scale factor for the first ellipsoid.</param>
            /// <param name="covarianceTwo">The covariance for the second ellipsoid.</param>
            /// <param name="scaleFactorTwo">The scale factor for the second ellipsoid.</param>
            public EllipsoidToEllipsoidScalar(Vector centerOneToCenterTwo, DynamicCovariance3By3 covarianceOne,
                Scalar scaleFactorOne, DynamicCovariance3By3 covarianceTwo, Scalar scaleFactorTwo)
            {
                m_oneToTwo = centerOneToCenterTwo;
                m_covariance1 = covarianceOne;
                m_covariance2 = covarianceTwo;
                m_factor1 = scaleFactorOne;
                m_factor2 = scaleFactorTwo;
            }
            #endregion

            #region Copy
            private EllipsoidToEllipsoidScalar(EllipsoidToEllipsoidScalar existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_covariance1 = context.UpdateReference(existingInstance.m_covariance1);
                m_covariance2 = context.UpdateReference(existingInstance.m_covariance2);
                m_oneToTwo = context.UpdateReference(existingInstance.m_oneToTwo);
                m_factor1 = context.UpdateReference(existingInstance.m_factor1);
                m_factor2 = context.UpdateReference(existingInstance.m_factor2);
            }
            #endregion
            #endregion

            /// <summary>
            /// Called when the hash code requires update.
            /// </summary>
            /// <returns></returns>
            protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
            {
                return HashCode.Combine(DefinitionalObject.GetDefinitionHashCode(m_covariance1),
                            DefinitionalObject.GetDefinitionHashCode(m_covariance2),
                            DefinitionalObject.GetDefinitionHashCode(m_oneToTwo),
                            DefinitionalObject.GetDefinitionHashCode(m_factor1),
                            DefinitionalObject.GetDefinitionHashCode(m_factor2));
            }

            #region Clone Support
            /// <summary>
            /// Creates a deep copy of this instance.
            /// </summary>
            /// <param name="context">
            /// The <see cref="CopyContext"/> instance controlling the copy process.
            /// </param>
            /// <exception cref="ArgumentNullException">
            /// <paramref name="context"/> is <see langword="null"/>.
            /// </exception>
            /// <returns>A new copy of this instance and all objects it refers to.</returns>
            public override object Clone(CopyContext context)
            {
                return new EllipsoidToEllipsoidScalar(this, context);
            }

            /// <summary>
            /// Performs the enumerating with respect to a specified dependency enumerator.
            /// </summary>
            /// <param name="enumerator">The dependency enumerator instance to enumerate dependencies to.</param>
            protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
            {
                enumerator.EnumerateAnyObject(m_covariance1);
                enumerator.EnumerateAnyObject(m_covariance2);
                enumerator.EnumerateAnyObject(m_oneToTwo);
                enumerator.EnumerateAnyObject(m_factor1);
                enumerator.EnumerateAnyObject(m_factor2);
            }

            /// <summary>
            /// Checks for same definition.
            /// </summary>
            /// <param name="other">The other.</param>
            /// <returns></returns>
            protected override bool CheckForSameDefinition(Scalar other)
            {
                EllipsoidToEllipsoidScalar otherScalar = other as EllipsoidToEllipsoidScalar;
                return otherScalar != null &&
                    DefinitionalObject.AreSameDefinition(m_oneToTwo, otherScalar.m_oneToTwo) &&
                    DefinitionalObject.AreSameDefinition(m_covariance1, otherScalar.m_covariance1) &&
                    DefinitionalObject.AreSameDefinition(m_covariance2, otherScalar.m_covariance2) &&
                    DefinitionalObject.AreSameDefinition(m_factor1, otherScalar.m_factor1) &&
                    DefinitionalObject.AreSameDefinition(m_factor2, otherScalar.m_factor2);
            }
            #endregion

            #region Scalar Implementation
            /// <summary>
            /// Gets the evaluator.
            /// </summary>
            /// <param name="group">The evaluator group to create the evaluator into.</param>
            /// <returns></returns>
            public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
            {
                return group.CreateEvaluator<ScalarEvaluator>(CreateEvaluator);
            }

            private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
            {
                Axes axes1 = m_covariance1.OrientationAxes;
                Axes axes2 = m_covariance2.OrientationAxes;
                // The displacement is observed in the first covariance axes, and the axes
                // transformation runs from the first to the second. The evaluator's rotation steps
                // rely on this frame convention.
                return new EllipsoidToEllipsoidEvaluator(
                    GeometryTransformer.ObserveVector(m_oneToTwo, axes1),
                    m_covariance1.GetEllipsoidSizeEvaluator(m_factor1, group),
                    m_covariance2.GetEllipsoidSizeEvaluator(m_factor2, group),
                    GeometryTransformer.GetAxesTransformation(axes1, axes2));
            }

            private class EllipsoidToEllipsoidEvaluator : ScalarEvaluator
            {
                #region Properties and Fields
                private VectorEvaluator m_oneToTwoDisplacement;
                private MotionEvaluator<Cartesian> m_ellip1Size;
                private MotionEvaluator<Cartesian> m_ellip2Size;
                private AxesEvaluator m_oneToTwoOrientation;

                /// <summary>
                /// Gets a value indicating whether this instance is time varying.
                /// </summary>
                /// <value>
                /// This property is <see langword="true"/> if and only if this instance is time varying; 
                /// otherwise, <see langword="false"/>.
                /// </value>
                public override bool IsTimeVarying
                {
                    get 
                    { 
                        return m_oneToTwoDisplacement.IsTimeVarying || m_ellip1Size.IsTimeVarying ||
                            m_ellip2Size.IsTimeVarying || m_oneToTwoOrientation.IsTimeVarying;
                    }
                }

                /// <summary>
                /// Gets a value indicating whether this instance is thread safe.
                /// </summary>
                /// <value>
                /// This property is <see langword="true"/> if and only if this instance is thread safe; 
                /// otherwise, <see langword="false"/>.
                /// </value>
                public override bool IsThreadSafe
                {
                    get 
                    { 
                        return m_oneToTwoDisplacement.IsThreadSafe && m_ellip1Size.IsThreadSafe && 
                            m_ellip2Size.IsThreadSafe && m_oneToTwoOrientation.IsThreadSafe;
                    }
                }
                #endregion

                #region Constructor
                /// <summary>
                /// Initializes a new instance of the <see cref="EllipsoidToEllipsoidEvaluator"/> class.
                /// </summary>
                /// <param name="oneToTwoDisplacement">The one to two displacement.</param>
                /// <param name="ellipsoid1Size">Size of the ellipsoid1.</param>
                /// <param name="ellipsoid2Size">Size of the ellipsoid2.</param>
                /// <param name="oneToTwoRotation">The one to two rotation.</param>
                public EllipsoidToEllipsoidEvaluator(
                    VectorEvaluator oneToTwoDisplacement,
                    MotionEvaluator<Cartesian> ellipsoid1Size,
                    MotionEvaluator<Cartesian> ellipsoid2Size,
                    AxesEvaluator oneToTwoRotation)
                {
                    m_oneToTwoDisplacement = oneToTwoDisplacement;
                    m_ellip1Size = ellipsoid1Size;
                    m_ellip2Size = ellipsoid2Size;
                    m_oneToTwoOrientation = oneToTwoRotation;
                }
                #endregion

                #region Copy
                #region Constructors
                private EllipsoidToEllipsoidEvaluator(EllipsoidToEllipsoidEvaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    m_oneToTwoDisplacement = existingInstance.m_oneToTwoDisplacement;
                    m_ellip1Size = existingInstance.m_ellip1Size;
                    m_ellip2Size = existingInstance.m_ellip2Size;
                    m_oneToTwoOrientation = existingInstance.m_oneToTwoOrientation;
                    UpdateEvaluatorReferences(context);
                }
                #endregion
                #endregion

                #region Evaluators
                #region Value Evaluator

                /// <summary>
                /// Evaluates the value represented by this evaluator at the given input date.
                /// </summary>
                /// <param name="date">The date for which to evaluate the value.</param>
                /// <returns>The evaluated value.</returns>
                public override double Evaluate(JulianDate date)
                {
                    // Get the displacement and the ellipsoid sizes.
                    Cartesian oneToTwo = m_oneToTwoDisplacement.Evaluate(date);
                    Cartesian sizeOne = m_ellip1Size.Evaluate(date);
                    Cartesian sizeTwo = m_ellip2Size.Evaluate(date);

                    // A body whose ellipsoid has a zero dimension has no position uncertainty.
                    bool hasValidSigmaOne = PositionUncertain(sizeOne);
                    bool hasValidSigmaTwo = PositionUncertain(sizeTwo);
                    // When neither body has a full-rank ellipsoid the result falls back to the
                    // plain center-to-center distance.
                    if (!hasValidSigmaOne && !hasValidSigmaTwo) return oneToTwo.Magnitude;

                    Ellipsoid ellip;
                    if (!hasValidSigmaTwo)
                    {
                        // Only the first body is uncertain.
                        ellip = new Ellipsoid(sizeOne);
                        // The displacement is already observed in the axes of the first
                        // covariance, so it can be passed to the first ellipsoid without rotation.
                        return ellip.PointSeparationDistance(oneToTwo);
                    }

                    if (!hasValidSigmaOne)
                    {
                        // Only the second body is uncertain.
                        ellip = new Ellipsoid(sizeTwo);

                        Matrix3By3 rot = new Matrix3By3(m_oneToTwoOrientation.Evaluate(date));

                        // The displacement is rotated from the axes of body one to the axes of body two.
                        Cartesian oneToTwoRot = rot * oneToTwo;
                        
                        return ellip.PointSeparationDistance(oneToTwoRot);
                    }

                    // Both ellipsoids are uncertain.
                    Ellipsoid ellip1 = new Ellipsoid(sizeOne);
                    Ellipsoid ellip2 = new Ellipsoid(sizeTwo);

                    // Get the rotation matrix.
                    Matrix3By3 rotation = new Matrix3By3(m_oneToTwoOrientation.Evaluate(date));

                    return ellip1.EllipsoidSeparationDistance(ellip2, oneToTwo, rotation);
                }

                /// <summary>
                /// Gets the value of this evaluator at the specified date.
                /// </summary>
                /// <param name="date">The date of interest.</param>
                /// <param name="order">The order of derivatives to find.</param>
                /// <returns>Returns the evaluated value.</returns>
                public override Motion<double> Evaluate(JulianDate date, int order)
                {
                    // Only the value is returned, with no derivatives, whatever order is
                    // requested.
                    var values = new Double[1];
                    values[0] = Evaluate(date);
                    return new Motion<double>(values);
                }

                private bool PositionUncertain(Cartesian ellipsoidSize)
                {
                    // An ellipsoid with any semi-axis at zero or below is treated as degenerate,
                    // so a body counts as uncertain only if all three sizes are strictly positive.
                    return ellipsoidSize.X > 0.0 && ellipsoidSize.Y > 0.0 && ellipsoidSize.Z > 0.0;
                }
                #endregion
                #endregion
                #region Availability

                /// <summary>
                /// Determines whether this instance is available the specified date.
                /// </summary>
                /// <param name="date">The date.</param>
                /// <returns>
                ///   <c>true</c> if this instance is available the specified date; otherwise, <c>false</c>.
                /// </returns>
                public override bool IsAvailable(JulianDate date)
                {
                    return m_oneToTwoDisplacement.IsAvailable(date) && m_ellip1Size.IsAvailable(date) &&
                        m_ellip2Size.IsAvailable(date) && m_oneToTwoOrientation.IsAvailable(date);
                }

                /// <summary>
                /// Gets the availability intervals for the evaluator.
                /// </summary>
                /// <param name="consideredIntervals">The Intervals to consider.</param>
                /// <returns>The Time Intervals for the evaluator.</returns>
                /// <remarks>
                /// The results are always a subset of the <paramref name="consideredIntervals"/> paramater and are used to
                /// narrow down it's extents.  The filtering process may result in a result that is the same as the 
                /// <paramref name="consideredIntervals"/> or a subset of that parameter.
                /// </remarks>
                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    // Availability is the intersection over all four inputs, including the
                    // orientation evaluator, even though the orientation is read only when the
                    // second body is uncertain.
                    return m_oneToTwoDisplacement.GetAvailabilityIntervals(
                            m_ellip1Size.GetAvailabilityIntervals(
                            m_ellip2Size.GetAvailabilityIntervals(
                            m_oneToTwoOrientation.GetAvailabilityIntervals(consideredIntervals))));
                }

                #endregion
                #region ICloneOperations Implementation

                /// <summary>
                /// Updates the references to other objects using this instance with
                /// current references needed for the clone context being used.
                /// </summary>
                /// <param name="context">The context controlling the clone operation.</param>
                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_oneToTwoDisplacement = context.UpdateReference(m_oneToTwoDisplacement);
                    m_ellip1Size = context.UpdateReference(m_ellip1Size);
                    m_ellip2Size = context.UpdateReference(m_ellip2Size);
                    m_oneToTwoOrientation = context.UpdateReference(m_oneToTwoOrientation);
                }

                /// <summary>
                /// Creates a deep copy of this instance.
                /// </summary>
                /// <param name="context">
                /// The <see cref="CopyContext"/> instance controlling the copy process.
                /// </param>
                /// <exception cref="ArgumentNullException">
                /// <paramref name="context"/> is <see langword="null"/>.
                /// </exception>
                /// <returns>A new copy of this instance and all objects it refers to.</returns>
                public override object Clone(CopyContext context)
                {
                    return new EllipsoidToEllipsoidEvaluator(this, context);
                }

                #endregion
                #region IDisposable
                /// <summary>
                /// Disposes any managed resources referred to by this instance.
                /// </summary>
                /// <param name="disposing">
                /// Set to <see langword="true"/> by the Dispose() method; otherwise,
                /// this will be <see langword="false"/>.
                /// </param>
                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        m_oneToTwoDisplacement.Dispose();
                        m_ellip1Size.Dispose();
                        m_ellip2Size.Dispose();
                        m_oneToTwoOrientation.Dispose();
                    }
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Pairs a covariance with its sigma factor so that the ellipsoid-size evaluator can be
        /// created lazily inside the evaluator group.
        /// </summary>
        private struct EllipsoidSizeDefinition
        {
            public DynamicCovariance3By3 Covariance;
            public Scalar ScaleFactor;

            public EllipsoidSizeDefinition(DynamicCovariance3By3 covariance, Scalar factor)
            { 
                Covariance = covariance;
                ScaleFactor = factor;
            }

            public MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group)
            {
                return Covariance.GetEllipsoidSizeEvaluator(ScaleFactor, group);
            }
        }

        #endregion
    }
}
