using System;

namespace VALLELOR.Foundation.Infrastructure.Threading
{
    /// <summary>
    /// Contains arguments for the <see cref="DistributedMessagingClient.MessageReceived"/> event.
    /// </summary>
    public class MessageEventArgs
        : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message received.</param>
        public MessageEventArgs(object message)
        {
            // The message is stored as given; it is not checked for null.
            m_message = message;
        }

        /// <summary>
        /// Gets the received message.
        /// </summary>
        public object Message
        {
            get { return m_message; }
        }

        private object m_message;
    }
}
