using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// A link whose signal travels at the speed of light in an inertial frame, so that the
    /// transmitter sends earlier than the receiver receives. Optionally, aberration due to the
    /// motion of either end is applied to the observed displacements.
    /// </summary>
    public class LinkSpeedOfLight : ExtensibleObject, ILinkService
    {
        private IServiceProvider m_transmitter;
        private IServiceProvider m_receiver;
        private ReferenceFrame m_inertialFrame;
        private double m_lightTravelTimeConvergenceTolerance;
        private VectorVelocity m_transmitterVelocityForAberration;
        private VectorVelocity m_receiverVelocityForAberration;

        /// <summary>Initializes a link with the tolerance, in seconds, of the light time iteration.</summary>
        public LinkSpeedOfLight(IServiceProvider transmitter, IServiceProvider receiver, ReferenceFrame inertialFrame,
                                double lightTravelTimeConvergenceTolerance)
            : this(transmitter, receiver, inertialFrame, lightTravelTimeConvergenceTolerance, null, null)
        {
        }

        /// <summary>Initializes a link that applies aberration with the velocities of its ends.</summary>
        public LinkSpeedOfLight(IServiceProvider transmitter, IServiceProvider receiver, ReferenceFrame inertialFrame,
                                double lightTravelTimeConvergenceTolerance,
                                VectorVelocity transmitterVelocityForAberration, VectorVelocity receiverVelocityForAberration)
        {
            m_transmitter = transmitter;
            m_receiver = receiver;
            m_inertialFrame = inertialFrame;
            m_lightTravelTimeConvergenceTolerance = lightTravelTimeConvergenceTolerance;
            m_transmitterVelocityForAberration = transmitterVelocityForAberration;
            m_receiverVelocityForAberration = receiverVelocityForAberration;
        }

        /// <summary>Initializes a copy of an existing instance.</summary>
        protected LinkSpeedOfLight(LinkSpeedOfLight existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_transmitter = context.UpdateReference(existingInstance.m_transmitter);
            m_receiver = context.UpdateReference(existingInstance.m_receiver);
            m_inertialFrame = context.UpdateReference(existingInstance.m_inertialFrame);
            m_lightTravelTimeConvergenceTolerance = existingInstance.m_lightTravelTimeConvergenceTolerance;
            m_transmitterVelocityForAberration = context.UpdateReference(existingInstance.m_transmitterVelocityForAberration);
            m_receiverVelocityForAberration = context.UpdateReference(existingInstance.m_receiverVelocityForAberration);
        }

        /// <summary>Gets the transmitting end.</summary>
        public IServiceProvider Transmitter
        {
            get { return m_transmitter; }
        }

        /// <summary>Gets the receiving end.</summary>
        public IServiceProvider Receiver
        {
            get { return m_receiver; }
        }

        /// <summary>Gets the inertial frame in which light travels in straight lines.</summary>
        public ReferenceFrame InertialFrame
        {
            get { return m_inertialFrame; }
        }

        /// <summary>Gets the tolerance, in seconds, of the light travel time iteration.</summary>
        public double LightTravelTimeConvergenceTolerance
        {
            get { return m_lightTravelTimeConvergenceTolerance; }
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new LinkSpeedOfLight(this, context);
        }

        /// <summary>
        /// Gets the apparent position of the transmitter relative to the receiver: the transmitter
        /// where it was when it sent the signal the receiver receives.
        /// </summary>
        public VectorDisplacement GetTransmitterDisplacementRelativeToReceiver()
        {
            return CreateDisplacement(true, m_receiverVelocityForAberration);
        }

        /// <summary>
        /// Gets the apparent position of the receiver relative to the transmitter: the receiver
        /// where it will be when it receives the signal the transmitter sends.
        /// </summary>
        public VectorDisplacement GetReceiverDisplacementRelativeToTransmitter()
        {
            return CreateDisplacement(false, m_transmitterVelocityForAberration);
        }

        /// <summary>Gets the offset from a time of reception to the time of transmission, which is negative.</summary>
        public LinkDelayEvaluator GetOffsetToTransmissionTimeEvaluator(EvaluatorGroup group)
        {
            return CreateDisplacement(true, null).GetLightTravelTimeEvaluator(group);
        }

        /// <summary>Gets the offset from a time of transmission to the time of reception, which is positive.</summary>
        public LinkDelayEvaluator GetOffsetToReceptionTimeEvaluator(EvaluatorGroup group)
        {
            return CreateDisplacement(false, null).GetLightTravelTimeEvaluator(group);
        }

        private VectorApparentDisplacement CreateDisplacement(bool fromReceiver, VectorVelocity velocity)
        {
            if (m_receiver == null)
                throw new PropertyInvalidException("Receiver", PropertyInvalidException.PropertyCannotBeNull);
            if (m_transmitter == null)
                throw new PropertyInvalidException("Transmitter", PropertyInvalidException.PropertyCannotBeNull);

            Point receiver = GetLocationPoint(m_receiver, "Receiver");
            Point transmitter = GetLocationPoint(m_transmitter, "Transmitter");
            return fromReceiver
                ? new VectorApparentDisplacement(receiver, transmitter, m_inertialFrame, SignalDirection.Receive, m_lightTravelTimeConvergenceTolerance, velocity)
                : new VectorApparentDisplacement(transmitter, receiver, m_inertialFrame, SignalDirection.Transmit, m_lightTravelTimeConvergenceTolerance, velocity);
        }

        private static Point GetLocationPoint(IServiceProvider provider, string propertyName)
        {
            var service = provider.GetService(typeof(ILocationPointService)) as ILocationPointService;
            if (service == null)
                throw new ServiceNotAvailableException(typeof(ILocationPointService), provider);
            if (service.LocationPoint == null)
                throw new PropertyInvalidException(propertyName + ".LocationPoint", PropertyInvalidException.PropertyCannotBeNull);
            return service.LocationPoint;
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(ExtensibleObject other)
        {
            var o = other as LinkSpeedOfLight;
            return o != null &&
                   o.GetType() == GetType() &&
                   m_lightTravelTimeConvergenceTolerance == o.m_lightTravelTimeConvergenceTolerance &&
                   DefinitionalObject.AreSameDefinition(m_transmitter, o.m_transmitter) &&
                   DefinitionalObject.AreSameDefinition(m_receiver, o.m_receiver) &&
                   DefinitionalObject.AreSameDefinition(m_inertialFrame, o.m_inertialFrame) &&
                   DefinitionalObject.AreSameDefinition(m_transmitterVelocityForAberration, o.m_transmitterVelocityForAberration) &&
                   DefinitionalObject.AreSameDefinition(m_receiverVelocityForAberration, o.m_receiverVelocityForAberration);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentHashCodeForExtensibleObjectDerivedObject()
        {
            return HashCode.Combine(
                0x2F6C11A7,
                m_lightTravelTimeConvergenceTolerance.GetHashCode(),
                DefinitionalObject.GetDefinitionHashCode(m_transmitter),
                DefinitionalObject.GetDefinitionHashCode(m_receiver),
                DefinitionalObject.GetDefinitionHashCode(m_inertialFrame),
                DefinitionalObject.GetDefinitionHashCode(m_transmitterVelocityForAberration),
                DefinitionalObject.GetDefinitionHashCode(m_receiverVelocityForAberration));
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfExtensibleObjectDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.EnumerateAnyObject(m_transmitter);
            enumerator.EnumerateAnyObject(m_receiver);
            enumerator.Enumerate(m_inertialFrame);
            enumerator.Enumerate(m_transmitterVelocityForAberration);
            enumerator.Enumerate(m_receiverVelocityForAberration);
        }
    }
}
