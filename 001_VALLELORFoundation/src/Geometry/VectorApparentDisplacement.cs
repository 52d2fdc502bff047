using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Describes the displacement between <see cref="VectorDisplacement.InitialPoint" /> 
    /// and <see cref="VectorDisplacement.FinalPoint" />, expressed in the 
    /// <see cref="InertialFrame" />, in a manner that accounts for the time it 
    /// takes a signal to travel between the two points and the relative motion 
    /// of the points.
    /// </summary>
    public class VectorApparentDisplacement : VectorDisplacement
    {
        /// <summary>
        /// The default value of the <see cref="LightTravelTimeConvergenceTolerance"/> property.
        /// </summary>
        public const double DefaultLightTimeConvergenceTolerance = 5e-5;
        private ReferenceFrame m_inertialFrame;
        private SignalDirection m_direction = SignalDirection.Receive;
        private double m_lightTravelTimeConvergenceTolerance = DefaultLightTimeConvergenceTolerance;
        private VectorVelocity m_velocityOfMovingFrame;
        private bool m_correctDirectionOnly;

        /// <summary>
        /// The frame in which the vector is expressed.
        /// </summary>
        /// <remarks>
        /// This frame should be an inertial frame.
        /// </remarks>
        public ReferenceFrame InertialFrame
        {
            get { return m_inertialFrame; }
            set
            {
                ThrowIfFrozen();
                m_inertialFrame = value;
            }
        }

        /// <summary>
        /// Whether to compute the vector based on when a signal is transmitted from
        ///  <see cref="VectorDisplacement.InitialPoint"/> and received to <see cref="VectorDisplacement.FinalPoint"/>
        /// or vice-versa.
        /// </summary>
        public SignalDirection Direction {
            get { return m_direction; }
            set {
                ThrowIfFrozen();
                m_direction = value;
            }
        }

        /// <summary>
        /// Gets or sets the convergence tolerance for the light time solution, in seconds.  The default value is <see cref="DefaultLightTimeConvergenceTolerance"/>.
        /// </summary>
        public double LightTravelTimeConvergenceTolerance{
            get { return m_lightTravelTimeConvergenceTolerance; }
            set { 
                ThrowIfFrozen();
                m_lightTravelTimeConvergenceTolerance = value; 
            }
        }

        /// <summary>
        /// Gets or sets the velocity of the signal's origin or destination
        /// (<see cref="VectorDisplacement.InitialPoint"/> if <see cref="Direction"/> is <see cref="SignalDirection.Transmit"/> or 
        /// <see cref="VectorDisplacement.FinalPoint"/> if <see cref="Direction"/> is <see cref="SignalDirection.Receive"/>, relative to the center of 
        /// <see cref="InertialFrame"/>, at the time the signal is received or transmitted, respectively.
        /// </summary>
        public VectorVelocity VelocityOfMovingFrame
        {
            get { return m_velocityOfMovingFrame; }
            set
            {
                ThrowIfFrozen();
                m_velocityOfMovingFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to correct only for the direction of aberration.
        /// This will result in a unit vector indicating the direction between <see cref="VectorDisplacement.InitialPoint"/> and <see cref="VectorDisplacement.FinalPoint"/>,
        /// with direction corrected for aberration.  If false, the direction is corrected for aberration
        /// and magnitude corrected for light travel time.
        /// </summary>
        public bool ConserveDistanceForAberration
        {
            // When true, Evaluator keeps the light-time-corrected distance and changes only the
            // direction.
            get { return m_correctDirectionOnly; }
            set
            {
                ThrowIfFrozen();
                m_correctDirectionOnly = value;
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public VectorApparentDisplacement()
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="initialPoint">The initial point.</param>
        /// <param name="finalPoint">The final point.</param>
        /// <param name="inertialFrame">The inertial frame.</param>
        /// <param name="direction">The signal direction.</param>
        /// <param name="lightTravelTimeConvergenceTolerance">The light time convergence tolerance.</param>
        /// <param name="velocityOfMovingFrame">The velocity of the <paramref name="inertialFrame"/> relative to <paramref name="initialPoint"/> or <paramref name="finalPoint"/>,
        ///  depending on the <paramref name="direction"/> of the signal.</param>
        public VectorApparentDisplacement(Point initialPoint, Point finalPoint, ReferenceFrame inertialFrame, SignalDirection direction, double lightTravelTimeConvergenceTolerance, VectorVelocity velocityOfMovingFrame)
        {
            // Assigned through the properties, so each assignment passes ThrowIfFrozen. Values are
            // validated only when an evaluator is created.
            InitialPoint = initialPoint;
            FinalPoint = finalPoint;
            InertialFrame = inertialFrame;
            Direction = direction;
            LightTravelTimeConvergenceTolerance = lightTravelTimeConvergenceTolerance;
            VelocityOfMovingFrame = velocityOfMovingFrame;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="initialPoint">The initial point.</param>
        /// <param name="finalPoint">The final point.</param>
        /// <param name="inertialFrame">The inertial frame.</param>
        /// <param name="direction">The signal direction.</param>
        /// <param name="lightTravelTimeConvergenceTolerance">The light time convergence tolerance.</param>
        public VectorApparentDisplacement(Point initialPoint, Point finalPoint, ReferenceFrame inertialFrame, SignalDirection direction, double lightTravelTimeConvergenceTolerance)
            : this(initialPoint, finalPoint, inertialFrame, direction, lightTravelTimeConvergenceTolerance, null)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="initialPoint">The initial point.</param>
        /// <param name="finalPoint">The final point.</param>
        /// <param name="inertialFrame">The inertial frame.</param>
        /// <param name="velocityOfMovingFrame">The velocity of the <paramref name="inertialFrame"/> relative to <paramref name="initialPoint"/>.</param>
        public VectorApparentDisplacement(Point initialPoint, Point finalPoint, ReferenceFrame inertialFrame, VectorVelocity velocityOfMovingFrame)
            : this(initialPoint, finalPoint, inertialFrame, SignalDirection.Receive, DefaultLightTimeConvergenceTolerance, velocityOfMovingFrame)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="initialPoint">The initial point.</param>
        /// <param name="finalPoint">The final point.</param>
        /// <param name="inertialFrame">The inertial frame.</param>
        public VectorApparentDisplacement(Point initialPoint, Point finalPoint, ReferenceFrame inertialFrame)
            : this(initialPoint, finalPoint, inertialFrame, SignalDirection.Receive, DefaultLightTimeConvergenceTolerance, null)
        {
        }

        #region ICloneableWithContext Members
        /// <summary>
        /// Initializes a new instance that is a deep copy of an existing instance.  During cloning, updates
        /// <see cref="PointDependentObject.HasDirectPointDependencies"/>, <see cref="PointDependentObject.HasDeepPointDependencies"/>, and <see cref="PointDependentObject.DependentPoints"/>
        /// if they were already matched before copying.
        /// </summary>
        /// <param name="existingInstance">The existing instance.</param>
        /// <param name="context">The context.</param>
        protected VectorApparentDisplacement(VectorApparentDisplacement existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // References go through context.UpdateReference so they can resolve to copies made in
            // the same context. Plain values are copied directly.
            m_correctDirectionOnly = existingInstance.m_correctDirectionOnly;
            m_velocityOfMovingFrame = context.UpdateReference(existingInstance.m_velocityOfMovingFrame);
            m_lightTravelTimeConvergenceTolerance = existingInstance.m_lightTravelTimeConvergenceTolerance;
            m_direction = existingInstance.m_direction;
            m_inertialFrame = context.UpdateReference(existingInstance.m_inertialFrame);
        }

        /// <summary>
        /// Creates a copy of the current instance.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>
        /// A copy of the current instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new VectorApparentDisplacement(this, context);
        }

        #endregion

        #region DefinitionalObject Abstract Members
        /// <summary>
        /// Enumerates the dependencies of the object that was added to the <see cref="DependencyEnumerator" />. 
        /// This method will be called at most once as part of a single dependency enumeration, even if the object 
        /// was added to the <see cref="DependencyEnumerator" /> multiple times.
        /// </summary>
        /// <param name="enumerator">The enumerator being used for dependency analysis.</param>
        protected override void EnumerateDependenciesOfVectorDisplacementDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_velocityOfMovingFrame);
            enumerator.Enumerate(m_inertialFrame);
        }

        /// <summary>
        /// Computes and returns a hash code calculated only from the parameters of this object that
        /// influence its value.
        /// </summary>
        /// <returns>The definition hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDisplacementDerivedObject()
        {
            // Feeds the same five fields that CheckForSameDefinition compares, so equal
            // definitions hash alike. A new field must be added to both.
            return HashCode.Combine(
                -908209585, // Just a random bit to get the hash code to start in the right place.
                m_correctDirectionOnly.GetHashCode(),
                GetDefinitionHashCode(m_velocityOfMovingFrame),
                m_lightTravelTimeConvergenceTolerance.GetHashCode(),
                m_direction.GetHashCode(),
                GetDefinitionHashCode(m_inertialFrame)
            );
        }

        /// <summary>
        /// Compares the definition of the current instance to the definition of another instance and determines
        /// if they are equivalent.
        /// </summary>
        /// <param name="other">Another instance to compare to this one.</param>
        /// <returns>True if the two instances have equivalent definitions, false otherwise.</returns>
        protected override bool CheckForSameDefinition(VectorDisplacement other)
        {
            var otherDisplacement = other as VectorApparentDisplacement;

            // The tolerance is compared exactly, matching its exact use in the hash.
            return otherDisplacement != null
                && AreSameDefinition(m_inertialFrame, otherDisplacement.m_inertialFrame)
                && m_direction == otherDisplacement.m_direction
                && m_lightTravelTimeConvergenceTolerance == otherDisplacement.m_lightTravelTimeConvergenceTolerance
                && m_correctDirectionOnly == otherDisplacement.m_correctDirectionOnly
                && AreSameDefinition(m_velocityOfMovingFrame, otherDisplacement.m_velocityOfMovingFrame);
        }
        #endregion

        #region Get Evaluators

        /// <summary>
        /// Gets an evaluator for the VectorApparentDisplacement.  Calculates the instantaneous displacement between the InitialPoint and
        /// the FinalPoint, accounting for light travel time and aberration of light due to the relative motion of the points.
        /// </summary>
        /// <param name="group">The group of evaluators to be managed together.</param>
        /// <returns>
        /// The evaluator.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validation is done by CreateEvaluator")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Validation is done by CreateEvaluator")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Validation is done by CreateEvaluator")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "Validation is done by CreateEvaluator")]
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            return group.CreateEvaluator(CreateEvaluator);
        }
        #endregion

        #region Create Evaluators
        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            if (m_lightTravelTimeConvergenceTolerance <= 0)
                throw new PropertyInvalidException("LightTravelTimeConvergenceTolerance", PropertyInvalidException.PropertyMustBePositive);
            if (m_inertialFrame == null)
                throw new PropertyInvalidException("InertialFrame", PropertyInvalidException.PropertyCannotBeNull);
            if (m_direction != SignalDirection.Receive && m_direction != SignalDirection.Transmit)
                throw new PropertyInvalidException(string.Format(CultureInfo.CurrentCulture, CoreLocalization.SignalDirectionHasInvalidValue, "Direction"));
            if (FinalPoint == null)
                throw new PropertyInvalidException("FinalPoint", PropertyInvalidException.PropertyCannotBeNull);
            if (InitialPoint == null)
                throw new PropertyInvalidException("InitialPoint", PropertyInvalidException.PropertyCannotBeNull);

            var initialPoint = InitialPoint;
            var finalPoint = FinalPoint;
            var direction = m_direction;

            // Both points are observed in the same inertial frame, so their difference is
            // expressed in it.
            var initialPointEvaluator = initialPoint.ObservePoint(m_inertialFrame, group);
            var finalPointEvaluator = finalPoint.ObservePoint(m_inertialFrame, group);
            // A null velocity selects the light-time-only path in Evaluator. Otherwise the
            // velocity is observed in the inertial frame's axes.
            var velocityEvaluator = (m_velocityOfMovingFrame == null) ? null : VelocityOfMovingFrame.ObserveVector(m_inertialFrame.Axes, group);
            var lightTimeEvaluator = GetLightTravelTimeEvaluator(group);
            
            return new Evaluator(initialPointEvaluator, finalPointEvaluator, direction, m_lightTravelTimeConvergenceTolerance, velocityEvaluator, lightTimeEvaluator, m_correctDirectionOnly);
        }

        #endregion

        /// <summary>
        /// Gets an evaluator for the LightTravelTime.  Calculates the 
        /// amount of time it takes a signal accounting for light travel time.
        /// </summary>
        /// <returns>
        /// The evaluator.
        /// </returns>
        public LinkDelayEvaluator GetLightTravelTimeEvaluator()
        {
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetLightTravelTimeEvaluator(group);
            }
        }

        /// <summary>
        /// Gets an evaluator for the LightTravelTime.  Calculates the 
        /// amount of time it takes a signal accounting for light travel time.
        /// </summary>
        /// <param name="group">The group of evaluators to be managed together.</param>
        /// <returns>
        /// The evaluator.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validation is done by CreateEvaluator")]
        public LinkDelayEvaluator GetLightTravelTimeEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            // These checks repeat those in CreateEvaluator because this public method is also
            // called on its own.
            if (m_lightTravelTimeConvergenceTolerance <= 0)
                throw new PropertyInvalidException("LightTravelTimeConvergenceTolerance", PropertyInvalidException.PropertyMustBePositive);
            if (m_inertialFrame == null)
                throw new PropertyInvalidException("InertialFrame", PropertyInvalidException.PropertyCannotBeNull);
            if (m_direction != SignalDirection.Receive && m_direction != SignalDirection.Transmit)
                throw new PropertyInvalidException(string.Format(CultureInfo.CurrentCulture, CoreLocalization.SignalDirectionHasInvalidValue, "Direction"));
            if (FinalPoint == null)
                throw new PropertyInvalidException("FinalPoint", PropertyInvalidException.PropertyCannotBeNull);
            if (InitialPoint == null)
                throw new PropertyInvalidException("InitialPoint", PropertyInvalidException.PropertyCannotBeNull);
            
            return group.CreateEvaluator(CreateLightTravelTimeEvaluator);
        }

        #region Create Evaluators
        private LinkDelayEvaluator CreateLightTravelTimeEvaluator(EvaluatorGroup group)
        {
            return new LightTravelTimeEvaluator(group, this);
        }
        #endregion

        #region Sub-Evaluators Classes

        private sealed class Evaluator : VectorEvaluator
        {
            /// <summary>
            /// Initializes a new instance.
            /// </summary>
            /// <param name="initialPointEvaluator">The initial point evaluator.</param>
            /// <param name="finalPointEvaluator">The final point evaluator.</param>
            /// <param name="direction">The signal direction.</param>
            /// <param name="lightTravelTimeConvergenceTolerance">The light time convergence tolerance.</param>
            /// <param name="velocityEvaluator">An evaluator representing the velocity of the signal source.</param>
            /// <param name="lightTravelTimeEvaluator">An evaluator representing the light travel time between the two points.</param>
            /// <param name="correctDirectionOnly">Whether to correct only for the direction of aberration of light.</param>
            public Evaluator(PointEvaluator initialPointEvaluator, PointEvaluator finalPointEvaluator, SignalDirection direction, 
                             double lightTravelTimeConvergenceTolerance, VectorEvaluator velocityEvaluator, 
                             Evaluator<Duration> lightTravelTimeEvaluator, bool correctDirectionOnly)
            {
                m_initialPointEvaluator = initialPointEvaluator;
                m_finalPointEvaluator = finalPointEvaluator;
                m_direction = direction;
                m_lightTravelTimeConvergenceTolerance = lightTravelTimeConvergenceTolerance;
                m_velocityEvaluator = velocityEvaluator;
                m_lightTravelTimeEvaluator = lightTravelTimeEvaluator;
                m_correctDirectionOnly = correctDirectionOnly;
            }

            #region ICloneableWithContext Members

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_initialPointEvaluator = existingInstance.m_initialPointEvaluator;
                m_finalPointEvaluator = existingInstance.m_finalPointEvaluator;
                m_direction = existingInstance.m_direction;
                m_lightTravelTimeConvergenceTolerance = existingInstance.m_lightTravelTimeConvergenceTolerance;
                m_velocityEvaluator = existingInstance.m_velocityEvaluator;
                m_lightTravelTimeEvaluator = existingInstance.m_lightTravelTimeEvaluator;
                m_correctDirectionOnly = existingInstance.m_correctDirectionOnly;
                // Copied references are remapped to the evaluators copied in the same context.
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Uses the supplied CopyContext to update any references to other Evaluators contained
            /// in this instance, or to return a reference to a previously-copied Evaluator
            /// contained in the new CopyContext.  All process-specific data should also be
            /// reset during this call.
            /// </summary>
            /// <param name="context">The context.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_initialPointEvaluator = context.UpdateReference(m_initialPointEvaluator);
                m_finalPointEvaluator = context.UpdateReference(m_finalPointEvaluator);
                m_velocityEvaluator = context.UpdateReference(m_velocityEvaluator);
                m_lightTravelTimeEvaluator = context.UpdateReference(m_lightTravelTimeEvaluator);
            }

            /// <summary>
            /// Creates a copy of the current instance.
            /// </summary>
            /// <param name="context">The context.</param>
            /// <returns>
            /// A copy of the current instance.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }
            #endregion

            #region Evaluate

            /// <summary>
            /// Evaluates the object to its native value.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>The value.</returns>
            public override Cartesian Evaluate(JulianDate date)
            {
                int direction = (int)m_direction;

                // A null moving-frame velocity applies light time alone, with no aberration.
                if (m_velocityEvaluator == null)
                {
                    double adjustment;
                    Cartesian finalAdjusted;
                    return AccountForLightTimeDelay(date, direction, out adjustment, out finalAdjusted);
                }

                return m_correctDirectionOnly ? 
                    AccountForLightTimeDelayAndAberrationDirectionOnly(date, direction) :
                    AccountForLightTimeDelayAndAberration(date, direction);
            }

            /// <summary>
            /// Evaluates the object to its native value and optionally several derivatives.
            /// </summary>
            /// <param name="date">The date of interest.</param>
            /// <param name="order">The number of derivatives to evaluate.</param>
            /// <returns>The value.</returns>
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                int direction = (int)m_direction;

                if (m_velocityEvaluator == null)
                {
                    double adjustment;
                    Motion<Cartesian> finalPointMotion;
                    return AccountForLightTimeDelay(date, order, direction, out adjustment, out finalPointMotion);
                }

                return m_correctDirectionOnly ? 
                    AccountForLightTimeDelayAndAberrationDirectionOnly(date, order, direction) :
                    AccountForLightTimeDelayAndAberration(date, order, direction);
            }
            #endregion

            #region IAvailability Members

            /// <summary>
            /// Returns true if the object can be evaluated at the given date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns><c>true</c> if available, <c>false</c> if not.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // The final point's availability enters through the light-time evaluator, which
                // maps date onto the final point's data.
                return m_initialPointEvaluator.IsAvailable(date)
                    && m_lightTravelTimeEvaluator.IsAvailable(date)
                    && (m_velocityEvaluator == null 
                        || m_velocityEvaluator.IsAvailable(date)); 
            }

            /// <summary>
            /// Gets the time intervals that represent date ranges when the object is available.
            /// </summary>
            /// <param name="consideredIntervals">The intervals to be considered.</param>
            /// <returns>The available intervals.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                if (m_velocityEvaluator == null)
                    return m_initialPointEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(
                            m_lightTravelTimeEvaluator.GetAvailabilityIntervals(consideredIntervals));
                return m_initialPointEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(
                        m_velocityEvaluator.GetAvailabilityIntervals(consideredIntervals)).Intersect(
                        m_lightTravelTimeEvaluator.GetAvailabilityIntervals(consideredIntervals));
            }
            #endregion

            /// <summary>
            /// Gets a collection of reference frames in which the results are returned,
            /// and the time intervals for which they are valid.  Other reference frames can be specified
            /// in calls to evaluate, but the result may only be valid for parts of the interval defined
            /// here.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // The result is expressed in the axes of the frames the initial point is defined
                // in.
                get
                {
                    var intervals = new TimeIntervalCollection<Axes>();

                    foreach (TimeInterval<ReferenceFrame> interval in m_initialPointEvaluator.DefinedInIntervals)
                        intervals.Add(interval.ChangeData(interval.Data.Axes));

                    return intervals;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe.  An instance will not be thread safe if, 
            /// for example, it is an interpolator and uses an IState in its calculate function.  If this value is false, 
            /// trying to evaluate this instance on multiple threads may result in undefined behavior.  To get a thread safe copy of an evaluator,
            /// use a <see cref="ThreadSafeEvaluatorGroup" />.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is thread safe; otherwise, <c>false</c>.
            /// </value>
            public override bool IsThreadSafe
            {
                get
                {
                    return m_initialPointEvaluator.IsThreadSafe
                        && m_finalPointEvaluator.IsThreadSafe
                        && m_lightTravelTimeEvaluator.IsThreadSafe
                        && (m_velocityEvaluator == null 
                            || m_velocityEvaluator.IsThreadSafe);
                }
            }

            /// <summary>
            /// Gets a value indicating whether the evaluator may return a different 
            /// value for different dates, or if it is guaranteed to return the same 
            /// value always.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if the evaluator will return the same value regardless of 
            /// the date, or <c>false</c> if the value is computed for the specified dates.
            /// </value>
            public override bool IsTimeVarying
            {
                get
                {
                    return m_initialPointEvaluator.IsTimeVarying
                        || m_finalPointEvaluator.IsTimeVarying
                        || m_lightTravelTimeEvaluator.IsTimeVarying
                        || (m_velocityEvaluator != null
                            && m_velocityEvaluator.IsTimeVarying);
                }
            }

            #region IDisposable Members

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_initialPointEvaluator != null)
                        m_initialPointEvaluator.Dispose();
                    if (m_finalPointEvaluator != null)
                        m_finalPointEvaluator.Dispose();
                    if (m_velocityEvaluator != null)
                        m_velocityEvaluator.Dispose();
                    if (m_lightTravelTimeEvaluator != null)
                        m_lightTravelTimeEvaluator.Dispose();
                }
            }

            #endregion

            /// <summary>
            /// The final point is read at date plus the signed light time: later when transmitting,
            /// earlier when receiving. Each derivative is the plain difference of the two points'
            /// derivatives at their own dates.
            /// </summary>
            private Motion<Cartesian> AccountForLightTimeDelay(JulianDate date, int order, int direction,
                                                               out double adjustment,
                                                               out Motion<Cartesian> finalPointMotion)
            {
                Motion<Cartesian> initial = m_initialPointEvaluator.Evaluate(date, order);

                Duration lightTravelTime = m_lightTravelTimeEvaluator.Evaluate(date);
                JulianDate finalPointDate = date.Add(lightTravelTime);
                // lightTravelTime already carries the direction's sign, so with direction ±1 this
                // is the unsigned travel time in seconds. For example, -0.5 s when receiving gives
                // 0.5.
                adjustment = direction * lightTravelTime.TotalSeconds;
                finalPointMotion = m_finalPointEvaluator.Evaluate(finalPointDate, order);

                Cartesian position = finalPointMotion.Value - initial.Value;

                // The result carries no more derivatives than both inputs supplied, whatever order
                // was requested.
                order = Math.Min(order, initial.Order);
                order = Math.Min(order, finalPointMotion.Order);
                if (order <= 0)
                {
                    return new Motion<Cartesian>(position);
                }

                Cartesian rate = finalPointMotion.FirstDerivative - initial.FirstDerivative;
                if (order > 1)
                {
                    Cartesian acceleration = finalPointMotion.SecondDerivative - initial.SecondDerivative;
                    return new Motion<Cartesian>(position, rate, acceleration);
                }
                return new Motion<Cartesian>(position, rate);
            }

            private Cartesian AccountForLightTimeDelay(JulianDate date, int direction, out double adjustment,
                                                       out Cartesian finalPointMotion)
            {
                Cartesian initial = m_initialPointEvaluator.Evaluate(date);

                Duration lightTravelTime = m_lightTravelTimeEvaluator.Evaluate(date);
                JulianDate finalPointDate = date.Add(lightTravelTime);
                adjustment = direction * lightTravelTime.TotalSeconds;
                finalPointMotion = m_finalPointEvaluator.Evaluate(finalPointDate);
                return finalPointMotion - initial;
            }

            private Motion<Cartesian> AccountForLightTimeDelayAndAberration(JulianDate date, int order, int direction)
            {
                double adjustment;
                Motion<Cartesian> finalPointMotion;
                var deltaMotion = AccountForLightTimeDelay(date, order, direction, out adjustment, out finalPointMotion);
                var innerOrder = deltaMotion.Order;
                var delta = deltaMotion.Value;

                Cartesian movingFrameVelocity = m_velocityEvaluator.Evaluate(date);
                // Shifts the displacement by the moving-frame velocity times the travel time, with
                // the factor -direction × adjustment. With direction ±1 and 0.5 s of travel, a
                // velocity of (10, 0, 0) adds (5, 0, 0) for direction -1 and (-5, 0, 0) for +1.
                Cartesian velocityAdjust = movingFrameVelocity * (direction * -adjustment);

                if (innerOrder <= 0)
                    return new Motion<Cartesian>(delta + velocityAdjust);

                // The rate is the final point's velocity relative to the moving frame, scaled by 1
                // + adjust. Here adjust is that velocity's component along the line of sight over
                // SpeedOfLight, signed by direction. A line-of-sight component of 1e-4 ×
                // SpeedOfLight scales the rate by 1 ± 1e-4.
                Cartesian velocity = finalPointMotion.FirstDerivative;
                Cartesian relativeVelocity = velocity - movingFrameVelocity;

                double dist;
                // dist must be nonzero, since it divides the velocity below.
                Coordinates.UnitCartesian direction1 = delta.Normalize(out dist);
                double adjust = (direction * relativeVelocity.Dot(direction1)) / Constants.SpeedOfLight;

                if (innerOrder > 1)
                {
                    Cartesian accel = finalPointMotion.SecondDerivative;

                    // add aberration correction to the rate
                    Cartesian velocityDir = velocity / dist;
                    // Keeps only the part of velocity / dist perpendicular to the line of sight.
                    // Together with the acceleration along the line, it feeds the
                    // second-derivative term.
                    Cartesian normalDir = velocityDir - velocityDir.Dot(direction1) * direction1;
                    double normalAdjust = (direction * (relativeVelocity.Dot(normalDir) + accel.Dot(direction1)))
                        / Constants.SpeedOfLight;
                    return new Motion<Cartesian>(delta + velocityAdjust,
                                                 relativeVelocity + (relativeVelocity * adjust),
                                                 accel + (accel * adjust) + (normalAdjust * relativeVelocity));
                }

                return new Motion<Cartesian>(delta + velocityAdjust, relativeVelocity + (relativeVelocity*adjust));
            }

            /// <summary>
            /// Value-only counterpart: the same velocity shift without derivatives.
            /// </summary>
            private Cartesian AccountForLightTimeDelayAndAberration(JulianDate date, int direction)
            {
                double adjustment;
                Cartesian finalPointMotion;
                Cartesian deltaMotion = AccountForLightTimeDelay(date, direction, out adjustment, out finalPointMotion);

                Cartesian velocityAdjust = m_velocityEvaluator.Evaluate(date);
                velocityAdjust *= direction*-adjustment;
                return deltaMotion + velocityAdjust;
            }

            /// <summary>
            /// Direction only: the unit line of sight is tilted by -direction × velocity /
            /// SpeedOfLight and renormalized, and its length stays at the light-time distance. A
            /// velocity of 1e-4 × SpeedOfLight perpendicular to the line tilts it by about 1e-4
            /// radians with the length unchanged.
            /// </summary>
            private Motion<Cartesian>
                AccountForLightTimeDelayAndAberrationDirectionOnly(JulianDate date, int order, int direction)
            {
                double adjustment;
                Motion<Cartesian> finalPointMotion;
                var deltaMotion = AccountForLightTimeDelay(date, order, direction, out adjustment, out finalPointMotion);
                var innerOrder = deltaMotion.Order;
                var delta = deltaMotion.Value;

                // One derivative is requested so the rate can include the tilt's own change.
                Motion<Cartesian> velocity = m_velocityEvaluator.Evaluate(date, 1);

                double distance;
                UnitCartesian deltaDirection = delta.Normalize(out distance);

                Cartesian velocityAdjust = (velocity.Value * (direction * -1.0) / Constants.SpeedOfLight);
                double correctedMagnitude;
                UnitCartesian correctedDirection = (deltaDirection + velocityAdjust).Normalize(out correctedMagnitude);
                delta = correctedDirection.Multiply(distance);

                // Builds the derivative of distance × correctedDirection: the radial speed along
                // the corrected direction plus distance times the corrected direction's rate of
                // turn. At most one derivative is ever returned.
                if (innerOrder > 0)
                {
                    // Splits the rate into the radial speed and the unit direction's change, which
                    // is the transverse rate over distance.
                    double distanceAdjustVel = deltaDirection.Dot(deltaMotion.FirstDerivative);
                    Cartesian distanceAdjust = deltaDirection.Multiply(distanceAdjustVel);

                    Cartesian rateDirectional = deltaMotion.FirstDerivative;
                    Cartesian rateDirectionalCorrectForLengthChange = (rateDirectional - distanceAdjust)/distance;
                    Cartesian rate = rateDirectionalCorrectForLengthChange;

                    if (velocity.Order > 0)
                    {
                        Cartesian velocityAdjustVel = velocity.FirstDerivative * (direction * -1.0) / Constants.SpeedOfLight;
                        rate = rate + velocityAdjustVel;
                    }

                    // Derivative of a normalization: remove the component along the result, then
                    // divide by the length before normalizing.
                    double normalAdjust = correctedDirection.Dot(rate);
                    Cartesian normalAdjustCartesian = correctedDirection * normalAdjust;
                    rate = (rate - normalAdjustCartesian)/correctedMagnitude;

                    rate = rate*distance;
                    distanceAdjust = correctedDirection*distanceAdjustVel;
                    rate = rate + distanceAdjust;

                    return new Motion<Cartesian>(delta, rate);
                }
                return new Motion<Cartesian>(delta);
            }

            /// <summary>
            /// Value-only counterpart of the direction-only correction.
            /// </summary>
            private Cartesian AccountForLightTimeDelayAndAberrationDirectionOnly(JulianDate date, int direction)
            {
                double adjustment;
                Cartesian finalPointMotion;
                Cartesian deltaMotion = AccountForLightTimeDelay(date, direction, out adjustment, out finalPointMotion);

                Cartesian velocity = m_velocityEvaluator.Evaluate(date);

                double distance;
                UnitCartesian deltaDirection = deltaMotion.Normalize(out distance);

                Cartesian velocityAdjust = velocity.Multiply(direction * -1.0 / Constants.SpeedOfLight);
                double dist;
                return (deltaDirection + velocityAdjust).Normalize(out dist).Multiply(distance);
            }

            #region Private Fields

            private PointEvaluator m_initialPointEvaluator;
            private PointEvaluator m_finalPointEvaluator;
            private SignalDirection m_direction;
            private double m_lightTravelTimeConvergenceTolerance;
            private VectorEvaluator m_velocityEvaluator;
            private Evaluator<Duration> m_lightTravelTimeEvaluator;
            private bool m_correctDirectionOnly;
            #endregion
        }

        /// <summary>
        /// Calculates the amount of time it takes for a signal to travel between the initial
        /// and final positions.
        /// </summary>
        private sealed class LightTravelTimeEvaluator : LinkDelayEvaluator, ICachingEvaluator
        {
            #region Private Classes

            private class FinalPointPositions
            {
                public Cartesian? Start;
                public Cartesian? Stop;
            }

            #endregion

            #region Constructor

            public LightTravelTimeEvaluator(EvaluatorGroup group, VectorApparentDisplacement displacement)
            {
                m_initialPointEvaluator = displacement.InitialPoint.ObservePoint(displacement.m_inertialFrame, group);
                m_finalPointEvaluator = displacement.FinalPoint.ObservePoint(displacement.m_inertialFrame, group);
                // Kept as an int because it is used as a sign in comparisons and products.
                m_direction = (int)displacement.m_direction;
                m_lightTravelTimeConvergenceTolerance = displacement.m_lightTravelTimeConvergenceTolerance;

                // The cache stores pairs as (transmitter, receiver), so the roles follow
                // Direction. Transmit makes the initial point the transmitter.
                Point transmitter, receiver;
                if (displacement.Direction == SignalDirection.Transmit)
                {
                    transmitter = displacement.InitialPoint;
                    receiver = displacement.FinalPoint;
                }
                else
                {
                    transmitter = displacement.FinalPoint;
                    receiver = displacement.InitialPoint;
                }

                // Every interval starts with null data. MapTime adds holders only when it first
                // tests an interval's boundaries.
                m_finalPointAvailability = m_finalPointEvaluator.AvailabilityIntervals.AddData<FinalPointPositions>(null);

                m_adjustmentCache = TimeAdjustmentCache.Create(transmitter, receiver, displacement.InertialFrame,
                                                               displacement.LightTravelTimeConvergenceTolerance, group);
            }

            #endregion

            #region ICloneableWithContext Members

            private LightTravelTimeEvaluator(LightTravelTimeEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_initialPointEvaluator = existingInstance.m_initialPointEvaluator;
                m_finalPointEvaluator = existingInstance.m_finalPointEvaluator;
                m_direction = existingInstance.m_direction;
                m_lightTravelTimeConvergenceTolerance = existingInstance.m_lightTravelTimeConvergenceTolerance;
                // Remapped to the cache's copy by UpdateEvaluatorReferences at the end of this
                // constructor.
                m_adjustmentCache = existingInstance.m_adjustmentCache;
                // Holders are deep-copied because MapTime writes into them. Shared holders would
                // let a copy and its original fill in each other's boundary positions.
                m_finalPointAvailability = new TimeIntervalCollection<FinalPointPositions>();
                foreach (TimeInterval<FinalPointPositions> toCopy in existingInstance.m_finalPointAvailability)
                {
                    TimeInterval<FinalPointPositions> copy = toCopy;
                    if (toCopy.Data != null)
                    {
                        var newData = new FinalPointPositions()
                                          {
                                              Start = toCopy.Data.Start,
                                              Stop = toCopy.Data.Stop
                                          };
                        copy = toCopy.ChangeData(newData);
                    }
                    m_finalPointAvailability.Add(copy);
                }
                UpdateEvaluatorReferences(context);
            }

            #endregion

            #region Evaluate

            /// <summary>
            /// Evaluates the object to its native value.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>The value.</returns>
            public override Duration Evaluate(JulianDate date)
            {
                // Cache lookups need an exactly equal date. With positive direction, date is the
                // transmit time at the initial point, so the stored receive time is looked up;
                // negative direction looks up the transmit time. Either way the duration is
                // signed: positive forward, negative backward.
                JulianDate? transmitter;
                JulianDate? receiver;

                if (m_direction > 0)
                {
                    receiver = m_adjustmentCache.FindReceiverDate(date);

                    if (receiver.HasValue)
                        return receiver.Value - date;
                }
                else
                {
                    transmitter = m_adjustmentCache.FindTransmitterDate(date);
                    if (transmitter.HasValue)
                        return transmitter.Value - date;
                }

                // Locating the final interval decides availability and also supplies the bounds
                // used to clamp the first guess. A date whose shifted time lands in a gap of
                // final-point data throws DataUnavailableException.
                int finalPointMap = MapTime(date, m_finalPointAvailability);
                if (finalPointMap < 0)
                    throw new DataUnavailableException();

                return ComputeAdjustment(date, m_initialPointEvaluator, m_finalPointEvaluator,
                                         m_finalPointAvailability[finalPointMap].Start,
                                         m_finalPointAvailability[finalPointMap].Stop, m_direction,
                                         m_lightTravelTimeConvergenceTolerance);
            }

            #endregion

            #region Helper Functions

            /// <summary>
            /// Solves the light time by fixed-point iteration. The final point is read at date
            /// shifted by the current estimate, and the estimate is recomputed until two passes
            /// differ by at most tolerance seconds. The result carries the sign of direction. For
            /// example, a separation of 2 × SpeedOfLight gives dist = 2 on the first pass. If the
            /// final point's motion makes the next pass 2.00001, the change of 1e-5 is within the
            /// default 5e-5 and the loop ends. There is no cap on the number of passes.
            /// </summary>
            private static Duration ComputeAdjustment(JulianDate date, PointEvaluator initialPointEvaluator, PointEvaluator finalPointEvaluator,
                JulianDate finalPointIntervalStart, JulianDate finalPointIntervalStop,
                int direction, double tolerance)
            {
                Cartesian initialPosition = initialPointEvaluator.Evaluate(date);
                // Starting from zero means the first pass ends the loop only when the first
                // distance over SpeedOfLight is itself within tolerance. Coincident points, for
                // instance, stop after one pass with a zero duration.
                double prior = 0.0;
                double dist = prior;
                JulianDate dateToEvaluate = date;

                // make sure that the date to evaluate is inside the available interval
                if (direction > 0 && dateToEvaluate < finalPointIntervalStart)
                {
                    dateToEvaluate = finalPointIntervalStart;
                }
                else if (direction < 0 && dateToEvaluate > finalPointIntervalStop)
                {
                    dateToEvaluate = finalPointIntervalStop;
                }

                Duration adjustedDuration;
                do
                {
                    prior = dist;
                    // The initial point stays fixed at date while the final point is read at the
                    // shifted date, so the estimate follows the final point's motion during the
                    // signal's flight.
                    dist = (finalPointEvaluator.Evaluate(dateToEvaluate) - initialPosition).Magnitude / Constants.SpeedOfLight;
                    adjustedDuration = Duration.FromSeconds(direction * dist);
                    dateToEvaluate = date.Add(adjustedDuration);
                } while (Math.Abs(dist - prior) > tolerance);
                
                return adjustedDuration;
            }

            #endregion

            #region ICloneableWithContext Members
            /// <summary>
            /// Uses the supplied CopyContext to update any references to other Evaluators contained
            /// in this instance, or to return a reference to a previously-copied Evaluator
            /// contained in the new CopyContext.  All process-specific data should also be
            /// reset during this call.
            /// </summary>
            /// <param name="context">The context.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_initialPointEvaluator = context.UpdateReference(m_initialPointEvaluator);
                m_finalPointEvaluator = context.UpdateReference(m_finalPointEvaluator);
                m_adjustmentCache = context.UpdateReference(m_adjustmentCache);
            }

            #endregion

            #region IAvailability Members

            /// <summary>
            /// Returns true if the object can be evaluated at the given date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns><c>true</c> if available, <c>false</c> if not.</returns>
            public override bool IsAvailable(JulianDate date)
            {
                // Short-circuit order matters: MapTime evaluates the initial point at date, so it
                // must run only when the initial point is available.
                return m_initialPointEvaluator.IsAvailable(date)
                       && MapTime(date, m_finalPointAvailability) >= 0;
            }

            /// <summary>
            /// True when the time reached by shifting dateToAdjust by the light time to the final
            /// point's position at dateToCheck is no later than dateToCheck. MaxValue always counts
            /// as true because it cannot be shifted.
            /// </summary>
            private bool AdjustedTimeIsBefore(JulianDate dateToAdjust, Cartesian initialPosition,
                                              JulianDate dateToCheck, ref Cartesian? finalPosition)
            {
                return dateToCheck.IsIdentical(JulianDate.MaxValue)
                    || dateToCheck >= GetLightArrivalTime(dateToAdjust, initialPosition, dateToCheck, ref finalPosition);
            }

            /// <summary>
            /// Mirror of AdjustedTimeIsBefore: true when that shifted time is no earlier than
            /// dateToCheck. MinValue always counts as true.
            /// </summary>
            private bool AdjustedTimeIsAfter(JulianDate dateToAdjust, Cartesian initialPosition,
                                             JulianDate dateToCheck, ref Cartesian? finalPosition)
            {
                return dateToCheck.IsIdentical(JulianDate.MinValue)
                    || dateToCheck <= GetLightArrivalTime(dateToAdjust, initialPosition, dateToCheck, ref finalPosition);
            }

            /// <summary>
            /// Uses the final point's position at dateToCheck, not at the arrival time. The
            /// position is computed once and kept in finalPosition for later calls.
            /// </summary>
            private JulianDate GetLightArrivalTime(JulianDate dateToAdjust, Cartesian initialPosition,
                                                   JulianDate dateToCheck, ref Cartesian? finalPosition)
            {
                Cartesian finalAdjusted;

                if (finalPosition.HasValue)
                {
                    finalAdjusted = finalPosition.Value;
                }
                else
                {
                    finalPosition = finalAdjusted = m_finalPointEvaluator.Evaluate(dateToCheck);
                }

                Cartesian relativeDistance = finalAdjusted - initialPosition;
                double mag = relativeDistance.Magnitude;
                double lightTravelTime = mag /Constants.SpeedOfLight;

                // m_direction supplies the sign: positive adds the travel time, negative subtracts
                // it.
                return dateToAdjust.AddSeconds(m_direction * lightTravelTime);
            }

            /// <summary>
            /// Gets the time intervals that represent date ranges when the object is available, given final point availability.
            /// </summary>
            /// <param name="consideredIntervals">The intervals to be considered.</param>
            /// <param name="finalPointAvailability">The availability for the final point evaluator of the enclosing class.</param>
            /// <returns>The available intervals.</returns>
            public override TimeIntervalCollection GetAvailability(TimeIntervalCollection consideredIntervals,
                                                                   TimeIntervalCollection finalPointAvailability)
            {
                TimeIntervalCollection initialAvailability = m_initialPointEvaluator.GetAvailabilityIntervals(consideredIntervals).Intersect(consideredIntervals);
                TimeIntervalCollection<FinalPointPositions> finalAvailability = m_finalPointAvailability.Intersect(
                    finalPointAvailability);
                TimeIntervalCollection availability = new TimeIntervalCollection();

                for (int i = 0; i < initialAvailability.Count; i++)
                {
                    TimeInterval initialInterval = initialAvailability[i];
                    int startIndex = MapTime(initialInterval.Start, finalAvailability);
                    int stopIndex = MapTime(initialInterval.Stop, finalAvailability);
                    bool startInBounds = true;
                    // A negative start index is the complement of the first final interval after
                    // the shifted start. That interval becomes the first one used, and its start
                    // is back-computed below.
                    if (startIndex < 0)
                    {
                        startInBounds = false;
                        startIndex = ~startIndex;
                    }
                    bool stopInBounds = true;
                    if (stopIndex < 0)
                    {
                        // For the stop, the complement is the first interval after the shifted
                        // stop, so one less is the last interval before it.
                        stopInBounds = false;
                        stopIndex = ~stopIndex;
                        stopIndex--;
                    }

                    // When stopIndex ends below startIndex, nothing is added for this initial
                    // interval. This happens, for example, when both ends map into the same gap.
                    for (int j = startIndex; j <= stopIndex; j++)
                    {
                        TimeInterval<FinalPointPositions> finalInterval = finalAvailability[j];
                        JulianDate start;
                        if (startInBounds && j == startIndex)
                        {
                            start = initialInterval.Start;
                        }
                        else
                        {
                            JulianDate? cachedDate = null;

                            if (m_direction > 0)
                            {
                                cachedDate = m_adjustmentCache.FindTransmitterDate(finalInterval.Start);
                            }
                            else
                            {
                                cachedDate = m_adjustmentCache.FindReceiverDate(finalInterval.Start);
                            }

                            if (cachedDate.HasValue)
                            {
                                start = cachedDate.Value;
                            }
                            else
                            {
                                // Inverse solve: the two evaluators swap roles and the direction
                                // is negated. The duration found, added to the final interval's
                                // start, gives the initial-point time. The initial interval's
                                // bounds clamp the first guess.
                                start = finalInterval.Start
                                        + ComputeAdjustment(finalInterval.Start, m_finalPointEvaluator,
                                                            m_initialPointEvaluator, initialInterval.Start,
                                                            initialInterval.Stop, -m_direction,
                                                            m_lightTravelTimeConvergenceTolerance);
                            }

                            // Pairs are stored as (transmitter, receiver). With positive direction
                            // the initial point transmits, so its time comes first.
                            if (m_direction > 0)
                            {
                                m_adjustmentCache.AddDateAdjustment(start, finalInterval.Start);
                            }
                            else
                            {
                                m_adjustmentCache.AddDateAdjustment(finalInterval.Start, start);
                            }
                        }

                        JulianDate stop;
                        if (stopInBounds && j == stopIndex)
                        {
                            stop = initialInterval.Stop;
                        }
                        else
                        {
                            JulianDate? cachedDate = null;

                            if(m_direction > 0)
                            {
                                cachedDate = m_adjustmentCache.FindTransmitterDate(finalInterval.Stop);
                            }
                            else
                            {
                                cachedDate = m_adjustmentCache.FindReceiverDate(finalInterval.Stop);
                            }

                            if (cachedDate.HasValue)
                            {
                                stop = cachedDate.Value;
                            }
                            else
                            {
                                // Same inverse solve for the final interval's stop.
                                stop = finalInterval.Stop
                                        + ComputeAdjustment(finalInterval.Stop, m_finalPointEvaluator,
                                                            m_initialPointEvaluator, initialInterval.Start,
                                                            initialInterval.Stop, -m_direction,
                                                            m_lightTravelTimeConvergenceTolerance);
                            }

                            // Same (transmitter, receiver) order as for the start.
                            if (m_direction > 0)
                            {
                                m_adjustmentCache.AddDateAdjustment(stop, finalInterval.Stop);
                            }
                            else
                            {
                                m_adjustmentCache.AddDateAdjustment(finalInterval.Stop, stop);
                            }
                        }

                        TimeInterval newInterval = new TimeInterval(start, stop);

                        availability.Add(newInterval);
                    }
                }
                return availability;
            }

            /// <summary>
            /// Gets the time intervals that represent date ranges when the object is available.
            /// </summary>
            /// <param name="consideredIntervals">The intervals to be considered.</param>
            /// <returns>The available intervals.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return GetAvailability(consideredIntervals, null);
            }

            #endregion

            #region Time Mapping

            /// <summary>
            /// Finds which final-point availability interval holds the light-time-shifted date. It
            /// returns that index, or the bitwise complement of the index where the shifted date
            /// would be inserted, in the manner of List.BinarySearch. Each boundary test uses the
            /// final point's position at the boundary itself, and that position is kept in the
            /// interval's FinalPointPositions.
            /// </summary>
            private int MapTime(JulianDate timeToMap,
                                TimeIntervalCollection<FinalPointPositions> intervals)
            {
                // MaxValue and MinValue cannot be shifted, so they map only to an interval open at
                // that end. MaxValue gives the last index if that interval stops at MaxValue, else
                // ~Count. MinValue gives 0 if the first interval starts at MinValue, else -1,
                // which is ~0.
                if (timeToMap.IsIdentical(JulianDate.MaxValue))
                {
                    if (intervals.Count > 0)
                    {
                        JulianDate start = intervals[intervals.Count - 1].Stop;
                        if (start.IsIdentical(JulianDate.MaxValue))
                            return intervals.Count - 1;
                    }

                    return ~intervals.Count;
                }
                else if (!timeToMap.IsIdentical(JulianDate.MinValue))
                {
                    // Evaluated once and reused for every boundary test below. Callers must make
                    // sure the initial point is available at timeToMap.
                    Cartesian initialPosition = m_initialPointEvaluator.Evaluate(timeToMap);

                    // This finds the interval holding the unshifted time. The shifted time may lie
                    // in that interval, in a later one for positive direction, or in an earlier
                    // one for negative.
                    int map = intervals.IndexOf(timeToMap);

                    if (map >= 0)
                    {
                        TimeInterval<FinalPointPositions> interval = intervals[map];
                        // Holders are created lazily. FinalPointPositions is a class, so the ref
                        // arguments below write the boundary position into the holder object
                        // itself, and later calls reuse it instead of evaluating the final point
                        // again.
                        if (interval.Data == null)
                        {
                            interval = interval.ChangeData(new FinalPointPositions());
                            intervals.Add(interval);
                        }

                        // If the signal still meets the final point before this interval stops
                        // (positive) or after it starts (negative), the unshifted interval is the
                        // answer.
                        if ((m_direction > 0 && AdjustedTimeIsBefore(timeToMap, initialPosition, interval.Stop, ref interval.Data.Stop))
                            || (m_direction < 0 && AdjustedTimeIsAfter(timeToMap, initialPosition, interval.Start, ref interval.Data.Start)))
                            return map;

                        // For positive direction the scan continues from the next interval. For
                        // negative direction the decrement below moves it to the previous one.
                        if (m_direction > 0)
                            map += m_direction;
                    }
                    else
                    {
                        // Not inside any interval: ~map is the first interval after the time,
                        // where a forward scan begins.
                        map = ~map;
                    }

                    if (m_direction < 0)
                        --map;

                    // Walks in the signal's direction. It returns the index when the shifted time
                    // falls within an interval. It stops early when the shifted time falls before
                    // the start (positive) or after the stop (negative), because it then lies in a
                    // gap.
                    while (map < intervals.Count && map >= 0)
                    {
                        TimeInterval<FinalPointPositions> interval = intervals[map];
                        if (interval.Data == null)
                        {
                            interval = interval.ChangeData(new FinalPointPositions());
                            intervals.Add(interval);
                        }

                        if (AdjustedTimeIsAfter(timeToMap, initialPosition, interval.Start, ref interval.Data.Start)
                            && AdjustedTimeIsBefore(timeToMap, initialPosition, interval.Stop, ref interval.Data.Stop))
                            return map;

                        // && binds tighter than ||, so each direction test pairs with its own
                        // boundary check.
                        if (m_direction > 0 &&
                            AdjustedTimeIsBefore(timeToMap, initialPosition, interval.Start, ref interval.Data.Start)
                            || m_direction < 0 &&
                            AdjustedTimeIsAfter(timeToMap, initialPosition, interval.Stop, ref interval.Data.Stop))
                            break;
                        map += m_direction;
                    }

                    // Undoing the backward step makes the complement name the insertion index. A
                    // scan that ran past the first interval ends at -1, becomes 0, and returns ~0.
                    if (m_direction < 0)
                        ++map;

                    return ~map;
                }
                else
                {
                    if (intervals.Count > 0)
                    {
                        if (intervals[0].Start.IsIdentical(JulianDate.MinValue))
                            return 0;
                    }
                    return -1;
                }
            }

            #endregion

            #region ICloneableWithContext Members

            /// <summary>
            /// Creates a copy of the current instance.
            /// </summary>
            /// <param name="context">The context.</param>
            /// <returns>
            /// A copy of the current instance.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new LightTravelTimeEvaluator(this, context);
            }
            #endregion

            #region IDisposable Members

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_initialPointEvaluator.Dispose();
                    m_finalPointEvaluator.Dispose();
                }
            }

            #endregion

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe.  This instance
            /// keeps a cache of computed times, so it is never thread safe.
            /// </summary>
            public override bool IsThreadSafe
            {
                get { return false; }
            }

            /// <summary>
            /// Gets a value indicating whether the evaluator may return a different 
            /// value for different dates.  This instance always does.
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            #region ICachingEvaluator Members

            /// <summary>
            /// Stores the solved pair in (transmitter, receiver) order, so a later Evaluate at the
            /// same date returns it from the cache.
            /// </summary>
            public override Duration EvaluateAndRemember(JulianDate date)
            {
                Duration lightTravelTime = Evaluate(date);
                if (m_direction > 0)
                {
                    m_adjustmentCache.AddDateAdjustment(date, date.Add(lightTravelTime));
                }
                else
                {
                    m_adjustmentCache.AddDateAdjustment(date.Add(lightTravelTime), date);
                }
                return lightTravelTime;
            }

            public override System.IDisposable PushAdjustmentCache()
            {
                m_adjustmentCache.Push();
                return base.PushAdjustmentCache();
            }

            public override void PopAdjustmentCache()
            {
                m_adjustmentCache.Pop();
            }

            /// <summary>
            /// Only the cached boundary positions are dropped. The date pairs stay in
            /// m_adjustmentCache, which has its own ClearCache.
            /// </summary>
            public void ClearCache()
            {
                foreach(TimeInterval<FinalPointPositions> interval in m_finalPointAvailability)
                {
                    if(interval.Data != null)
                    {
                        interval.Data.Start = null;
                        interval.Data.Stop = null;
                    }
                }
            }
            #endregion

            #region Private Fields

            private PointEvaluator m_initialPointEvaluator;
            private PointEvaluator m_finalPointEvaluator;
            private int m_direction;
            private double m_lightTravelTimeConvergenceTolerance;
            private TimeAdjustmentCache m_adjustmentCache;
            private TimeIntervalCollection<FinalPointPositions> m_finalPointAvailability;
            #endregion
        }

        /// <summary>
        /// This is a cache to keep track of times that have already been computed for speeding the calculations up later on.
        /// </summary>
        private sealed class TimeAdjustmentCache : ICachingEvaluator
        {
            /// <summary>
            /// The two lists are parallel: entry i of each forms one transmit/receive date pair, so
            /// they must always be added to and truncated together. Lookups scan linearly for an
            /// equal date, and with duplicates the first match wins.
            /// </summary>
            private List<JulianDate> m_transmitterTimes;
            private List<JulianDate> m_receiverTimes;
            private Stack<int> m_indexStack = new Stack<int>();

            private TimeAdjustmentCache()
            {
                m_transmitterTimes = new List<JulianDate>();
                m_receiverTimes = new List<JulianDate>();
            }

            private TimeAdjustmentCache(TimeAdjustmentCache existingInstance, CopyContext context)
            {
                // Registered under the original before the lists are copied, so UpdateReference
                // calls in the same context can return this copy. The push stack is not copied, so
                // a copy starts with no marks.
                context.AddObjectMapping(existingInstance, this);
                m_transmitterTimes = new List<JulianDate>(existingInstance.m_transmitterTimes);
                m_receiverTimes = new List<JulianDate>(existingInstance.m_receiverTimes);
            }

            public static TimeAdjustmentCache Create(Point transmitter, Point receiver, 
                ReferenceFrame inertialFrame, double lightTravelTimeConvergenceTolerance, EvaluatorGroup group)
            {
                return group.CreateEvaluator(Create, transmitter, receiver, inertialFrame, lightTravelTimeConvergenceTolerance);
            }

            /// <summary>
            /// The arguments are unused; this always builds an empty cache.
            /// </summary>
            static TimeAdjustmentCache Create(EvaluatorGroup group, Point transmitter, Point receiver,
                ReferenceFrame inertialFrame, double lightTravelTimeConvergenceTolerance)
            {
                return new TimeAdjustmentCache();
            }

            public void AddDateAdjustment(JulianDate transmitterDate, JulianDate receiverDate)
            {
                m_transmitterTimes.Add(transmitterDate);
                m_receiverTimes.Add(receiverDate);
            }

            public JulianDate? FindTransmitterDate(JulianDate receiverDate)
            {
                int index = m_receiverTimes.IndexOf(receiverDate);
                if (index >= 0)
                {
                    return m_transmitterTimes[index];
                }
                return null;
            }

            public JulianDate? FindReceiverDate(JulianDate transmitterDate)
            {
                int index = m_transmitterTimes.IndexOf(transmitterDate);
                if (index >= 0)
                {
                    return m_receiverTimes[index];
                }
                return null;
            }

            /// <summary>
            /// Marks the current length. Pop discards every pair added since, so pairs added after
            /// a Push can be dropped as a group. Push and Pop must be balanced; Pop with no mark
            /// throws InvalidOperationException from Stack.
            /// </summary>
            public void Push()
            {
                m_indexStack.Push(m_receiverTimes.Count);
            }

            public void Pop()
            {
                int index = m_indexStack.Pop();
                m_receiverTimes.RemoveRange(index, m_receiverTimes.Count - index);
                m_transmitterTimes.RemoveRange(index, m_transmitterTimes.Count - index);
            }

            #region ICaching Evaluator Members


            public void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public IEvaluator GetCachingWrapper()
            {
                return this;
            }

            #endregion

            #region IAvailability Members

            /// <summary>
            /// The cache never limits when anything is available.
            /// </summary>
            public bool IsAvailable(JulianDate date)
            {
                return true;
            }

            public TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Gets the intervals considered available for this instance.
            /// </summary>
            /// <value>The availability.</value>
            public TimeIntervalCollection AvailabilityIntervals
            {
                get { return TimeIntervalCollection.Infinite; }
            }

            #endregion

            #region IThreadAware Members

            /// <summary>
            /// Gets a value indicating whether this instance is thread safe.  An instance will not be thread safe if, 
            /// for example, it is an interpolator and uses an IState in its calculate function.  If this value is false, 
            /// trying to evaluate this instance on multiple threads may result in undefined behavior.  To get a thread safe copy of an evaluator,
            /// use a <see cref="ThreadSafeEvaluatorGroup" />.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is thread safe; otherwise, <c>false</c>.
            /// </value>
            public bool IsThreadSafe
            {
                get { return false; }
            }

            #endregion

            #region ICloneableWithContext Members

            /// <summary>
            /// Creates a copy of the current instance.
            /// </summary>
            /// <param name="context">The context.</param>
            /// <returns>
            /// A copy of the current instance.
            /// </returns>
            public object Clone(CopyContext context)
            {
                return new TimeAdjustmentCache(this, context);
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
            }

            #endregion

            #region ICachingEvaluator Members

            /// <summary>
            /// Used to clear the contents of the caching evaluator.
            /// </summary>
            public void ClearCache()
            {
                // The marks are cleared too, so a Pop without a fresh Push throws afterwards.
                m_indexStack.Clear();
                m_transmitterTimes.Clear();
                m_receiverTimes.Clear();
            }

            #endregion
        }

        #endregion
    }
}
