using System;
using System.Globalization;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace VALLELOR.Foundation
{
    /// <summary>
    /// Exception class which may be thrown by code which receives
    /// a provider via dependency injection when required services are not available.
    /// </summary>
    [Serializable()]
    public class ServiceNotAvailableException : Exception
    {
        /// <summary>
        /// Set only by the constructors taking a service type and by the serialization constructor;
        /// the other constructors leave both fields null.
        /// </summary>
        private readonly Type m_requiredService;
        private readonly IServiceProvider m_provider;
        
        /// <summary>
        /// Type of service which was not available and caused this exception.
        /// </summary>
        public Type RequiredService
        {
            get
            {
                return m_requiredService;
            }
        }

        /// <summary>
        /// Service provider, which was unable to supply the required service
        /// causing this exception.
        /// </summary>
        public IServiceProvider Provider
        {
            get
            {
                return m_provider;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class.
        /// </summary>
        public ServiceNotAvailableException()
            : base(CoreLocalization.RequiredServiceNotAvailable)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class.
        /// </summary>
        public ServiceNotAvailableException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class.
        /// </summary>
        public ServiceNotAvailableException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class.
        /// </summary>
        /// <param name="requiredService">Type of service which was not available and caused this exception</param>
        /// <param name="provider">Service provider which was not able to supply the required service</param>
        public ServiceNotAvailableException(Type requiredService, IServiceProvider provider)
            : this(CoreLocalization.RequiredServiceNotAvailableDetails, requiredService, provider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class.
        /// </summary>
        public ServiceNotAvailableException(string message, Type requiredService, IServiceProvider provider) 
            : base(string.Format(CultureInfo.CurrentCulture, message, requiredService))
        {
            // The message is used as a composite format string with requiredService as argument
            // {0}; a format item with any other index makes string.Format throw.
            m_requiredService = requiredService;
            m_provider = provider;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class
        /// from serialization data.
        /// </summary>
        /// <param name="info">Contains the <see cref="SerializationInfo"/> to read from.</param>
        /// <param name="context">Represents the source and destination of a 
        /// given serialized stream for the object.</param>
        protected ServiceNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
            if (info != null)
            {
                // These keys must match the ones written in GetObjectData.
                m_requiredService = (Type)info.GetValue("m_requiredService", typeof(Type));
                m_provider = (IServiceProvider)info.GetValue("m_provider", typeof(IServiceProvider));
            }
        }

        /// <summary>
        /// This method is called by the serialization system while serializing
        /// a SerializableObject derived class.  The base class implementation
        /// must be called by overriding classes.
        /// </summary>
        /// <param name="info">Contains the <see cref="SerializationInfo"/> to serialize to.</param>
        /// <param name="context">Represents the source and destination of a 
        /// given serialized stream for the object.</param>
        [CSToJavaExclude]
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The null check guards only the two AddValue calls; base.GetObjectData still receives
            // the same info.
            if (info != null)
            {
                info.AddValue("m_requiredService", m_requiredService);
                // The provider is stored as an object, so serializing this exception also
                // serializes the provider instance.
                info.AddValue("m_provider", m_provider);
            }
            // The own values are added before the base data, and the base call must stay so that
            // the message and inner exception are kept.
            base.GetObjectData(info, context);
        }
    }
}
