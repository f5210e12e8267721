/*
 * Defines a COMException subtype that reports one fixed HResult no matter which of its four
 * constructors creates it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Selroto.Media.Interop.Wpf.Exceptions
{
    [Serializable]
    public class NoCropIngestUriException : COMException
    {
        private const int Error = unchecked((int)0xA0040200);

        public NoCropIngestUriException()
        {
            HResult = Error;
        }
        
        public NoCropIngestUriException(string message) : base(message) {
            HResult = Error;
        }
        
        /// <summary>
        /// The value restored from serialization is replaced, so a deserialized instance always
        /// reports this class's HResult.
        /// </summary>
        public NoCropIngestUriException(SerializationInfo serializationInfo, StreamingContext context) : base(serializationInfo,context) {    
            HResult = Error;
        }
        
        /// <summary>
        /// Embeds the inner exception's ToString text in the message, e.g. "No uri (inner: ...)",
        /// and also passes it on as InnerException.
        /// </summary>
        public NoCropIngestUriException(string message, Exception inner) : base(string.Format("{0} (inner: {1})",message,inner),inner) {
            HResult = Error;
        }
    }
}
