using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Dal
{
    /// <summary>
    /// Custom Exception for Data Access Layer.
    /// </summary>
    [Serializable()]
    public class DalException : Exception
    {
        #region PUBLIC METHODS
        /// <summary>
        /// Empty constructor
        /// </summary>
        public DalException() : base()
        {
        }

        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="message">The message</param>
        public DalException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor with message and inner exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="innerException">Inner exception</param>
        public DalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serializable constructor
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">Streaming context</param>
        protected DalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
