namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    /// <summary>
    /// Provides the exception that is thrown when deserialization of a binary stream or file causes an error.
    /// </summary>
    [Serializable]
    public class DeserializationException : Exception, ISerializable {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeserializationException"/> class.
        /// </summary>
        public DeserializationException() 
        {
            // Default constructor
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeserializationException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public DeserializationException(string message) : base(message) 
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeserializationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference (Nothing in Visual Basic), the current exception is raised in a catch block that handles the inner exception.</param>
        public DeserializationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeserializationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected DeserializationException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }
    }
}
