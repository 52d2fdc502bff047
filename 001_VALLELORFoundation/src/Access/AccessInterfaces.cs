using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// A link between a transmitter and a receiver, with the delays of the signal between them.
    /// </summary>
    public interface ILinkService : ICloneWithContext
    {
        /// <summary>Gets the transmitting end.</summary>
        IServiceProvider Transmitter { get; }

        /// <summary>Gets the receiving end.</summary>
        IServiceProvider Receiver { get; }

        /// <summary>Gets the position of the transmitter relative to the receiver, as the receiver observes it.</summary>
        VectorDisplacement GetTransmitterDisplacementRelativeToReceiver();

        /// <summary>Gets the position of the receiver relative to the transmitter, as the transmitter observes it.</summary>
        VectorDisplacement GetReceiverDisplacementRelativeToTransmitter();

        /// <summary>
        /// Gets an evaluator that, given a time of reception, gives the (zero or negative) offset to
        /// the time of transmission.
        /// </summary>
        LinkDelayEvaluator GetOffsetToTransmissionTimeEvaluator(EvaluatorGroup group);

        /// <summary>
        /// Gets an evaluator that, given a time of transmission, gives the (zero or positive)
        /// offset to the time of reception.
        /// </summary>
        LinkDelayEvaluator GetOffsetToReceptionTimeEvaluator(EvaluatorGroup group);
    }

    /// <summary>
    /// A constraint on a link.
    /// </summary>
    public interface ILinkConstraint
    {
        /// <summary>Gets or sets the constrained link, which provides <see cref="ILinkService"/>.</summary>
        IServiceProvider ConstrainedLink { get; set; }

        /// <summary>Gets or sets the end of the link at which the constraint is evaluated.</summary>
        LinkRole ConstrainedLinkEnd { get; set; }
    }

    /// <summary>
    /// A constraint on a single object.
    /// </summary>
    public interface ISingleObjectConstraint
    {
        /// <summary>Gets or sets the constrained object.</summary>
        IServiceProvider ConstrainedObject { get; set; }
    }

    /// <summary>
    /// An access query made of other queries.
    /// </summary>
    public interface ICompositeAccessQuery
    {
        /// <summary>Gets the queries this one is made of.</summary>
        AccessQueryCollection Queries { get; }
    }

    /// <summary>
    /// An object that carries access constraints, which every access to it must satisfy.
    /// </summary>
    public interface IAccessConstraintsService
    {
        /// <summary>Gets the constraints.</summary>
        AccessConstraintCollection Constraints { get; }
    }
}
