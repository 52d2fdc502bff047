using System;
using System.Collections.Generic;

using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Determines time intervals in which a signal can be transmitted between two locations subject 
    /// to a set of <see cref="AccessConstraint">constraints</see>.
    /// </summary>
    /// <para>
    /// An AccessComputation computes the intervals of time in which a communication signal can be
    /// transmitted between a transmit point and receive point subject to a potentially complex set of
    /// constraints. An AccessComputation computes the intervals of time for which signal transmission is
    /// physically possible. Each point, or location, must supply an access constraint if those constraints
    /// need to be evaluated. The location passed into the constrained object for evaluation depends upon the
    /// type of constraint. For example, a line of sight constraint will use the positions of the points being
    /// constrained, whereas an elevation constraint will use the position of the point constraining the
    /// constrained point (i.e. the horizon).
    /// </para>
    /// <para>
    /// AccessComputation uses the following parameters to control its behavior:
    /// <list type="Bullet">
    /// <item>
    ///     <see cref="EventTimes">EventTimes</see> - Determines whether the time interval calculated should correspond
    ///     to the time at which the signal should be transmitted, or the time at which the signal should arrive.
    /// </item>
    /// <item>
    ///     <see cref="Receiver"/> and <see cref="Transmitter"/> - Define the ends of the signal link, and which of
    ///     the point's constraints should be locally evaluated.
    /// </item>
    /// <item>
    ///     <see cref="ReceiverConstraints"/> and <see cref="TransmitterConstraints"/> - The sets of <see cref="AccessConstraint">constraints</see>
    ///     which should be evaluated at the receiver and transmitter of the signal.  In addition to these
    ///     local constraints, the constraints on the <see cref="Receiver">receiving</see> and <see cref="Transmitter">transmitting</see>
    ///     objects themselves will also be evaluated, if those objects support the <see cref="IAccessConstraintsService"/>.
    /// </item>
    /// <item>
    ///     <see cref="Model"/> - Defines how the signal, and therefore each constraint, should be evaluated for
    ///     light travel time, aberration, or neither.
    /// </item>
    /// <item>
    ///     <see cref="CalculateCompleteIntervalsPerConstraint"/> - By default, AccessComputation will compute a single
    ///     set of intervals which indicate where signal transmission is possible.  Setting the
    ///     CalculateCompleteIntervalsPerConstraint property to 
    ///     <b>true</b> will cause AccessComputation to 
    ///     additionally compute the set of intervals for each constraint individually.  This
    ///     is generally only used in visualization or debugging scenarios.
    /// </item>
    /// </list>
    /// 
    /// Light travel time and aberration are modeled using the <see cref="TransmitterVelocityVectorForAberration"/>,
    /// <see cref="ReceiverVelocityVectorForAberration"/>, <see cref="InertialFrameForLightTravel"/>, and
    /// <see cref="LightTravelTimeConvergenceTolerance"/> parameters.
    ///</para>
    public class AccessComputation : DefinitionalObject
    {
        #region Fields

        private AccessEventTimes m_accessEventTimes;
        private IServiceProvider m_transmitter;
        private IServiceProvider m_receiver;
        private bool m_calculateCompleteIntervalsPerConstraint;

        private AccessSignalModel m_signalModel;

        /// <summary>
        /// Both collections are created here and replaced only in the copy constructor, so their
        /// getters do not return null.
        /// </summary>
        private AccessConstraintCollection m_transmitterConstraints = new AccessConstraintCollection();
        private AccessConstraintCollection m_receiverConstraints = new AccessConstraintCollection();
        private double m_lightTravelTimeConvergenceTolerance = 5e-05;

        private ReferenceFrame m_inertialReferenceFrame;
        private VectorVelocity m_receiverVelocityVectorForAberration;
        private VectorVelocity m_transmitterVelocityVectorForAberration;
        private JulianDateFunctionSampling m_sampling = new JulianDateFunctionSampling();
        /// <summary>
        /// While true, each constraint's own sampling is replaced by Sampling in
        /// GetConfiguredConstraint.
        /// </summary>
        private bool m_overrideConstraintSampling = true;

        #endregion

        #region ComputationProperties

        /// <summary>
        /// Gets or sets the service interface which is the spatial location of the signal transmitter.
        /// </summary>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public IServiceProvider Transmitter
        {
            get { return m_transmitter; }
            set
            {
                // ThrowIfFrozen runs before the assignment, so a frozen computation is never
                // changed.
                ThrowIfFrozen();
                m_transmitter = value;
            }
        }

        /// <summary>
        /// Gets or sets the service interface which is the spatial location of the signal receiver.
        /// </summary>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public IServiceProvider Receiver
        {
            get { return m_receiver; }
            set
            {
                ThrowIfFrozen();
                m_receiver = value;
            }
        }

        /// <summary>
        /// Gets the set of access constraints used to define the time at which communication can occur
        /// between the transmitter and receiver and at the transmitter point.
        ///  </summary>
        public AccessConstraintCollection TransmitterConstraints
        {
            get { return m_transmitterConstraints; }
        }

        /// <summary>
        /// Gets the set of access constraints used to define the time at which communication can occur
        /// between the transmitter and receiver and at the receiver point.
        ///  </summary>
        public AccessConstraintCollection ReceiverConstraints
        {
            get { return m_receiverConstraints; }
        }

        /// <summary>
        /// Gets or sets the model to use in calculating access.  
        /// </summary>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public AccessSignalModel Model
        {
            get { return m_signalModel; }
            set
            {
                ThrowIfFrozen();
                m_signalModel = value;
            }
        }


        /// <summary>
        /// Gets or sets which event times should be computed.  
        /// </summary>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public AccessEventTimes EventTimes
        {
            get { return m_accessEventTimes; }
            set
            {
                ThrowIfFrozen();
                m_accessEventTimes = value;
            }
        }

        /// <summary>
        /// Gets or sets the convergence tolerance to use when computing light travel time. 
        /// </summary>
        /// <remarks>
        /// If <see cref="Model" /> is set to InstantaneousLightTime then the LightTravelTimeConvergenceTolerance has
        /// no effect. 
        /// </remarks>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        /// <exception cref="ArgumentOutOfRangeException">The attempted value of the property was less than or equal to zero.</exception>
        public double LightTravelTimeConvergenceTolerance
        {
            get { return m_lightTravelTimeConvergenceTolerance; }
            set
            {
                ThrowIfFrozen();
                // Zero is rejected along with negative values.
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyMustBePositive);
                }

                m_lightTravelTimeConvergenceTolerance = value;
            }
        }

        /// <summary>
        /// Gets or sets the inertial frame used when computing light travel times.  This inertial frame
        /// is used as the relativistic inertial frame of reference when computing link light travel times.
        /// Thus, this frame needs to extend from both the transmit and receive points.
        /// </summary>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public ReferenceFrame InertialFrameForLightTravel
        {
            get { return m_inertialReferenceFrame; }
            set
            {
                ThrowIfFrozen();
                m_inertialReferenceFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the transmit event velocity vector used to compute aberration.  This
        /// vector is based upon the aberration correcting velocity of the transmitter.  
        /// </summary>
        /// <remarks>
        /// This velocity is defined from the actual aberration correction point
        /// to the <see cref="InertialFrameForLightTravel"/> frame, with the observation
        /// extending towards the aberration correction point.  The velocity
        /// vector is then defined as the direction the aberration correcting point is
        /// headed with respect to the inertial frame, with the magnitude of the velocity
        /// vector indicating how quickly that point is moving.  Relativistic effects are 
        /// ignored when defining the magnitude of the velocity vector. 
        /// </remarks>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public VectorVelocity TransmitterVelocityVectorForAberration
        {
            get { return m_transmitterVelocityVectorForAberration; }
            set
            {
                ThrowIfFrozen();
                m_transmitterVelocityVectorForAberration = value;
            }
        }

        /// <summary>
        /// Gets or sets the receive event velocity vector used to compute aberration.  This
        /// vector is based upon the aberration correcting velocity of the receiver.  
        /// </summary>
        /// <remarks>
        /// This velocity is defined from the actual aberration correction point
        /// to the <see cref="InertialFrameForLightTravel"/> frame, with the observation
        /// extending towards the aberration correction point.  The velocity
        /// vector is then defined as the direction the aberration correcting point is
        /// headed with respect to the inertial frame, with the magnitude of the velocity
        /// vector indicating how quickly that point is moving.  Relativistic effects are 
        /// ignored when defining the magnitude of the velocity vector. 
        /// </remarks>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public VectorVelocity ReceiverVelocityVectorForAberration
        {
            get { return m_receiverVelocityVectorForAberration; }
            set
            {
                ThrowIfFrozen();
                m_receiverVelocityVectorForAberration = value;
            }
        }

        /// <summary>
        /// Gets or sets whether complete intervals for each constraint should be computed in addition to the overall intervals.  
        /// By default, that value is <b>false</b>.
        /// </summary>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public bool CalculateCompleteIntervalsPerConstraint
        {
            get { return m_calculateCompleteIntervalsPerConstraint; }
            set
            {
                ThrowIfFrozen();
                m_calculateCompleteIntervalsPerConstraint = value;
            }
        }

        /// <summary>
        /// Gets the sampling configuration used to determine when to compute constraint satisfaction.
        /// </summary>
        public JulianDateFunctionSampling Sampling
        {
            get { return m_sampling; }
        }

        /// <summary>
        /// Gets or sets whether to ignore the sampling requested for each constraint and instead use the
        /// <see cref="Sampling"/> of this computation.  By default, that value is <b>true</b>.
        /// </summary>
        /// <exception cref="PropertyChangeInvalidException">The object is frozen (<see cref="DefinitionalObject.IsFrozen">IsFrozen</see> is <b>true</b>).</exception>
        public bool OverrideConstraintSampling
        {
            get { return m_overrideConstraintSampling; }
            set
            {
                ThrowIfFrozen();
                m_overrideConstraintSampling = value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        ///  Initializes a new instance of the <see cref="AccessComputation"/> class.
        /// </summary>
        public AccessComputation()
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="AccessComputation"/> class by performing a deep copy
        ///  from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The object to copy.</param>
        /// <param name="context">The context for the copy operation.</param>
        protected AccessComputation(AccessComputation existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_accessEventTimes = existingInstance.m_accessEventTimes;
            m_calculateCompleteIntervalsPerConstraint = existingInstance.m_calculateCompleteIntervalsPerConstraint;
            // The frame, the ends and the velocity vectors are not owned. They are only remapped
            // through the context, and otherwise stay shared with the source.
            m_inertialReferenceFrame = context.UpdateReference(existingInstance.m_inertialReferenceFrame);
            m_lightTravelTimeConvergenceTolerance = existingInstance.m_lightTravelTimeConvergenceTolerance;
            m_overrideConstraintSampling = existingInstance.m_overrideConstraintSampling;
            m_receiver = context.UpdateReference(existingInstance.m_receiver);
            m_receiverVelocityVectorForAberration = context.UpdateReference(existingInstance.m_receiverVelocityVectorForAberration);
            m_signalModel = existingInstance.m_signalModel;
            m_transmitter = context.UpdateReference(existingInstance.m_transmitter);
            m_transmitterVelocityVectorForAberration = context.UpdateReference(existingInstance.m_transmitterVelocityVectorForAberration);

            m_sampling = context.UpdateReference(existingInstance.m_sampling);
            // UpdateReference hands back the same instance when the context holds no copy of it.
            // The sampling is owned by this computation and frozen with it, so in that case it is
            // cloned rather than shared with the source.
            if (ReferenceEquals(m_sampling, existingInstance.m_sampling))
            {
                m_sampling = (JulianDateFunctionSampling)existingInstance.m_sampling.Clone(context);
            }

            m_transmitterConstraints = context.UpdateReference(existingInstance.m_transmitterConstraints);
            // The same rule applies as for the sampling. An unmapped constraint collection is
            // cloned so the copy can add or remove constraints without touching the source's
            // collection.
            if (ReferenceEquals(m_transmitterConstraints, existingInstance.m_transmitterConstraints))
            {
                m_transmitterConstraints = (AccessConstraintCollection)existingInstance.m_transmitterConstraints.Clone(context);
            }

            m_receiverConstraints = context.UpdateReference(existingInstance.m_receiverConstraints);
            // As above, an unmapped receiver collection is cloned rather than shared.
            if (ReferenceEquals(m_receiverConstraints, existingInstance.m_receiverConstraints))
            {
                m_receiverConstraints = (AccessConstraintCollection)existingInstance.m_receiverConstraints.Clone(context);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        ///  Performs a deep copy of an AccessComputation instance.
        /// </summary>
        /// <param name="context">The context for the copy operation.</param>
        /// <returns>The copy.</returns>
        public override object Clone(CopyContext context)
        {
            return new AccessComputation(this, context);
        }

        /// <inheritdoc />
        public override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // Every reference field is listed, owned or not; keep this in step with the copy
            // constructor.
            enumerator.Enumerate(m_inertialReferenceFrame);
            enumerator.EnumerateAnyObject(m_receiver);
            enumerator.Enumerate(m_receiverConstraints);
            enumerator.Enumerate(m_receiverVelocityVectorForAberration);
            enumerator.Enumerate(m_sampling);
            enumerator.EnumerateAnyObject(m_transmitter);
            enumerator.Enumerate(m_transmitterConstraints);
            enumerator.Enumerate(m_transmitterVelocityVectorForAberration);
        }

        /// <summary>
        /// Get the hash code for this object's current property values.
        /// </summary>
        /// <returns>The hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCode()
        {
            // This must cover the same fields as CheckForSameDefinition, or equal definitions
            // could hash differently. Object fields are hashed by definition; enums and values are
            // hashed directly.
            return HashCode.Combine(1432904360,
                                    m_accessEventTimes.GetHashCode(),
                                    m_calculateCompleteIntervalsPerConstraint.GetHashCode(),                                    
                                    GetDefinitionHashCode(m_inertialReferenceFrame),
                                    m_lightTravelTimeConvergenceTolerance.GetHashCode(),
                                    m_overrideConstraintSampling.GetHashCode(),
                                    GetDefinitionHashCode(m_receiver),
                                    GetDefinitionHashCode(m_receiverConstraints),
                                    GetDefinitionHashCode(m_receiverVelocityVectorForAberration),
                                    GetDefinitionHashCode(m_sampling), 
                                    m_signalModel.GetHashCode(),
                                    GetDefinitionHashCode(m_transmitter),
                                    GetDefinitionHashCode(m_transmitterConstraints),
                                    GetDefinitionHashCode(m_transmitterVelocityVectorForAberration));
        }

        /// <summary>
        /// Test whether another definitional object has the same value as this object.
        /// </summary>
        /// <param name="other">The other object against which to compare this one.</param>
        /// <returns><b>true</b> if the current values of this object and <paramref name = "other" /> are identical; otherwise, <b>false</b>.</returns>
        protected override bool CheckForSameDefinition(DefinitionalObject other)
        {
            var otherAccessComputation = other as AccessComputation;
            // Objects are compared by definition rather than by reference; the tolerance is
            // compared exactly.
            return otherAccessComputation != null &&
                   m_accessEventTimes == otherAccessComputation.m_accessEventTimes &&
                   m_calculateCompleteIntervalsPerConstraint == otherAccessComputation.m_calculateCompleteIntervalsPerConstraint &&
                   AreSameDefinition(m_inertialReferenceFrame, otherAccessComputation.m_inertialReferenceFrame) &&
                   m_lightTravelTimeConvergenceTolerance == otherAccessComputation.m_lightTravelTimeConvergenceTolerance &&
                   m_overrideConstraintSampling == otherAccessComputation.m_overrideConstraintSampling &&
                   AreSameDefinition(m_receiver, otherAccessComputation.m_receiver) &&
                   AreSameDefinition(m_receiverConstraints, otherAccessComputation.m_receiverConstraints) &&
                   AreSameDefinition(m_receiverVelocityVectorForAberration, otherAccessComputation.m_receiverVelocityVectorForAberration) &&
                   AreSameDefinition(m_sampling, otherAccessComputation.m_sampling) &&
                   m_signalModel == otherAccessComputation.m_signalModel &&
                   AreSameDefinition(m_transmitter, otherAccessComputation.m_transmitter) &&
                   AreSameDefinition(m_transmitterConstraints, otherAccessComputation.m_transmitterConstraints) &&
                   AreSameDefinition(m_transmitterVelocityVectorForAberration, otherAccessComputation.m_transmitterVelocityVectorForAberration);
        }

        /// <summary>
        /// Freezes internal aggregated objects, such as sub-parameter collections.
        /// </summary>
        /// <remarks>
        /// Implementations of this method should call the Freeze method of all aggregated
        /// DefinitionalObject instances that are owned by this object (objects for which this object has exclusive
        /// control), and should not call the Freeze method of any non-aggregated
        /// DefinitionalObject instances that are not owned by this object.
        /// </remarks>
        protected override void FreezeAggregatedObjects()
        {
            // Only owned objects are frozen here. The ends, frame and velocity vectors are shared
            // and left to their owners.
            m_sampling.Freeze();
            m_transmitterConstraints.Freeze();
            m_receiverConstraints.Freeze();
        }
        #endregion

        #region ComputationMethods

        /// <summary>
        /// Creates an access query from the Transmitter and Receiver with the given properties.
        /// </summary>
        /// <returns>
        /// Returns a query which combines all constraints on the Transmitter and Receiver
        /// with the links they require.
        /// </returns>
        /// <remarks>
        /// This method does not use the <see cref="Sampling"/> or the <see cref="OverrideConstraintSampling"/> properties to
        /// determine how the constraints are applied.  <see cref="AccessComputation"/> only uses these properties
        /// when actually computing the state of access.
        /// </remarks>
        public AccessQuery CreateQuery()
        {
            var info = GetAllConstraints();
            // A query is refused when no constraint is found: none declared here and none found on
            // the ends or their parents. ComputeIntervals without per-constraint results, and both
            // GetEvaluator overloads, come through here and so throw as well.
            if (!info.GetEnumerator().MoveNext())
            {
                throw new InvalidOperationException(CoreLocalization.AccessHasNoConstraints);
            }

            var additionalConstrainedLinks = new List<KeyValuePair<IServiceProvider, IServiceProvider>>();
            var transmitters = new List<IServiceProvider>();
            var receivers = new List<IServiceProvider>();

            // Always require the base link exist
            additionalConstrainedLinks.Add(new KeyValuePair<IServiceProvider, IServiceProvider>(Transmitter, Receiver));
            // Index 0 of each list is always the end itself; the chaining loops below join every
            // other entry to it.
            transmitters.Add(Transmitter);
            receivers.Add(Receiver);

            foreach (AccessConstraintInformation i in info)
            {
                // Inherited sources may be parents of an end. Each distinct source object is
                // recorded once, so it is chained to its end only once.
                if (i.Source == AccessConstraintSource.InheritedTransmitterConstraint || i.Source == AccessConstraintSource.TransmitterConstraint)
                {
                    if (!transmitters.Contains(i.SourceObject))
                    {
                        transmitters.Add(i.SourceObject);
                    }
                }
                else if (i.Source == AccessConstraintSource.InheritedReceiverConstraint || i.Source == AccessConstraintSource.ReceiverConstraint)
                {
                    if (!receivers.Contains(i.SourceObject))
                    {
                        receivers.Add(i.SourceObject);
                    }
                }

                // A non-link constraint carries no link of its own. One is added between its
                // source object and the opposite end, oriented from transmitter to receiver.
                if (!(i.Constraint is ILinkConstraint))
                {
                    KeyValuePair<IServiceProvider, IServiceProvider> candidateLink = default(KeyValuePair<IServiceProvider, IServiceProvider>);

                    if (ReferenceEquals(i.OtherObject, Transmitter))
                    {
                        candidateLink = new KeyValuePair<IServiceProvider, IServiceProvider>(i.OtherObject, i.SourceObject);
                    }
                    else if (ReferenceEquals(i.OtherObject, Receiver))
                    {
                        candidateLink = new KeyValuePair<IServiceProvider, IServiceProvider>(i.SourceObject, i.OtherObject);
                    }

                    // A default pair has a null Key, so a constraint whose OtherObject is neither
                    // end adds no link. Duplicates are dropped so each pair appears once.
                    if (candidateLink.Key != null && candidateLink.Value != null && !additionalConstrainedLinks.Contains(candidateLink))
                    {
                        additionalConstrainedLinks.Add(candidateLink);
                    }
                }
            }

            // Remove links already covered by link constraints
            foreach (AccessConstraintInformation i in info)
            {
                // A link constraint gets its own configured link in GetConfiguredConstraint, so an
                // always-satisfied link for the same pair would only repeat it. This also removes
                // the base link when a constraint links Transmitter and Receiver directly. It must
                // run after the first loop, which may have added that pair for a non-link
                // constraint.
                if (i.Constraint is ILinkConstraint)
                {
                    if (ReferenceEquals(i.OtherObject, Transmitter))
                    {
                        additionalConstrainedLinks.RemoveAll(value => ReferenceEquals(value.Key, i.OtherObject) && ReferenceEquals(value.Value, i.SourceObject));
                    }
                    else if (ReferenceEquals(i.OtherObject, Receiver))
                    {
                        additionalConstrainedLinks.RemoveAll(value => ReferenceEquals(value.Key, i.SourceObject) && ReferenceEquals(value.Value, i.OtherObject));
                    }
                }
            }

            // Add all required links
            var queries = new List<AccessQuery>();

            foreach (var value in additionalConstrainedLinks)
            {
                // The constrained end passed here only matters for the aberration check. With
                // allowNoAberration true, these links never throw for a missing velocity vector.
                IServiceProvider link = ConfigureLink(value.Key, value.Value, LinkRole.Transmitter, true);
                queries.Add(new AlwaysSatisfiedLinkConstraint(link));
            }

            // Every other transmitter-side source object is joined to Transmitter by an
            // instantaneous link, whatever the Model. Being always satisfied, these links add no
            // restriction to the intervals.
            for (int i = 1; i < transmitters.Count; ++i)
            {
                LinkInstantaneous path = new LinkInstantaneous(transmitters[0], transmitters[i]);
                queries.Add(new AlwaysSatisfiedLinkConstraint(path));
            }

            // The receiver side works the same way: each further source object is joined to
            // Receiver instantaneously.
            for (int i = 1; i < receivers.Count; ++i)
            {
                LinkInstantaneous path = new LinkInstantaneous(receivers[0], receivers[i]);
                queries.Add(new AlwaysSatisfiedLinkConstraint(path));
            }

            // Add the configured constraints.
            foreach (var value in info)
            {
                // Constraints keep the EvaluationOrder sort from GetAllConstraints. Each one added
                // is a configured copy, so the constraints in the collections are not changed.
                var constraint = GetConfiguredConstraint(value);
                queries.Add(constraint);
            }

            // Build And query from links and constraints
            var andQuery = new AccessQueryAnd(queries);
            return andQuery;
        }

        /// <summary>
        /// Computes the time intervals in which the event can take place.  By default, the event time points
        /// specified by the <see cref="EventTimes"/> property will be reported in the Satisfaction interval.
        /// </summary>
        /// <param name="start">The start time over which the constraint should be evaluated.</param>
        /// <param name="end">The end time over which the constraint should be evaluated.</param>
        /// <returns>Returns an AccessEvaluationResult containing the intervals and additional information</returns>
        public AccessEvaluationResult ComputeIntervals(JulianDate start, JulianDate end)
        {
            return ComputeIntervals(start, end, null);
        }

        /// <summary>
        /// Computes the time intervals in which the event can take place.  By default, the event time points
        /// specified by the <see cref="EventTimes"/> property will be reported in the Satisfaction interval.
        /// </summary>
        /// <param name="start">The start time over which the constraint should be evaluated.</param>
        /// <param name="end">The end time over which the constraint should be evaluated.</param>
        /// <param name="tracker"> Reports the approximate progress of this computation.</param>
        /// <returns>Returns an AccessEvaluationResult containing the intervals and additional information</returns>
        public AccessEvaluationResult ComputeIntervals(JulianDate start, JulianDate end, ITrackCalculationProgress tracker)
        {
            // The single interval runs from start to end.
            return ComputeIntervals(new TimeIntervalCollection(new TimeInterval(start, end)), tracker);
        }

        /// <summary>
        /// Computes the time intervals in which the event can take place.  By default, the event time points
        /// specified by the <see cref="EventTimes"/> property will be reported in the Satisfaction interval.
        /// </summary>
        /// <param name="computationIntervals">Time intervals over which the constraint computation should be evaluated.</param>
        /// <returns>Returns an AccessEvaluationResult containing the intervals and additional information</returns>
        public AccessEvaluationResult ComputeIntervals(TimeIntervalCollection computationIntervals)
        {
            return ComputeIntervals(computationIntervals, null);
        }

        /// <summary>
        /// Evaluates each constraint on its own over the full computation intervals, then combines
        /// the results. This is used only when CalculateCompleteIntervalsPerConstraint is set.
        /// </summary>
        private AccessEvaluationResult CalculatePerConstraintIntervals(TimeIntervalCollection computationIntervals, ITrackCalculationProgress tracker)
        {
            AccessEvaluationResult result = new AccessEvaluationResult();
            result.ConstraintResults = new AccessConstraintEvaluationResultCollection();
            // The overall intervals start as the whole requested span and are narrowed constraint
            // by constraint. With no constraints, the input comes back as satisfied with no
            // unknown intervals, rather than the exception CreateQuery raises.
            result.OverallSatisfactionIntervals = computationIntervals;
            result.OverallUnknownIntervals = new TimeIntervalCollection();

            List<AccessConstraintInformation> info = GetAllConstraints();
            var averageTracker = new AverageSubCalculationProgress(tracker);

            // All sub-trackers are made before any evaluation, each with weight 1, so every
            // constraint counts equally toward the averaged progress.
            ITrackCalculationProgress[] trackers = new ITrackCalculationProgress[info.Count];
            for (int i = 0; i < info.Count; ++i)
            {
                trackers[i] = averageTracker.ForSubCalculation(1);
            }

            // Cancellation is only checked between constraints, so a constraint already being
            // evaluated runs to its end. A cancelled run returns null, not partial results.
            for (int i = 0; i < info.Count && !averageTracker.CancellationPending; ++i)
            {
                AccessConstraintInformation c = info[i];
                AccessConstraint constraint = GetConfiguredConstraint(c);

                // Which point the constraint is also defined at drives evaluation location
                IServiceProvider evaluationPoint;
                // For a constraint on the reporting side, the evaluation point is its source
                // object. That object may be a parent of the end rather than the end itself.
                if (EventTimes == AccessEventTimes.ReportTransmitterEventTimes)
                {
                    // We evaluate the transmitter unless the Receiver is the only constrained object
                    evaluationPoint = ReferenceEquals(c.OtherObject, Receiver) ? c.SourceObject : Transmitter;
                }
                else
                {
                    // We evaluate the receiver unless the transmitter is the only constrained object
                    evaluationPoint = ReferenceEquals(c.OtherObject, Transmitter) ? c.SourceObject : Receiver;
                }

                List<AccessQuery> queries = new List<AccessQuery>();
                queries.Add(constraint);

                // Link constraints already carry their link from GetConfiguredConstraint. Only
                // other constraints get one added, built with allowNoAberration so a missing
                // velocity vector does not throw here.
                if (!(constraint is ILinkConstraint))
                {
                    // Add always satisfied base link constraint so errors are correctly gathered
                    IServiceProvider link = ConfigureLink(c, true);
                    queries.Add(new AlwaysSatisfiedLinkConstraint(link));
                }

                ITrackCalculationProgress localTracker = trackers[i];

                AccessQueryAnd andQuery = new AccessQueryAnd(queries);
                // Each constraint gets its own evaluator over the same computationIntervals. Its
                // own result therefore does not depend on the other constraints; only the overall
                // intervals combine them.
                var evaluator = andQuery.GetEvaluator(evaluationPoint);
                AccessQueryResult r = evaluator.Evaluate(computationIntervals, localTracker);

                AccessConstraintEvaluationResult eval = new AccessConstraintEvaluationResult();
                eval.Constraint = c.Constraint;
                eval.SatisfactionIntervals = r.SatisfactionIntervals;
                eval.UnknownIntervals = r.UnknownIntervals;
                eval.Source = c.Source;
                result.ConstraintResults.Add(eval);

                // Each intersection narrows the overall intervals: [0,10] meeting [2,5] and then
                // [4,8] leaves [4,5]. Unknown intervals from every constraint are pooled with Add.
                result.OverallSatisfactionIntervals = result.OverallSatisfactionIntervals.Intersect(eval.SatisfactionIntervals);
                result.OverallUnknownIntervals.Add(eval.UnknownIntervals);
            }

            if (averageTracker.CancellationPending)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Computes the time intervals in which the event can take place.  By default, the event time points
        /// specified by the <see cref="EventTimes"/> property will be reported in the Satisfaction interval.
        /// </summary>
        /// <param name="computationIntervals">
        /// Time intervals over which the constraint computation should be evaluated.
        /// </param>
        /// <param name="tracker"> Reports the approximate progress of this computation.</param>
        /// <returns>
        /// Returns an AccessEvaluationResult containing the intervals and additional information
        /// </returns>
        public AccessEvaluationResult ComputeIntervals(TimeIntervalCollection computationIntervals, ITrackCalculationProgress tracker)
        {
            // This path evaluates constraints one by one and never calls CreateQuery, so it also
            // runs when there are no constraints.
            if (CalculateCompleteIntervalsPerConstraint)
            {
                return CalculatePerConstraintIntervals(computationIntervals, tracker);
            }
            else
            {
                // Which point the constraint is also defined at drives evaluation location
                IServiceProvider evaluationPoint = EventTimes == AccessEventTimes.ReportTransmitterEventTimes ?
                        Transmitter : Receiver;

                // Get the query and evaluate it
                AccessQuery query = CreateQuery();
                // Evaluating at Transmitter or Receiver according to EventTimes makes the
                // intervals that end's event times.
                var evaluator = query.GetEvaluator(evaluationPoint);

                AccessQueryResult result = evaluator.Evaluate(computationIntervals, tracker);

                AccessEvaluationResult aer = null;
                // A null from the evaluator is passed on as a null result.
                if (result != null)
                {
                    aer = new AccessEvaluationResult();
                    aer.OverallSatisfactionIntervals = result.SatisfactionIntervals;
                    aer.OverallUnknownIntervals = result.UnknownIntervals;
                    aer.Transmitter = Transmitter;
                    aer.Receiver = Receiver;
                }

                return aer;
            }
        }

        /// <summary>
        /// Provides an evaluator for calculating this access using a scoped local evaluation group.
        /// </summary>
        /// <returns>The evaluator</returns>
        public AccessEvaluator GetEvaluator()
        {
            AccessEvaluator evaluator;

            // The group lives only for this call. It is disposed when the using block ends, before
            // the evaluator is returned.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                evaluator = GetEvaluator(group);
            }

            return evaluator;
        }

        /// <summary>
        /// Provides an evaluator for calculating this access using a given thread safety interface.
        /// </summary>
        /// <param name="group">The group that ensures thread safety.</param>
        /// <returns>The evaluator</returns>
        public AccessEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Which point the constraint is also defined at drives evaluation location
            IServiceProvider evaluationPoint = EventTimes == AccessEventTimes.ReportTransmitterEventTimes ?
                                               Transmitter : Receiver;

            return CreateQuery().GetEvaluator(evaluationPoint, group);
        }
        #endregion

        #region Internal Helpers

        /// <summary>
        /// Describes a constraint, where it came from, and the objects it applies to.
        /// </summary>
        private class AccessConstraintInformation
        {
            /// <summary>
            /// SourceObject is the end, or a parent of it, where the constraint was found.
            /// OtherObject is always the opposite end itself, never a parent.
            /// </summary>
            public AccessConstraint Constraint;
            public AccessConstraintSource Source;
            public IServiceProvider SourceObject;
            public IServiceProvider OtherObject;
        }

        private IServiceProvider GetTransmitter(AccessConstraintInformation info)
        {
            // OtherObject is the opposite end recorded in GetAllConstraints. When it is the
            // Receiver, the source (Transmitter or one of its parents) transmits.
            if (ReferenceEquals(Receiver, info.OtherObject))
            {
                // The constrained object is the transmitter
                return info.SourceObject;
            }
            else
            {
                // The constrained object is the receiver
                return info.OtherObject;
            }
        }

        private IServiceProvider GetReceiver(AccessConstraintInformation info)
        {
            // This mirrors GetTransmitter: when OtherObject is the Transmitter, the source
            // (Receiver or one of its parents) receives.
            if (ReferenceEquals(Transmitter, info.OtherObject))
            {
                // The constrained object is the receiver
                return info.SourceObject;
            }
            else
            {
                // The constrained object is the transmitter
                return info.OtherObject;
            }
        }

        private LinkRole GetConstrainedLinkEnd(AccessConstraintInformation info)
        {
            // Returns the end the constraint sits on, not OtherObject's role. If Transmitter and
            // Receiver are the same reference, the first branch wins.
            if (ReferenceEquals(info.OtherObject, Receiver))
            {
                // The constrained object is the transmitter
                return LinkRole.Transmitter;
            }
            else if (ReferenceEquals(info.OtherObject, Transmitter))
            {
                // The constrained object is the receiver
                return LinkRole.Receiver;
            }
            else
            {
                // Reached only when OtherObject is neither end.
                throw new UnsupportedCaseException();
            }
        }

        private IServiceProvider ConfigureLink(AccessConstraintInformation info, bool allowNoAberration)
        {
            // Define link between transmitter and receiver using correct definition for locations involved
            IServiceProvider transmitter = GetTransmitter(info);
            IServiceProvider receiver = GetReceiver(info);
            LinkRole constrainedLinkEnd = GetConstrainedLinkEnd(info);

            return ConfigureLink(transmitter, receiver, constrainedLinkEnd, allowNoAberration);
        }

        private IServiceProvider ConfigureLink(IServiceProvider transmitter, IServiceProvider receiver, LinkRole constrainedLinkEnd, bool allowNoAberration)
        {
            IServiceProvider link;
            // Model picks the link type; any value outside these three cases throws
            // UnsupportedCaseException.
            switch (Model)
            {
                case AccessSignalModel.TruePosition:
                    // TruePosition ignores the frame, the tolerance and both velocity vectors.
                    link = new LinkInstantaneous(transmitter, receiver);
                    break;

                case AccessSignalModel.ApparentPositionWithLightTravelTime:
                    // Light travel time only; neither velocity vector is used here.
                    link = new LinkSpeedOfLight(transmitter, receiver,
                        InertialFrameForLightTravel, LightTravelTimeConvergenceTolerance);
                    break;

                case AccessSignalModel.ApparentPositionWithLightTravelTimeAndAberration:
                    // Only links for link constraints pass false. A velocity vector is then
                    // required only for the constrained end, so a receiver-side constraint still
                    // runs with TransmitterVelocityVectorForAberration null.
                    if (!allowNoAberration)
                    {
                        if (TransmitterVelocityVectorForAberration == null && constrainedLinkEnd == LinkRole.Transmitter)
                        {
                            throw new PropertyInvalidException("TransmitterVelocityVectorForAberration",
                                PropertyInvalidException.PropertyCannotBeNull);
                        }
                        if (ReceiverVelocityVectorForAberration == null && constrainedLinkEnd == LinkRole.Receiver)
                        {
                            throw new PropertyInvalidException("ReceiverVelocityVectorForAberration",
                                PropertyInvalidException.PropertyCannotBeNull);
                        }
                    }

                    link = new LinkSpeedOfLight(transmitter, receiver,
                        InertialFrameForLightTravel, LightTravelTimeConvergenceTolerance,
                        TransmitterVelocityVectorForAberration, ReceiverVelocityVectorForAberration);
                    break;

                default:
                    throw new UnsupportedCaseException();
            }

            return link;
        }

        private AccessConstraint GetConfiguredConstraint(AccessConstraintInformation info)
        {
            // Create a copy of the constraint
            AccessConstraint constraint = (AccessConstraint)info.Constraint.Clone(new CopyContext());

            // Apply controlling computation properties
            if (OverrideConstraintSampling)
            {
                // The same Sampling instance is assigned to every configured constraint.
                constraint.Sampling = Sampling;
            }

            // Configure the constraint's link and interfaces appropriately
            ILinkConstraint link = constraint as ILinkConstraint;
            ISingleObjectConstraint obj = constraint as ISingleObjectConstraint;
            // A constraint that is both a link and a single-object constraint is configured only
            // as a link constraint.
            if (link != null)
            {
                // allowNoAberration is false here, so a missing velocity vector for the
                // constrained end throws.
                link.ConstrainedLink = ConfigureLink(info, false);
                link.ConstrainedLinkEnd = GetConstrainedLinkEnd(info);
            }
            else if (obj != null)
            {
                // Single-object constraints are pointed at the source object, which may be a
                // parent of the end rather than the end itself.
                obj.ConstrainedObject = info.SourceObject;
            }

            return constraint;
        }

        /// <summary>
        /// Applicability filters by side. ReceiverOnly keeps receiver and inherited receiver
        /// sources, and TransmitterOnly keeps the transmitter ones. Any other value returns false,
        /// so the constraint is left out.
        /// </summary>
        private static bool ConstraintApplies(AccessConstraintSource source, AccessConstraintApplicability applicability)
        {
            // Based upon the direction of computation (e.g., Tx vs. Rx), specific constraints are active.
            if (applicability == AccessConstraintApplicability.AlwaysApplicable)
            {
                return true;
            }
            else if (applicability == AccessConstraintApplicability.ReceiverOnly &&
                     (source == AccessConstraintSource.InheritedReceiverConstraint ||
                      source == AccessConstraintSource.ReceiverConstraint))
            {
                return true;
            }
            else if (applicability == AccessConstraintApplicability.TransmitterOnly &&
                     (source == AccessConstraintSource.InheritedTransmitterConstraint ||
                      source == AccessConstraintSource.TransmitterConstraint))
            {
                return true;
            }

            return false;
        }

        private static void AddConstraints(List<AccessConstraintInformation> constraintInfo, AccessConstraintSource source, AccessConstraintCollection constraints, IServiceProvider thisObject, IServiceProvider otherObject)
        {
            // A null collection, as when an object offers no IAccessConstraintsService, adds
            // nothing.
            if (constraints != null)
            {
                foreach (var constraint in constraints)
                {
                    if (ConstraintApplies(source, constraint.Applicability))
                    {
                        constraintInfo.Add(new AccessConstraintInformation
                        {
                            Constraint = constraint,
                            Source = source,
                            SourceObject = thisObject,
                            OtherObject = otherObject
                        });
                    }
                }
            }
        }

        private static void AddInheritedConstraints(List<AccessConstraintInformation> constraintInfo, AccessConstraintSource source,
            IServiceProvider thisObject, IServiceProvider otherObject)
        {
            // Move up the parent hierarchy for this object collecting all constraints
            IAccessConstraintsService accessConstraintsService = thisObject.GetService(typeof(IAccessConstraintsService)) as IAccessConstraintsService;
            AccessConstraintCollection constraints = null;

            if (accessConstraintsService != null)
            {
                constraints = accessConstraintsService.Constraints;
            }

            // The walk starts at the object itself, so its own IAccessConstraintsService
            // constraints are tagged as inherited. It then climbs until an object offers no
            // IParentService or its Parent is null. Each ancestor's constraints are recorded with
            // that ancestor as SourceObject.
            while (thisObject != null)
            {
                AddConstraints(constraintInfo, source, constraints, thisObject, otherObject);

                // move to the next parent in the hierarchy, if any, stopping at the first one
                // that isn't an IParentService
                IParentService parentService = thisObject.GetService(typeof(IParentService)) as IParentService;
                if (parentService != null)
                {
                    thisObject = parentService.Parent;
                    if (thisObject != null)
                    {
                        accessConstraintsService = thisObject.GetService(typeof(IAccessConstraintsService)) as IAccessConstraintsService;
                        // A parent without IAccessConstraintsService contributes nothing, but the
                        // walk continues through it.
                        constraints = accessConstraintsService != null ? accessConstraintsService.Constraints : null;
                    }
                }
                else
                {
                    thisObject = null;
                }
            }
        }

        private List<AccessConstraintInformation> GetAllConstraints()
        {
            var constraintInfo = new List<AccessConstraintInformation>();

            // Add transmitter constraints
            AddInheritedConstraints(constraintInfo, AccessConstraintSource.InheritedTransmitterConstraint, Transmitter, Receiver);
            // Locally declared constraints are added after inherited ones, but the sort below
            // decides the final order.
            AddConstraints(constraintInfo, AccessConstraintSource.TransmitterConstraint, TransmitterConstraints, Transmitter, Receiver);

            // Add receiver constraints
            AddInheritedConstraints(constraintInfo, AccessConstraintSource.InheritedReceiverConstraint, Receiver, Transmitter);
            AddConstraints(constraintInfo, AccessConstraintSource.ReceiverConstraint, ReceiverConstraints, Receiver, Transmitter);

            // List.Sort is not stable, so constraints with equal EvaluationOrder need not keep the
            // order in which they were added.
            constraintInfo.Sort((x, y) =>
                {
                    return x.Constraint.EvaluationOrder.CompareTo(y.Constraint.EvaluationOrder);
                });

            return constraintInfo;
        }
        #endregion
    }
}
