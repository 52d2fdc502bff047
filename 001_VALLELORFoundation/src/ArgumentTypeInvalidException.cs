using System;
using System.Runtime.Serialization;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// The exception thrown when an argument is not of the type the method needs.
    /// </summary>
    [Serializable]
    public class ArgumentTypeInvalidException : ArgumentException
    {
        /// <summary>
        /// Initializes a new instance with the default message and the name of the argument.
        /// </summary>
        /// <param name="parameterName">The name of the argument.</param>
        public ArgumentTypeInvalidException(string parameterName)
            : base(CoreLocalization.ArgumentTypeInvalid, parameterName)
        {
        }

        /// <summary>
        /// Initializes a new instance with a message and the name of the argument.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="parameterName">The name of the argument.</param>
        public ArgumentTypeInvalidException(string message, string parameterName)
            : base(message, parameterName)
        {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected ArgumentTypeInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
