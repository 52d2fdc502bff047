using System;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access.Constraints
{
    /// <summary>
    /// Determines when a central body obstructs a link. A partially blocked link may be considered available.
    /// </summary>
    /// <threadsafety>
    /// <para>All instance members of this type are safe for <i>multithreaded</i> operations. However, it is extremely important,
    /// if using multithreading, to consider the details of the Thread Safety Guide
    /// to avoid deadlock conditions where multiple threads are holding multiple locks at the same time.</para>
    /// 
    /// <para>All shared static members of this type are safe for <i>multithreaded</i> operations. (Shared instance members are always thread safe.)</para>
    /// </threadsafety>
    public class CentralBodyObstructionConstraint : AccessConstraint, ILinkConstraint
    {
        #region Private Evaluator Classes
        /// <summary>
        /// Light-time evaluator. One end is held at the query date while the other is evaluated at
        /// the link's offset date. The body-fixed frame is then refined in time so the body is
        /// placed where it stands while the signal is in flight.
        /// </summary>
        private sealed class SpeedOfLightEvaluator : AccessConstraintEvaluator
        {
            private PointEvaluator m_thisInInertial;
            private PointEvaluator m_otherInInertial;
            private ReferenceFrameEvaluator m_inertialToFixed;
            private LinkDelayEvaluator m_lightTravelTime;
            private Ellipsoid m_shape;
            private double m_lightTimeConvergenceTolerance;
            private int m_direction;
            private Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                get
                {
                    return m_thisInInertial.IsThreadSafe && m_otherInInertial.IsThreadSafe &&
                        m_inertialToFixed.IsThreadSafe && m_lightTravelTime.IsThreadSafe &&
                        (m_sampling == null || m_sampling.IsThreadSafe);
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return m_thisInInertial.IsTimeVarying || m_otherInInertial.IsTimeVarying ||
                        m_inertialToFixed.IsTimeVarying || m_lightTravelTime.IsTimeVarying ||
                        (m_sampling != null && m_sampling.IsTimeVarying);
                }
            }

            public SpeedOfLightEvaluator(EvaluatorGroup group, LinkSpeedOfLight link, CentralBodyObstructionConstraint constraint, IServiceProvider timeObserver)
            {
                IServiceProvider neighbor;
                IServiceProvider linkNeighbor;
                // The role of the time-observer end fixes the sign of m_direction and chooses
                // between the reception-time and transmission-time offset. Any observer other than
                // the transmitter is treated as the receiver.
                if (ReferenceEquals(timeObserver, link.Transmitter))
                {
                    neighbor = link.Transmitter;
                    linkNeighbor = link.Receiver;
                    m_direction = 1;
                    m_lightTravelTime = link.GetOffsetToReceptionTimeEvaluator(group);
                }
                else
                {
                    neighbor = link.Receiver;
                    linkNeighbor = link.Transmitter;
                    m_direction = -1;
                    m_lightTravelTime = link.GetOffsetToTransmissionTimeEvaluator(group);
                }

                var neighborInformation = neighbor.GetService(typeof(ILocationPointService)) as ILocationPointService;
                var linkNeighborInformation = linkNeighbor.GetService(typeof(ILocationPointService)) as ILocationPointService;

                if (neighborInformation == null)
                    throw new ServiceNotAvailableException(typeof(ILocationPointService), neighbor);
                if (linkNeighborInformation == null)
                    throw new ServiceNotAvailableException(typeof(ILocationPointService), linkNeighbor);

                ReferenceFrame inertialFrame = link.InertialFrame;
                m_shape = constraint.CentralBody.Shape;

                m_thisInInertial = GeometryTransformer.ObservePoint(neighborInformation.LocationPoint, inertialFrame, group);
                m_otherInInertial = GeometryTransformer.ObservePoint(linkNeighborInformation.LocationPoint, inertialFrame, group);
                m_inertialToFixed = GeometryTransformer.GetReferenceFrameTransformation(inertialFrame, constraint.CentralBody.FixedFrame, group);

                m_lightTimeConvergenceTolerance = link.LightTravelTimeConvergenceTolerance;
                // The group tolerance comes from the constraint. The build step requires it to be
                // positive.
                this.Tolerance = constraint.Tolerance;

                // The suggestion evaluator tracks the relative motion of the far end, seen from
                // the near end, in body-fixed axes. This motion sets how far one sample may step.
                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    Axes axes = constraint.CentralBody.FixedFrame.Axes;
                    var motionEvalAxes = new ReferenceFrame(neighborInformation.LocationPoint, axes);
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(
                        motionEvalAxes,
                        linkNeighborInformation.LocationPoint,
                        AccessConstraintSampling.StandardMaximumMotionPerSample,
                        group);
                }
            }

            /// <summary>
            /// Shared evaluators are copied first and then remapped through the context in
            /// UpdateEvaluatorReferences. Changing the order of these steps would leave references
            /// pointing at the source group.
            /// </summary>
            private SpeedOfLightEvaluator(SpeedOfLightEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_shape = context.UpdateReference(existingInstance.m_shape);
                m_thisInInertial = existingInstance.m_thisInInertial;
                m_otherInInertial = existingInstance.m_otherInInertial;
                m_inertialToFixed = existingInstance.m_inertialToFixed;
                m_lightTimeConvergenceTolerance = existingInstance.m_lightTimeConvergenceTolerance;
                m_lightTravelTime = existingInstance.m_lightTravelTime;
                m_direction = existingInstance.m_direction;
                m_sampling = existingInstance.m_sampling;
                this.UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_thisInInertial = context.UpdateReference(m_thisInInertial);
                m_otherInInertial = context.UpdateReference(m_otherInInertial);
                m_inertialToFixed = context.UpdateReference(m_inertialToFixed);
                m_lightTravelTime = context.UpdateReference(m_lightTravelTime);
                m_sampling = context.UpdateReference(m_sampling);
            }

            public override object Clone(CopyContext context)
            {
                return new SpeedOfLightEvaluator(this, context);
            }

            /// <summary>
            /// Only the value is produced. Derivative orders are ignored, and the Motion holds one
            /// element whatever order is requested.
            /// </summary>
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                double[] p = new double[1];
                p[0] = Evaluate(x);

                return new Motion<double>(p);
            }

            /// <summary>
            /// Evaluates the function at the specified date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>
            /// The evaluated result. If the result cannot be evaluated at the specified date, 
            /// a <see cref="Function{TIndependent,TDependent}"/> SHOULD throw an <see cref="EvaluatorNotAvailableException"/>
            /// and an <see cref="Evaluator{TIndependent}"/> MUST throw an <see cref="EvaluatorNotAvailableException"/>.
            /// </returns>
            /// <multithreadsafety>
            /// This method MUST be <b><i>safe for multithreaded operations.</i></b>
            /// </multithreadsafety>
            public override double Evaluate(JulianDate date)
            {
                // Estimated the light time difference
                var lightTimeDelta = m_lightTravelTime.Evaluate(date);

                // Assume the first point in inertial is the constant
                var firstInIntertial = m_thisInInertial.Evaluate(date);

                // and the second point moves through time
                var secondInIntertial = m_otherInInertial.Evaluate(date.Add(lightTimeDelta));

                // Calculate the light travel correction
                var intialCorrection = (secondInIntertial - firstInIntertial).Magnitude;

                // Determine if we need to do two step convergence or not
                bool convergeLightTime = false;
                // This is the straight-line light time between the two inertial positions.
                // Convergence is attempted only when it exceeds the link's tolerance.
                var lightTime = intialCorrection / Constants.SpeedOfLight;
                var lightTimeSpeed = Constants.SpeedOfLight;
                if (lightTime > m_lightTimeConvergenceTolerance)
                {
                    // we'll need to converge, so calculate the path light speed
                    lightTimeSpeed = intialCorrection / lightTime;
                    if (lightTimeSpeed > 150000000.0)
                    {   // and converge if the path light speed is large enough
                        convergeLightTime = true;
                    }
                }

                // Since the path over which the photons travel isn't straight, we'll account
                // for that.  Coordinate systems where we step in time, then travel using the speed of light and state
                // deconfliction may require it.  In these cases, we'll move the point seen from in
                // fixed space based on the amount of time estimated.
                const double AccuracyThatMattersInMeters = 0.001;
                double accuracy = AccuracyThatMattersInMeters;
                double nearDistance;
                // The first pass evaluates the frame at the query date with a zero offset. Its
                // closest-approach distance seeds the time error that follows.
                double obstruction = AccountForPhotonMotion(firstInIntertial, secondInIntertial, date, 0.0, out nearDistance);
                if (convergeLightTime && nearDistance > accuracy)
                {   // The oscilating error never goes below the AccuracyThatMattersInMeters value, so we
                    //  limit the convergence to the AccuracyThatMattersInMeters value.
                    const double maximumIterationsBeforeConvergenceTest = 10;
                    const double numberIterationsBeforeUsingFailsafeTest = 2;

                    // convert the nearest distance to time
                    var err = nearDistance / lightTimeSpeed;
                    double oldErr = err;
                    // Seeded at twice the first error so the divergence test cannot trip before
                    // the first update.
                    double previousErr = 2.0 * oldErr;
                    double prevNear;
                    int i;
                    // The loop runs at most 10 passes. It stops once successive time errors differ
                    // by no more than the light-time tolerance.
                    for (i = 0; i < maximumIterationsBeforeConvergenceTest && oldErr > m_lightTimeConvergenceTolerance; ++i)
                    {
                        // handle failsafe
                        previousErr = oldErr;
                        prevNear = err;

                        // evaluate and converge
                        obstruction = AccountForPhotonMotion(firstInIntertial, secondInIntertial, date, m_direction * err, out nearDistance);
                        err = nearDistance / lightTimeSpeed;
                        oldErr = Math.Abs(prevNear - err);

                        // if the error isn't converging, then stop
                        if (i >= numberIterationsBeforeUsingFailsafeTest && oldErr > previousErr)
                            break;
                    }    // iteration
                }

                return obstruction;
            }

            /// <summary>
            /// Gets the next sample hint from a specified time.  Hints ARE considered availability and must be
            /// defined in all intervals and the collection evalute to false outside of the intervals.
            /// </summary>
            /// <remarks>
            /// If the evaluator can't provide a hint about
            /// the next date to use for sampling, it returns the provide date, x, back
            /// to the caller to indicate that it cannot provide an appropriate date.
            /// </remarks>
            /// <param name="x">Hint from the given date to start the next sample review.</param>
            /// <returns>The next sample hint from a specified time.  Hints ARE considered availability and must be
            /// defined in all intervals and the collection evalute to false outside of the intervals.</returns>
            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                // If no suggestion evaluator exists or it is unavailable, x itself is returned,
                // which signals that no hint is available.
                if (m_sampling != null && m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);
                return x;
            }

            /// <summary>
            /// Gets the intervals in which this evaluator defines some value.
            /// </summary>
            /// <param name="consideredIntervals">The intervals considered for defining some value.</param>
            /// <returns>The intervals in which this evaluator defines some value.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability is the intersection of all four inputs, each checked only at the
                // query date. The shifted dates used inside Evaluate are not checked here.
                return m_inertialToFixed.GetAvailabilityIntervals(consideredIntervals)
                    .Intersect(m_lightTravelTime.GetAvailabilityIntervals(consideredIntervals)
                        .Intersect(m_thisInInertial.GetAvailabilityIntervals(consideredIntervals)
                            .Intersect(m_otherInInertial.GetAvailabilityIntervals(consideredIntervals))));
            }

            ///<summary>
            /// Determines whether an evaluator is available at the given date.
            /// </summary>
            public override bool IsAvailable(JulianDate date)
            {
                return m_thisInInertial.IsAvailable(date) && m_otherInInertial.IsAvailable(date) &&
                    m_inertialToFixed.IsAvailable(date) && m_lightTravelTime.IsAvailable(date);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_thisInInertial != null)
                        m_thisInInertial.Dispose();
                    if (m_otherInInertial != null)
                        m_otherInInertial.Dispose();
                    if (m_inertialToFixed != null)
                        m_inertialToFixed.Dispose();
                    if (m_lightTravelTime != null)
                        m_lightTravelTime.Dispose();
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }

            }

            /// <summary>
            /// Moves both inertial points into the body-fixed frame at the date shifted by offset
            /// seconds, then measures the obstruction there.
            /// </summary>
            private double AccountForPhotonMotion(Cartesian thisInInertial, Cartesian otherInInertial, JulianDate date, double offset, out double nearDistance)
            {
                // Assumes that delta necessary to account for photon motion is negligible, after converging the light time
                var shiftedDate = date.AddSeconds(offset);

                // Move the points into fixed space
                var inertialToFixed = m_inertialToFixed.Evaluate(shiftedDate);
                var thisInFixed = inertialToFixed.Transform(thisInInertial);
                var otherInFixed = inertialToFixed.Transform(otherInInertial);
                var relativePoint = otherInFixed - thisInFixed;

                // Now evaluate the obstruction in that state/time role
                return CentralBodyObstructionConstraint.GetDegreeOfObstruction(thisInFixed, otherInFixed, relativePoint, m_shape, out nearDistance);
            }
        }

        /// <summary>
        /// Evaluator for instantaneous links. Both ends are observed directly in the body-fixed
        /// frame at the same date, and no light-time correction is made.
        /// </summary>
        private sealed class InstantaneousEvaluator : AccessConstraintEvaluator
        {
            private PointEvaluator m_thisInFixedEvaluator;
            private PointEvaluator m_otherInFixedEvaluator;
            private Ellipsoid m_shape;
            Evaluator<JulianDate> m_sampling;

            public override bool IsThreadSafe
            {
                get
                {
                    return m_thisInFixedEvaluator.IsThreadSafe &&
                        m_otherInFixedEvaluator.IsThreadSafe &&
                        (m_sampling == null || m_sampling.IsThreadSafe);
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return m_thisInFixedEvaluator.IsTimeVarying ||
                        m_otherInFixedEvaluator.IsTimeVarying ||
                        (m_sampling != null && m_sampling.IsTimeVarying);
                }
            }

            public InstantaneousEvaluator(EvaluatorGroup group, LinkInstantaneous link, CentralBodyObstructionConstraint constraint)
            {
                this.Tolerance = constraint.Tolerance;
                // For instantaneous links the transmitter is always the first end. The time
                // observer and ConstrainedLinkEnd play no part here.
                IServiceProvider first = link.Transmitter;
                IServiceProvider second = link.Receiver;

                ILocationPointService firstLocation = first.GetService(typeof(ILocationPointService)) as ILocationPointService;
                ILocationPointService secondLocation = second.GetService(typeof(ILocationPointService)) as ILocationPointService;

                if (firstLocation == null)
                    throw new ServiceNotAvailableException(typeof(ILocationPointService), first);
                if (secondLocation == null)
                    throw new ServiceNotAvailableException(typeof(ILocationPointService), second);

                m_thisInFixedEvaluator = GeometryTransformer.ObservePoint(firstLocation.LocationPoint, constraint.CentralBody.FixedFrame, group);
                m_otherInFixedEvaluator = GeometryTransformer.ObservePoint(secondLocation.LocationPoint, constraint.CentralBody.FixedFrame, group);

                m_shape = constraint.CentralBody.Shape;

                if (constraint.Sampling.UseFunctionSamplingSuggestion)
                {
                    Axes axes = constraint.CentralBody.FixedFrame.Axes;
                    var motionEvalAxes = new ReferenceFrame(firstLocation.LocationPoint, axes);
                    m_sampling = AccessConstraintSampling.GetNextStepFromRelativeMotionEvaluator(
                        motionEvalAxes,
                        secondLocation.LocationPoint,
                        AccessConstraintSampling.StandardMaximumMotionPerSample,
                        group);
                }
            }

            private InstantaneousEvaluator(InstantaneousEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_thisInFixedEvaluator = existingInstance.m_thisInFixedEvaluator;
                m_otherInFixedEvaluator = existingInstance.m_otherInFixedEvaluator;
                m_shape = context.UpdateReference(existingInstance.m_shape);
                m_sampling = existingInstance.m_sampling;
                this.UpdateEvaluatorReferences(context);
            }

            #region ITimeFunction<double> Members

            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                double[] p = new double[1];
                p[0] = this.Evaluate(x);

                return new Motion<double>(p);
            }

            #endregion

            #region ITimeFunction<double> Members

            /// <summary>
            /// Evaluates the value of this function for date <paramref name="date"/>.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>
            /// The value of this function for date <paramref name="date"/>.
            /// </returns>
            public override double Evaluate(JulianDate date)
            {
                var thisInFixed = m_thisInFixedEvaluator.Evaluate(date);
                var otherInFixed = m_otherInFixedEvaluator.Evaluate(date);
                var relativePoint = otherInFixed - thisInFixed;

                double nearDistance;
                return CentralBodyObstructionConstraint.GetDegreeOfObstruction(thisInFixed, otherInFixed, relativePoint, m_shape, out nearDistance);
            }

            #endregion
            #region IEvaluator<double> Members

            public override JulianDate GetNextSampleSuggestion(JulianDate x)
            {
                if (m_sampling != null && m_sampling.IsAvailable(x))
                    return m_sampling.Evaluate(x);
                return x;
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_thisInFixedEvaluator = context.UpdateReference(m_thisInFixedEvaluator);
                m_otherInFixedEvaluator = context.UpdateReference(m_otherInFixedEvaluator);
                m_sampling = context.UpdateReference(m_sampling);
            }

            #endregion

            #region IIntervalAvailable Members

            public override bool IsAvailable(JulianDate date)
            {
                return m_thisInFixedEvaluator.IsAvailable(date) && m_otherInFixedEvaluator.IsAvailable(date);
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return m_thisInFixedEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(m_otherInFixedEvaluator.GetAvailabilityIntervals(consideredIntervals));
            }

            #endregion
            #region ICopyable Members

            public override object Clone(CopyContext context)
            {
                return new InstantaneousEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The point evaluators are assumed to be non-null here, unlike the null checks
                    // in the light-time evaluator.
                    m_thisInFixedEvaluator.Dispose();
                    m_otherInFixedEvaluator.Dispose();
                    if (m_sampling != null)
                        m_sampling.Dispose();
                }
            }

            #endregion
        }
        #endregion

        private const int TypeHashCode = -557701159;
        private CentralBody m_centralBody;
        private double m_tolerance;
        private IServiceProvider m_constrainedLink;
        private LinkRole m_constrainedLinkEnd;

        /// <summary>
        /// Gets or sets the central body.
        /// </summary>
        /// <exception cref="ObjectFrozenException">
        /// This instance has already been frozen by a call to <see cref="Definition.FreezeDefinition"/>.
        /// Once an object is frozen, no further modifications are allowed.
        /// </exception>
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
        /// Gets or sets the link across which the constraint is being applied.
        /// </summary>
        /// <exception cref="ObjectFrozenException">
        /// This instance has already been frozen by a call to <see cref="Definition.FreezeDefinition"/>.
        /// Once an object is frozen, no further modifications are allowed.
        /// </exception>
        /// <remarks><para>This constraint determines the obstruction of the two points of the link: Transmitter and Receiver.
        /// Links may be <see cref="LinkInstantaneous">instantaneous</see> or
        /// <see cref="LinkSpeedOfLight">light time delayed</see>.</para>
        /// </remarks>
        public System.IServiceProvider ConstrainedLink
        {
            get { return m_constrainedLink; }
            set
            {
                ThrowIfFrozen();
                m_constrainedLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the link end.
        /// </summary>
        /// <exception cref="ObjectFrozenException">
        /// This instance has already been frozen by a call to <see cref="Definition.FreezeDefinition"/>.
        /// Once an object is frozen, no further modifications are allowed.
        /// </exception>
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
        /// Gets or sets the tolerance.
        /// </summary>
        /// <exception cref="ObjectFrozenException">
        /// This instance has already been frozen by a call to <see cref="Definition.FreezeDefinition"/>.
        /// Once an object is frozen, no further modifications are allowed.
        /// </exception>
        public double Tolerance
        {
            get { return m_tolerance; }
            set
            {
                ThrowIfFrozen();                
                m_tolerance = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodyObstructionConstraint"/> class.
        /// </summary>
        public CentralBodyObstructionConstraint()
            : this(null, CentralBodiesFacet.GetFromContext().Earth)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodyObstructionConstraint"/> class.
        /// </summary>
        public CentralBodyObstructionConstraint(CentralBody centralBody)
            : this(null, centralBody)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodyObstructionConstraint"/> class.
        /// </summary>
        public CentralBodyObstructionConstraint(System.IServiceProvider constrainedLink, CentralBody centralBody)
        {
            // The default tolerance of 1e-8 must stay positive, because the build step rejects
            // zero or negative values.
            m_tolerance = 1e-8;
            EvaluationOrder = 10;
            m_constrainedLink = constrainedLink;
            m_constrainedLinkEnd = LinkRole.Transmitter;
            m_centralBody = centralBody;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CentralBodyObstructionConstraint"/> class.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy from.</param>
        /// <param name="context">The context.</param>
        protected CentralBodyObstructionConstraint(CentralBodyObstructionConstraint existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // This value is overwritten two lines below by the copied tolerance.
            m_tolerance = 1e-8;
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);
            m_tolerance = existingInstance.m_tolerance;
            m_constrainedLink = context.UpdateReference(existingInstance.m_constrainedLink);
            m_constrainedLinkEnd = existingInstance.m_constrainedLinkEnd;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">Context for the copy operation</param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        /// <threadsafety>
        /// <list type="bullet">
        /// <item><description>This method is safe for multithreaded operations.</description></item>
        /// </list>
        /// </threadsafety>
        public override object Clone(CopyContext context)
        {
         return new CentralBodyObstructionConstraint(this, context);
        }

        #region DefinitionalObject overrides
        /// <summary>
        /// Enumerates the dependencies of this object.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator.</param>
        protected override void EnumerateDependenciesOfAccessConstraintDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_constrainedLink);
            enumerator.Enumerate(m_centralBody);
        }
        /// <summary>
        /// Computes the hash code of the definition of this instance at the current time.
        /// </summary>
        /// <returns>The hash code of the definition of this instance at the time of this call.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAccessConstraintDerivedObject()
        {
            // Every field that CheckForSameDefinition compares feeds into the hash. Keeping the
            // two in step ensures that equal definitions hash alike.
            return HashCode.Combine(-1455119248,
                   DefinitionalObject.GetDefinitionHashCode(m_constrainedLink),
                   m_constrainedLinkEnd.GetHashCode(),
                   DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                   m_tolerance.GetHashCode());
        }

        #endregion

        /// <summary>
        /// Builds an evaluator for the provided <paramref name="builder"/> and <paramref name="group"/>.
        /// </summary>
        /// <param name="builder">The constraint query builder.</param>
        /// <param name="group">The evaluator group.</param>
        /// <exception cref="ArgumentNullException"><paramref name="group" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="builder" /> is <see langword="null" />.</exception>
        /// <exception cref="InvalidOperationException">The link is neither instantaneous nor light time delayed.</exception>
        /// <exception cref="ServiceNotAvailableException">Unable to find necessary service.</exception>
        /// <exception cref="PropertyInvalidException">CentralBody cannot be null.</exception>
        /// <exception cref="PropertyInvalidException">Tolerance must be positive.</exception>
        /// <threadsafety>
        /// <list type="bullet">
        /// <item><description>This method is safe for multithreaded operations.</description></item>
        /// </list>
        /// </threadsafety>
        public override void BuildQueryEvaluator(ConstraintQueryBuilder builder, EvaluatorGroup group)
        {
            #region Argument checking
            if (group == null)
                throw new ArgumentNullException("group");
            if (builder == null)
                throw new ArgumentNullException("builder");
            if (m_centralBody == null)
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            if (m_tolerance <= 0.0)
                throw new PropertyInvalidException("Tolerance", PropertyInvalidException.PropertyMustBePositive);
            #endregion

            // The group caches evaluators by time observer, so repeated builds for one observer
            // reuse a single evaluator.
            AccessConstraintEvaluator accessEvaluator = group.CreateEvaluator<AccessConstraintEvaluator, System.IServiceProvider>(CreateEvaluator, builder.InputTimeObserver);

            builder.AddConstraintFunction(accessEvaluator, builder.InputTimeObserver);
        }

        /// <summary>
        /// Create the evaluator given all the input arguments and evaluator group.
        /// </summary>
        /// <param name="group">The evaluator group.</param>
        /// <param name="timeObserver">The time observer.</param>
        private AccessConstraintEvaluator CreateEvaluator(EvaluatorGroup group, System.IServiceProvider timeObserver)
        {
            #region Argument checking
            // This throws if ConstrainedLink is null, because the build step does not check it.
            // Only the two concrete link types are supported, and any other ILinkService leads to
            // InvalidOperationException.
            var link = ConstrainedLink.GetService(typeof(ILinkService)) as ILinkService;

            if (link == null)
                throw new ServiceNotAvailableException(typeof(ILinkService), ConstrainedLink);

            var instLink = link as LinkInstantaneous;
            var slowLink = link as LinkSpeedOfLight;
            if (instLink != null)
                return new InstantaneousEvaluator(group, instLink, this);
            if (slowLink != null)
                return new SpeedOfLightEvaluator(group, slowLink, this, timeObserver);
            #endregion
            throw new System.InvalidOperationException();

        }

        /// <summary>
        /// Check for the same definition.  This method only needs to care about the object passed in.  The base class takes
        /// care of object type equality.  This method should not check the MarginFactor and EvaluationOrder properties, the base class does that.
        /// </summary>
        /// <param name="other">The other preobject.</param>
        /// <returns>true if they are the same definition, false otherwise.</returns>
        protected override bool CheckForSameDefinition(AccessConstraint other)
        {
            var cross = other as CentralBodyObstructionConstraint;
            return (cross != null) && DefinitionalObject.AreSameDefinition(m_centralBody, cross.m_centralBody) && m_tolerance == cross.m_tolerance && DefinitionalObject.AreSameDefinition(m_constrainedLink, cross.m_constrainedLink) && m_constrainedLinkEnd == cross.m_constrainedLinkEnd;
        }
        /// <summary>
        /// Computes the degree to which a point in CBF is obstructed by a shape and central body, if they were located together, in <em>fixed</em> space.
        /// </summary>
        /// <returns>The degree to which the points is obstructed by the true shape, could range from +-infinity.</returns>
        public static double GetDegreeOfObstruction(Cartesian thisFixed, Cartesian otherFixed, Ellipsoid shape)
        {
            // Public overload that derives the relative vector from the two ends and discards the
            // closest-approach distance. A negative result means the link is obstructed.
            Cartesian relCBF = otherFixed - thisFixed;
            double minRange;
            return GetDegreeOfObstruction(thisFixed, otherFixed, relCBF, shape, out minRange);
        }

        /// <summary>
        /// Computes the degree to which a point in CBF is obstructed by a shape and central body.
        /// Points in custom shapes or space exclusively require the user to provide a fixed space relative motion.
        /// </summary>
        /// <param name="thisFixed">The transmitter state in <em>fixed</em> space</param>
        /// <param name="otherFixed">The receiver location in <em>fixed</em> space</param>
        /// <param name="relativeCbf">The relative motion point (relCbf = otherFixed - thisFixed).  In space, the CBF can
        /// calculate the relative motion correctly, as its velocity is zero.</param>
        /// <param name="shape">The ellipsoid volume that defines the central body and may obstruct this or other</param>
        /// <param name="nearDistance">The distance along the line of sight to its closest approach to the ellipsoid</param>
        /// <returns>The degree to which the points is obstructed by the true shape, could range from +-infinity.</returns>
        /// <remarks><para>The function of maximum obstruction uses the following parameters to evaluate whether a line segment defined
        /// by two points is obstructed by a shape and central body volume.</para>
        ///
        /// <para>Initially at the ends of the segment, the dot product is used to determine how far away the point is from the surface of the shape.
        /// The dot product between (1/d.X, 1/d.Y, 1/d.Z) and (X,Y,Z) is one on the surface. K(point) = (Px*1/dx + Py*1/dx + Pz*1/dz).
        /// Then there basically needs to be a value of T (which is at max 1) where K( this + T*(range) ) = 1, which is a quadriatic.  Now, if that T &lt;= 1
        /// and &gt; 0, then it crosses the shape.</para>
        ///
        /// <para>To find the closest distance between the line segment and central body, the
        /// dot product between the "likely" ends of the line segment and central body and the relative vector is used.
        ///     DP(range,this or other -C[i], Ellipsoid) = (X*ScaleX*X)+(Y*ScaleY+Y)+(Z*ScaleZ*Z), where the input range is
        /// (undot-ify(-i, dxWRTar + 1/ (2a) DP(Range, (otherR or thisR)-C, Ellipsoid)));
        ///
        ///     In the above DP, we use the first point to to search for the closest point, unelss its covered by the shape, then we
        ///     use the second point.  If both points are covered we just make a choice of the first or second for "r" and the err
        ///     is negative.</para>
        /// </remarks>
        private static double GetDegreeOfObstruction(Cartesian thisFixed, Cartesian otherFixed, Cartesian relativeCbf, Ellipsoid shape, out double nearDistance)
        {
            // Rounding floor for the scaled squared radius of the first end. Below it the first
            // end is treated as sitting at the body's center, which is fully obstructed.
            const double roundTolerance = 1e-13;
            const double accuracy = 1e-3;

            // Length of the line of sight
            double range = relativeCbf.Magnitude;

            // Compute an EllipsoidDotProduct scaling reference
            var semiMajor = shape.SemiaxisLengths;
            // Holds the inverse squared semiaxes, so EllipsoidDotProduct(p, dScale, p) is 1 on the
            // surface, below 1 inside and above 1 outside. For example, with semiaxes (2, 2, 1),
            // the point (2, 0, 0) gives 4 * 1/4 = 1.
            Cartesian dScale = new Cartesian(1.0 / (semiMajor.X * semiMajor.X), 1.0 / (semiMajor.Y * semiMajor.Y), 1.0 / (semiMajor.Z * semiMajor.Z));

            double t1DP = EllipsoidDotProduct(thisFixed, dScale, thisFixed);
            if (t1DP < roundTolerance)
            {       // we're at the origin of the body
                nearDistance = 0.0;
                // Returns about -1 when the end lies at the center. nearDistance is zero because
                // no closest approach along the line is computed.
                return -Math.Sqrt(1.0 - t1DP);        // obstructed
            }
            else if (t1DP < 1.0)
            {
                // An end inside the body shrinks the ellipsoid until that end lies on its surface.
                // For example, t1DP = 0.25 multiplies every scale by 4, so the end's own product
                // becomes exactly 1. All later products are measured against this shrunken shape.
                dScale = dScale / t1DP;
                t1DP = 1.0;
            }

            // This uses the possibly rescaled dScale, so t2DP is relative to the ellipsoid that
            // passes through the first end when that end was inside.
            double t2DP = EllipsoidDotProduct(otherFixed, dScale, otherFixed);
            // The center threshold for the second end is 0.001, not the roundTolerance used for
            // the first end.
            if (t2DP < 0.001)
            {
                nearDistance = 0.0;
                return -Math.Sqrt(1.0 - t2DP);        // other point near the origin of the body
            }
            else if (t2DP < 1.0)
            {
                // Rescales again so the second end lies on the surface. t1DP is divided by the
                // same factor to keep both ends on one scale.
                dScale = dScale / t2DP;
                t1DP = t1DP / t2DP;
                t2DP = 1.0;
            }

            // at this point, invert the vector if the other end is closer than this end, otherwise, leave it.
            UnitCartesian relCbfCorrect = relativeCbf.Normalize();
            bool flipped = false;

            double otherHalfDot;
            Cartesian referenceHalfR;

            // The end with the smaller scaled radius becomes the reference point for the line
            // parameter. When the receiver end is chosen, the direction is inverted, and flipped
            // records this so nearDistance can be measured from the first end again.
            if (t1DP <= t2DP)
            {
                otherHalfDot = t1DP;
                referenceHalfR = thisFixed;
            }
            else
            {
                otherHalfDot = t2DP;
                referenceHalfR = otherFixed;
                relCbfCorrect = relCbfCorrect.Invert();
                flipped = true;
            }

            double near;
            if (range >= accuracy)
            {
                // Solves K(ref + t * u) = 1 for a unit direction u, which gives a*t^2 + 2*b*t + c
                // = 0. Here c is the reference end's scaled radius minus one, and t is in the same
                // length units as range.
                double a = EllipsoidDotProduct(relCbfCorrect, dScale, relCbfCorrect);
                double b = EllipsoidDotProduct(referenceHalfR, dScale, relCbfCorrect);
                double c = EllipsoidDotProduct(referenceHalfR, dScale, referenceHalfR) - 1.0;
                // Snaps c to zero when the reference end lies on the surface within rounding, so a
                // surface point does not flip between inside and outside.
                if (Math.Abs(c) < 1e-12)
                    c = 0.0;
                const double near2Far = 2;
                // This is the t of closest scaled approach, the vertex of the quadratic. Because
                // of that, -b * near equals b^2 / a and is never negative for a real a > 0. The
                // clamp that follows only guards against rounding.
                var nearestApproachT = -b / a;

                near = nearestApproachT;
                double nearest = -b * near;
                if (nearest < 0.0)
                    nearest = 0;

                double obstruction;
                // A non-negative c means the reference end is on or outside the surface. A
                // negative c means it is inside, which is handled in the else branch below.
                if (c >= 0)
                {
                    // 2 stage check if it is obstructed and not updating nearest = 0.
                    var r = QuadraticRealPolynomial.RealRoots(a, near2Far * b, c);
                    // Two real roots mean the infinite line pierces the ellipsoid. The branches
                    // then test whether the crossings fall within the segment (0, range), using an
                    // accuracy margin at each end.
                    if (r.Length == 2)
                    {
                        var otherT = range + accuracy;
                        var firstT = range - accuracy;
                        // Both roots lie behind the reference end, so the segment leads away from
                        // the body and stays clear. This gives a positive value.
                        if (r[0] < accuracy && r[1] < accuracy)
                        {
                            // moving away
                            obstruction = SafeSqrt(c) + SafeSqrt(nearest);
                        }
                        else if ((r[0] < accuracy || r[0] > otherT) && (r[1] < accuracy || r[1] > otherT))
                        {
                            obstruction = SafeSqrt(c) + SafeSqrt(nearest);
                        }
                        else if ((r[0] < accuracy || r[0] > firstT) && (r[1] < accuracy || r[1] > firstT))
                        {
                            // use the half point to avoid rounding issues near the end of the segment.
                            Cartesian half = referenceHalfR + relCbfCorrect * 0.5;
                            var check = EllipsoidDotProduct(half, dScale, half) - 1.0;
                            if (check > 1e-12)
                                obstruction = SafeSqrt(c) + SafeSqrt(nearest);
                            else
                                obstruction = SafeSqrt(c) - SafeSqrt(nearest);
                        }
                        else
                        {
                            // A crossing lies strictly inside the segment, so the obstruction
                            // depth is reduced by the closest-approach term and can go negative.
                            obstruction = SafeSqrt(c) - SafeSqrt(nearest);
                        }
                        // With both crossings behind the reference end, the closest point on the
                        // segment is taken as the reference end itself.
                        if (r[0] < accuracy && r[1] < accuracy)   // this point can be skipped, because it may be 0.
                                near = 0;
                        else
                        {
                            var comparsion = Math.Min(Math.Abs(r[0]), Math.Abs(r[1]));
                            // A crossing near or beyond the far end is clamped to the segment
                            // length.
                            if (comparsion > firstT)
                                near = range;
                            else
                                near = comparsion;
                        }
                    }
                    else if (near < 0)   // points are moving away from the surface, but never inside it.
                        obstruction = SafeSqrt(c) + SafeSqrt(nearest);
                    else
                        obstruction = SafeSqrt(c) - SafeSqrt(nearest);
                }
                else
                {
                    // The reference end is inside the scaled shape, so the link is always reported
                    // as obstructed, with the distance to the closest approach set to zero.
                    obstruction = -SafeSqrt(-c) - SafeSqrt(nearest);     // just one of the ends is obstructed
                    near = 0.0;
                }

                // When the direction was inverted, near is measured from the second end, so it is
                // converted back to a distance from the first end along the line.
                nearDistance = flipped ? (range - near) : near;
                return obstruction;
            }

            // Handle the degenerate case when the range between the points is less than a millimeter
            double radDist = otherHalfDot - 1.0;
            nearDistance = 0;
            return (radDist < 0.0) ? -Math.Sqrt(-radDist) : Math.Sqrt(radDist);
        }

        /// <summary>
        /// Returns 0 for negative or zero input instead of NaN, so rounding in c or nearest cannot
        /// poison the result.
        /// </summary>
        private static double SafeSqrt(double x)
        {
            if (x < 0)
                return 0;
            if (x <= 0)
                return 0;
            return Math.Sqrt(x);
        }

        /// <summary>
        /// Fast dot product for ellipsoids.
        /// </summary>
        private static double EllipsoidDotProduct(Cartesian point1, Cartesian dScale, Cartesian point2)
        {
            return point1.X * point2.X * dScale.X + point1.Y * point2.Y * dScale.Y + point1.Z * point2.Z * dScale.Z;
        }
    }
}
