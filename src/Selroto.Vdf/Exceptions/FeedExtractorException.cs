/*
 * Custom exception type whose constructors all pass their message, inner exception or serialized
 * data unchanged to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Selroto.Vdf.Exceptions
{
    public class FeedExtractorException : Exception
    {
        public FeedExtractorException()
        {
        }

        public FeedExtractorException(string message) : base(message)
        {
        }

        public FeedExtractorException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        protected FeedExtractorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
