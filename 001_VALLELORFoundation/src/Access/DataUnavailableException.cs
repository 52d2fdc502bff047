using System;
using System.Runtime.Serialization;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Thrown when data needed for a calculation is not available, e.g. a time outside the span
    /// of an interpolated table.
    /// </summary>
    [Serializable]
    public class DataUnavailableException : Exception
    {
        /// <summary>Initializes a new instance.</summary>
        public DataUnavailableException()
        {
        }

        /// <summary>Initializes a new instance with a message.</summary>
        public DataUnavailableException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance from serialized data.</summary>
        protected DataUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
