using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace VALLELOR.Foundation
{
   /// <summary>
   /// An exception that is thrown when a property has been set to an invalid value.
   /// </summary>
   [Serializable]
   public class PropertyInvalidException : InvalidOperationException
   {
      #region Properties
      /// <summary>
      /// Returns the name of the property that is invalid or null if no property name has been specified.
      /// </summary>
      public string PropertyName
      {
         get { return m_propertyName; }
      }


      /// <summary>
      /// Gets a message that describes the current exception.
      /// </summary>
      /// <returns>
      /// Message that describes the exception.
      /// </returns>
      public override string Message
      {
         get
         {
            string message = base.Message;
            // Only add property name to message if there is a property specified.
            if (!String.IsNullOrEmpty(m_propertyName))
            {
               // Formatted with the current culture. The result is the base message, a space, then
               // the localized property-name text.
               return message + " " + String.Format(CultureInfo.CurrentCulture, CoreLocalization.PropertyName, m_propertyName);
            }
            return message;
         }
      }
      #endregion

      #region Construction
      /// <summary>
      /// Initializes a new instance of the <see cref="PropertyInvalidException" /> class with a default message.
      /// </summary>
      public PropertyInvalidException()
      {
      }


      /// <summary>
      /// Initializes a new instance of the <see cref="PropertyInvalidException" /> class.
      /// </summary>
      /// <param name="propertyName">The name of the property that is invalid.</param>
      public PropertyInvalidException(string propertyName)
         : base(CoreLocalization.ValueIsInvalidExceptionMessage)
      {
         // The message is the localized invalid-value text. A null or empty property name is
         // stored but kept out of Message.
         m_propertyName = propertyName;
      }


      /// <summary>
      /// Initializes a new instance of the <see cref="PropertyInvalidException" /> class.
      /// </summary>
      /// <param name="propertyName">The name of the property that is invalid.</param>
      /// <param name="message">A general error message about the exception.</param>
      public PropertyInvalidException(string propertyName, string message)
         : base(message)
      {
         m_propertyName = propertyName;
      }


      /// <summary>
      /// Initializes a new instance of the <see cref="PropertyInvalidException" /> class.
      /// </summary>
      /// <param name="propertyName">The name of the property that is invalid.</param>
      /// <param name="inner">The inner.</param>
      public PropertyInvalidException(string propertyName, Exception inner)
         : base(CoreLocalization.ValueIsInvalidExceptionMessage, inner)
      {
         m_propertyName = propertyName;
      }


      /// <summary>
      /// Initializes a new instance of the <see cref="PropertyInvalidException" /> class with serialized data.
      /// </summary>
      /// <param name="info">The serialization info object that holds the serialized object data. If the info object is null, this exception is still initialized.</param>
      /// <param name="context">The contextual information about the source or destination.</param>
      protected PropertyInvalidException(SerializationInfo info, StreamingContext context) : base(info, context)
      {
         if (null != info)
         {
            // The key must match the one written in GetObjectData. GetString throws
            // SerializationException when the key is missing.
            m_propertyName = info.GetString("m_propertyName");
         }
      }
      #endregion

      #region Public Methods
      #region Serialization
      /// <summary>
      /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
      /// </summary>
      /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
      /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
      /// <exception cref="T:System.ArgumentNullException">The <paramref name="info">info</paramref> parameter is a null reference (Nothing in Visual Basic). </exception>
      /// <PermissionSet><IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" PathDiscovery="*AllFiles*"/><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter"/></PermissionSet>
      [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
      [CSToJavaExclude]
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         // Save the name of the property.
         if (info != null)
         {
            // Written before base.GetObjectData, under the key the serialization constructor reads
            // back. A null info skips this and leaves the null case to base.GetObjectData.
            info.AddValue("m_propertyName", m_propertyName);
         }
         // Save the rest
         base.GetObjectData(info, context);
      }
      #endregion
      #endregion

      #region Class Data
      /// <summary>
      /// The description of the exception when a value was found to be null.
      /// </summary>
      public static readonly string PropertyCannotBeNull = CoreLocalization.ValueCannotBeNullExceptionMessage;


      /// <summary>
      /// The description of the exception when a value was found to be negative.
      /// </summary>
      public static readonly string PropertyCannotBeNegative = CoreLocalization.ValueCannotBeNegativeExceptionMessage;


      /// <summary>
      /// The description of the exception when a value was found to be non-positive.
      /// </summary>
      public static readonly string PropertyMustBePositive = CoreLocalization.ValueMustBePositiveExceptionMessage;


      /// <summary>
      /// The description of the exception when a value was found to be positive.
      /// </summary>
      public static readonly string PropertyCannotBePositive = CoreLocalization.ValueCannotBePositiveExceptionMessage;


      /// <summary>
      /// The description of the exception when a value was found to be non-negative.
      /// </summary>
      public static readonly string PropertyMustBeNegative = CoreLocalization.ValueMustBeNegativeExceptionMessage;


      /// <summary>
      /// The description of the exception when a value was found to be less than one.
      /// </summary>
      public static readonly string PropertyCannotBeLessThanOne = CoreLocalization.ValueCannotBeLessThanOneExceptionMessage;


      /// <summary>
      /// The description of the exception when a collection of values is found to be empty.
      /// </summary>
      public static readonly string PropertyCannotHaveZeroElements = CoreLocalization.ValueCannotHaveZeroElements;


      /// <summary>
      /// The description of the exception when a collection of values is found to contain null elements.
      /// </summary>
      public static readonly string PropertyCannotContainNullElements = CoreLocalization.ValueCannotContainNullElements;


      /// <summary>
      /// The description of the exception when a required property has not been set.
      /// </summary>
      public static readonly string PropertyMustBeSet = CoreLocalization.ValueMustBeSet;


      #endregion

      #region Implementation
      #region Instance Data
      /// <summary>
      /// Set only in the constructors, so PropertyName never changes after construction.
      /// </summary>
      private readonly string m_propertyName;
      #endregion
      #endregion
   }
}
