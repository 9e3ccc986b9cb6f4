using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Dal
{
    /// <summary>
    /// Custom Exception for Data Access Layer.
    /// </summary>
    [Serializable()]
    public class FileTransactionException : Model.StandardizeException
    {
        #region PUBLIC METHODS
        /// <summary>
        /// Empty constructor
        /// </summary>
        public FileTransactionException() : base()
        {
        }

        /// <summary>
        /// Constructor with message
        /// </summary>
        /// <param name="message">The message</param>
        public FileTransactionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor with message and inner exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="innerException">Inner exception</param>
        public FileTransactionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serializable constructor
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">Streaming context</param>
        protected FileTransactionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
