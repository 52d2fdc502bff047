using System;
using VALLELOR.Foundation.Geometry;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// This class provides some useful static/shared helper methods for working with AccessConstraint objects.
    /// </summary>
    public static class AccessConstraintHelper
    {
        /// <summary>
        /// Gets from the ILinkConstraint instance the LinkEnd specified from the ConsrainedLink.
        /// </summary>
        /// <param name="constraint">ILinkConstraint instance to check for the constrained link end.</param>
        /// <returns>The link end specified by the given ILinkConstraint.</returns>
        public static IServiceProvider GetConstrainedLinkEnd(this ILinkConstraint constraint)
        {
            // Both the constraint and its ConstrainedLink must be non-null. The link must also
            // provide ILinkService.
            ILinkService linkService = constraint.ConstrainedLink.GetService(typeof(ILinkService)) as ILinkService;
            if (linkService == null)
            {
                throw new ServiceNotAvailableException(typeof(ILinkService), constraint.ConstrainedLink);
            }
            // Only the Transmitter and Receiver roles map to a participant. Any other role throws.
            if (constraint.ConstrainedLinkEnd == LinkRole.Transmitter)
            {
                return linkService.Transmitter;
            }
            if (constraint.ConstrainedLinkEnd == LinkRole.Receiver)
            {
                return linkService.Receiver;
            }
            throw new PropertyInvalidException("ConstrainedLinkEnd", CoreLocalization.LinkRoleMustBeTransmitterOrReceiver);
        }

        /// <summary>
        /// Gets from the ILinkConstraint instance the VectorDisplacement from the link's constrained link end to its opposite.
        /// </summary>
        /// <param name="constraint">ILinkConstraint instance to check for the constrained link end.</param>
        /// <returns>The <see cref="VectorDisplacement"/> from the link's constrained link end to its opposite.</returns>
        public static VectorDisplacement GetDisplacementVectorForLinkConstraint(this ILinkConstraint constraint)
        {
            ILinkService ls = LinkHelper.GetLinkService(constraint.ConstrainedLink);
            // This holds the displacement from the constrained end to the opposite end. For a
            // transmitter end it points to the receiver.
            VectorDisplacement toOppositeEnd;
            if (constraint.ConstrainedLinkEnd == LinkRole.Receiver)
            {
                toOppositeEnd = ls.GetTransmitterDisplacementRelativeToReceiver();
            }
            else if (constraint.ConstrainedLinkEnd == LinkRole.Transmitter)
            {
                toOppositeEnd = ls.GetReceiverDisplacementRelativeToTransmitter();
            }
            else
            {
                throw new PropertyInvalidException("ConstrainedLinkEnd", CoreLocalization.LinkRoleMustBeTransmitterOrReceiver);
            }
            return toOppositeEnd;
        }
    }
}
