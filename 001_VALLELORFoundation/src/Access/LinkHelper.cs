using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Access
{
    /// <summary>
    /// Code that assists in the creation and management of <see cref="ILinkService" /> instances.
    /// </summary>
    public static class LinkHelper
    {
        /// <summary>
        /// Gets the link service from the provider.
        /// </summary>
        /// <param name="link">Provider to retrieve the link service from.</param>
        /// <returns>Link service retrieved from <paramref name="link" />.</returns>
        public static ILinkService GetLinkService(IServiceProvider link)
        {
            // Same as the overload below, using the stock LinkServiceUnavailable message.
            return ServiceHelper.GetService<ILinkService>(link, CoreLocalization.LinkServiceUnavailable);
        }

        /// <summary>
        /// Gets the link service from the provider.
        /// </summary>
        /// <param name="link">Provider to retrieve the link service from.</param>
        /// <param name="exceptionMessage">Message to use if no link service found.</param>
        /// <returns>Link service retrieved from <paramref name="link" />.</returns>
        public static ILinkService GetLinkService(IServiceProvider link, string exceptionMessage)
        {
            return ServiceHelper.GetService<ILinkService>(link, exceptionMessage);
        }

        /// <summary>
        /// Gets either the transmitter or receiver end of the link.
        /// </summary>
        /// <param name="link">Link to retrieve the role from.</param>
        /// <param name="role">Role (Transmitter or Receiver) of the transmitter to return.</param>
        /// <returns>The transmitter or receiver participant of the link.</returns>
        public static IServiceProvider GetParticipantByRole(IServiceProvider link, LinkRole role)
        {
            // Resolves the link service first, then hands off to the ILinkService overload.
            return GetParticipantByRole(GetLinkService(link), role);
        }

        /// <summary>
        /// Gets either the transmitter or receiver end of the link.
        /// </summary>
        /// <param name="link">Link to retrieve the role from.</param>
        /// <param name="role">Role (Transmitter or Receiver) of the transmitter to return.</param>
        /// <returns>The transmitter or receiver participant of the link.</returns>
        public static IServiceProvider GetParticipantByRole(ILinkService link, LinkRole role)
        {
            // Any role value other than these two falls through to the ArgumentException.
            switch (role)
            {
                case LinkRole.Transmitter:
                    return link.Transmitter;

                case LinkRole.Receiver:
                    return link.Receiver;
            }
            throw new ArgumentException(CoreLocalization.LinkRoleMustBeTransmitterOrReceiver, "role");
        }

        /// <summary>
        /// Gets the role of the participant.
        /// </summary>
        /// <param name="link">Link to check for the participant's role.</param>
        /// <param name="participant">Participant (transmitter or receiver) to get the role of.</param>
        /// <returns>The participant's <see cref="LinkRole" />.</returns>
        /// <exception cref="ArgumentException">The participant is neither the transmitter nor the receiver.</exception>
        public static LinkRole GetRoleOfParticipant(IServiceProvider link, IServiceProvider participant)
        {
            return GetRoleOfParticipant(GetLinkService(link), participant);
        }

        /// <summary>
        /// Gets the role of the participant.
        /// </summary>
        /// <param name="link">Link to check for the participant's role.</param>
        /// <param name="participant">Participant (transmitter or receiver) to get the role of.</param>
        /// <returns>The participant's <see cref="LinkRole" />.</returns>
        /// <exception cref="ArgumentException">The participant is neither the transmitter nor the receiver.</exception>
        public static LinkRole GetRoleOfParticipant(ILinkService link, IServiceProvider participant)
        {
            // Matches by reference, not by Equals, so an equal but distinct object throws. When
            // one object is both ends, Transmitter is returned. A null participant matches an end
            // that is null.
            if (ReferenceEquals(participant, link.Transmitter))
            {
                return LinkRole.Transmitter;
            }
            if (ReferenceEquals(participant, link.Receiver))
            {
                return LinkRole.Receiver;
            }
            throw new ArgumentException(CoreLocalization.ParticipantNotTransmitterOrReceiver, "participant");
        }

        /// <summary>
        /// Gets the <see cref="LinkRole" /> of the opposite link end.
        /// </summary>
        /// <param name="role">The <see cref="LinkRole" /> to get the opposite of.</param>
        /// <returns>The <see cref="LinkRole" /> of the opposite link end.</returns>
        public static LinkRole GetOppositeLinkEnd(LinkRole role)
        {
            // Any other role value throws rather than mapping to a default.
            switch (role)
            {
                case LinkRole.Transmitter:
                    return LinkRole.Receiver;

                case LinkRole.Receiver:
                    return LinkRole.Transmitter;
            }
            throw new ArgumentException(CoreLocalization.LinkRoleMustBeTransmitterOrReceiver, "role");
        }
    }
}
