using System;
using System.Runtime.Serialization;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// This exception is thrown when an exception occurs within a multithreaded operation.
    /// </summary>
    [Serializable]
    public class ThreadException : Exception
    {
#region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadException"/> class.
        /// </summary>
        public ThreadException()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ThreadException"/> class.</summary>
        /// <param name="message">The exception message.</param>
        public ThreadException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ThreadException"/> class.</summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ThreadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ThreadException"/> class.</summary>
        /// <param name="innerException">The inner exception.</param>
        public ThreadException(Exception innerException)
            : base(CoreLocalization.ThreadException, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="SerializationException">
        /// The class name is null or <see cref="Exception.HResult"/> is zero (0).
        /// </exception>
        protected ThreadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
#endregion
    }
}
