using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Model
{
    /// <summary>
    /// Represents an exception indicating the lookup is not found.
    /// </summary>
    [Serializable]
    public class LookupNotFoundException : StandardizeException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LookupNotFoundException"/> class. 
        /// </summary>
        public LookupNotFoundException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupNotFoundException"/> class. 
        /// </summary>
        /// <param name="message">The error message.</param>
        public LookupNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupNotFoundException"/> class. 
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public LookupNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupNotFoundException"/> class. 
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected LookupNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
