using System;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// A simple exception class returned when input to a method is valid, but not yet supported
    /// by a particular additional input option to that method.
    /// </summary>
    [Serializable]
    public class UnsupportedCaseException : Exception
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public UnsupportedCaseException()
            : base(CoreLocalization.UnsupportedCase)
        {
        }

        /// <summary>
        /// Creates a new instance with a given message.
        /// </summary>
        /// <param name="message">The message.</param>
        public UnsupportedCaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance with a given message and reference to the inner exception
        /// that caused this exception.
        /// </summary>
        /// <param name="message">The message. </param>
        /// <param name="inner">The inner exception reference.</param>
        public UnsupportedCaseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        ///<summary>
        ///Initializes a new instance of the <see cref="UnsupportedCaseException"/> class with serialized data.
        ///</summary>
        ///
        ///<param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        ///<param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        ///<exception cref="T:System.ArgumentNullException">The info parameter is null. </exception>
        ///<exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"></see> is zero (0). </exception>
        protected UnsupportedCaseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
