namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// The result of evaluating access at one time.
    /// </summary>
    public enum AccessClassification
    {
        /// <summary>Access exists.</summary>
        AccessExists = 0,
        /// <summary>There is no access.</summary>
        NoAccess = 1,
        /// <summary>Whether there is access cannot be determined, e.g. for lack of data.</summary>
        AccessUnknown = 2,
    }

    /// <summary>
    /// The end of an access to which a constraint applies.
    /// </summary>
    public enum AccessConstraintApplicability
    {
        /// <summary>Applies whichever end of the access the constrained object is.</summary>
        AlwaysApplicable = 0,
        /// <summary>Applies only when the constrained object is the transmitter.</summary>
        TransmitterOnly = 1,
        /// <summary>Applies only when the constrained object is the receiver.</summary>
        ReceiverOnly = 2,
    }

    /// <summary>
    /// Where a constraint of an <see cref="AccessComputation"/> came from.
    /// </summary>
    public enum AccessConstraintSource
    {
        /// <summary>From the computation's transmitter constraints.</summary>
        TransmitterConstraint = 0,
        /// <summary>From the computation's receiver constraints.</summary>
        ReceiverConstraint = 1,
        /// <summary>From the transmitter or one of its parents.</summary>
        InheritedTransmitterConstraint = 2,
        /// <summary>From the receiver or one of its parents.</summary>
        InheritedReceiverConstraint = 3,
    }

    /// <summary>
    /// The end of an access at whose times the access intervals are reported.
    /// </summary>
    public enum AccessEventTimes
    {
        /// <summary>Intervals are times at the transmitter.</summary>
        ReportTransmitterEventTimes = 0,
        /// <summary>Intervals are times at the receiver.</summary>
        ReportReceiverEventTimes = 1,
    }

    /// <summary>
    /// How the signal between the ends of an access is modeled.
    /// </summary>
    public enum AccessSignalModel
    {
        /// <summary>Instantaneous: both ends at the same time.</summary>
        TruePosition = 0,
        /// <summary>The signal travels at the speed of light.</summary>
        ApparentPositionWithLightTravelTime = 1,
        /// <summary>The signal travels at the speed of light, and aberration is applied.</summary>
        ApparentPositionWithLightTravelTimeAndAberration = 2,
    }

    /// <summary>
    /// An end of a link.
    /// </summary>
    public enum LinkRole
    {
        /// <summary>The end that sends the signal.</summary>
        Transmitter = 0,
        /// <summary>The end that receives the signal.</summary>
        Receiver = 1,
        /// <summary>The source of the signal; same as <see cref="Transmitter"/>.</summary>
        Source = Transmitter,
        /// <summary>The start of the link; same as <see cref="Transmitter"/>.</summary>
        Start = Transmitter,
        /// <summary>The start point, which comes first in the link; same as <see cref="Transmitter"/>.</summary>
        StartPointFirst = Transmitter,
    }

    /// <summary>
    /// The directions in which links may be followed when searching a <see cref="LinkGraph"/>.
    /// </summary>
    public enum LinkGraphDirection
    {
        /// <summary>From transmitter to receiver.</summary>
        Transmit = 0,
        /// <summary>From receiver to transmitter.</summary>
        Receive = 1,
        /// <summary>Either way.</summary>
        Any = 2,
        /// <summary>Direction does not matter; same as <see cref="Any"/>.</summary>
        Ignore = Any,
    }
}
