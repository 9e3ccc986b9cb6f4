using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Model.Validator
{
    /// <summary>
    /// Validation Exception.
    /// </summary>
    [Serializable]
    public class ValidationException : Exception
    {
        private ValidationResult _result;

        public ValidationException()
        {
            _result = new ValidationResult();
        }
        
        public ValidationException(string message) : base(message)
        {
            _result = new ValidationResult();
        }

        public ValidationException(string message, Exception innerException) : base(message, innerException)
        {
            _result = new ValidationResult();
        }

        /// <summary>
        /// The result is kept by reference, so errors added to it after this call also appear on
        /// the exception.
        /// </summary>
        public ValidationException(ValidationResult result)
        {
            _result = result;
        }

        /// <summary>
        /// The result is not serialized, so after deserialization ValidationResult returns null.
        /// </summary>
        protected ValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets Validation result.
        /// </summary>
        public ValidationResult ValidationResult
        {
            get
            {
                return _result;
            }
        }

        /// <summary>
        /// Gets a <see cref="System.Runtime.Serialization.SerializationInfo"/>.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
