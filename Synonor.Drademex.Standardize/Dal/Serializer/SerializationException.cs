namespace Synonor.Drademex.Standardize.Dal.Serializer {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Provides the exception that is thrown when serialization or deserialization of a binary stream or file causes an error.
    /// </summary>
    [Serializable]
    public class SerializationException : Exception, ISerializable {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationException"/> class.
        /// </summary>
        public SerializationException() 
        {
            // Default constructor
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public SerializationException(string message) : base(message) 
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference (Nothing in Visual Basic), the current exception is raised in a catch block that handles the inner exception.</param>
        public SerializationException(string message, Exception innerException) : base(message, innerException) 
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected SerializationException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }
    }
}
