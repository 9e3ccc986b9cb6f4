/*
 * Thrown when a formatting run cannot go on, such as when there are no configurations or no
 * matching layout; the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Synonor.Drademex.Standardize.Formatting
{
    [Serializable]
    public class FormatOperationException : Exception
    {
        public FormatOperationException()
        {
        }

        public FormatOperationException(string message)
            : base(message)
        {
        }

        public FormatOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FormatOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
