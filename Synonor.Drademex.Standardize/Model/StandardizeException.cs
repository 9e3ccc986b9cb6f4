using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Model 
{ 
    /// <summary>
    /// Represents Standardize exception.
    /// </summary>
    [Serializable]
    public class StandardizeException : Exception
    {
        /// <summary>
        /// Initializes a new instance of StandardizeException.
        /// </summary>
        public StandardizeException()
            : base()
        { 
        }

        /// <summary>
        /// Initialize a new instance of StandardizeException.
        /// </summary>
        /// <param name="message">Specifies the exception message.</param>
        public StandardizeException(string message)
            : base(message)
        { 
        }

        /// <summary>
        /// Initialize a new instance of StandardizeException.
        /// </summary>
        /// <param name="message">Specifies the exception message.</param>
        /// <param name="innerException">Specifies the inner exception.</param>
        public StandardizeException(string message, Exception innerException)
            : base(message, innerException)
        { 
        }

        /// <summary>
        /// Initialize a new instance of StandardizeException.
        /// </summary>
        protected StandardizeException(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
        }
    }
}
