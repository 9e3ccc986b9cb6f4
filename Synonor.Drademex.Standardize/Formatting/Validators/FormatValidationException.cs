using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Formatting.Validators
{
    /// <summary>
    /// Wraps a FormatValidationResult so callers that catch this exception can read every
    /// validation error through ValidationResult.
    /// </summary>
    [Serializable()]
    public class FormatValidationException : Exception
    {
        #region Public methods

        /// <summary>
        /// The constructor of FormatValidationException class
        /// </summary>
        public FormatValidationException()
        {
            // Every constructor leaves _result non-null, so ValidationResult can be read without a
            // null check; an empty result reports HasError false.
            _result = new FormatValidationResult();
        }

        /// <summary>
        /// The constructor of FormatValidationException class
        /// </summary>
        /// <param name="message">The exception message</param>
        public FormatValidationException(string message)
            : base(message)
        {
            _result = new FormatValidationResult();
        }

        /// <summary>
        /// The constructor of FormatValidationException class
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="innerException">The exception message from inner</param>
        public FormatValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
            _result = new FormatValidationResult();
        }

        /// <summary>
        /// The constructor of FormatValidationException class
        /// </summary>
        /// <param name="result">The format validation result object</param>
        public FormatValidationException(FormatValidationResult result)
        {
            // The given result is stored as passed, so a null argument makes ValidationResult
            // return null, and later AddError calls on the caller's object show through this
            // exception.
            _result = result;
        }

        /// <summary>
        /// The constructor of FormatValidationException class
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected FormatValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The result is not read back from the serialization data, so after deserialization
            // ValidationResult is always a new empty result.
            _result = new FormatValidationResult();
        }

        /// <summary>
        /// Gets the result object
        /// </summary>
        public FormatValidationResult ValidationResult
        {
            get { return _result; }
        }

        /// <summary>
        /// Serializes this instance into <c>System.Runtime.Serialization.SerializationInfo</c> with the specified streaming context.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the base exception data is written; the validation errors are not part of the
            // serialized form.
            base.GetObjectData(info, context);
        }

        #endregion

        #region Private members

        private FormatValidationResult _result;

        #endregion
    }
}
