using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace VALLELOR.Foundation
{
    #region ObjectFrozenException

    /// <summary>
    /// An exception that is thrown when an attempt is made to modify an object or type that is
    /// currently frozen.
    /// </summary>
    [Serializable]
    public class ObjectFrozenException : Exception
    {
        #region Construction

        /// <summary>
        /// Stays null when built with the parameterless or message-only constructors. It is carried
        /// through serialization under the key "m_frozenObject".
        /// </summary>
        private readonly Object m_frozenObject;

        /// <summary>
        /// Gets the object that was frozen.
        /// </summary>
        public Object FrozenObject
        {
            get
            {
                return m_frozenObject;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ObjectFrozenException class.
        /// </summary>
        public ObjectFrozenException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ObjectFrozenException class.
        /// </summary>
        /// <param name="message">A string that describes the exception.</param>
        public ObjectFrozenException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ObjectFrozenException class.
        /// </summary>
        /// <param name="message">A string that describes the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference
        /// if no inner exception is specified.</param>
        public ObjectFrozenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ObjectFrozenException class.
        /// </summary>
        /// <param name="frozenObject">The object that was frozen.</param>
        public ObjectFrozenException(Object frozenObject)
            : base(String.Format(CultureInfo.CurrentCulture, CoreLocalization.ObjectFrozenExceptionMessage, frozenObject))
        {
            // The message is formatted from CoreLocalization.ObjectFrozenExceptionMessage with the
            // frozen object as its argument, in the current culture.
            m_frozenObject = frozenObject;
        }

        /// <summary>
        /// Initializes a new instance of the ObjectFrozenException class.
        /// </summary>
        /// <param name="frozenObject">The object that was frozen.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference
        /// if no inner exception is specified.</param>
        public ObjectFrozenException(Object frozenObject, Exception inner)
            : base(String.Format(CultureInfo.CurrentCulture, CoreLocalization.ObjectFrozenExceptionMessage, frozenObject), inner)
        {
            m_frozenObject = frozenObject;
        }

        /// <summary>
        /// Initializes a new instance of the ObjectFrozenException class.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected ObjectFrozenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info != null)
            {
                // The key must match the one written in GetObjectData.
                m_frozenObject = info.GetValue("m_frozenObject", typeof(Object));
            }
        }

        #endregion

        /// <summary>
        /// Sets the SerializationInfo with information about the exception.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        [CSToJavaExclude]
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // With a null info, this class's field is skipped and the base call below raises the
            // error.
            if (info != null)
            {
                // The frozen object is stored as is, so it must itself be serializable for the
                // exception to serialize.
                info.AddValue("m_frozenObject", m_frozenObject);
            }
            // The base data is written as well, so the message and inner exception survive.
            base.GetObjectData(info, context);
        }
    }

    #endregion
}
