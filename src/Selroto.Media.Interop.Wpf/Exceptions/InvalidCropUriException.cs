/*
 * Defines a COMException subtype whose four constructors all end by setting the same fixed
 * HResult.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Selroto.Media.Interop.Wpf.Exceptions
{
    [Serializable]
    public class InvalidCropUriException : COMException
    {
        private const int Error = unchecked((int)0xA0040201);

        public InvalidCropUriException()
        {
            HResult = Error;
        }
        
        /// <summary>
        /// The base constructor picks its own HResult; the next line replaces it with this class's
        /// constant.
        /// </summary>
        public InvalidCropUriException(string message) : base(message) {
            HResult = Error;
        }
        
        public InvalidCropUriException(SerializationInfo serializationInfo, StreamingContext context) : base(serializationInfo,context) {    
            HResult = Error;
        }
        
        /// <summary>
        /// Formats the message as "{message} (inner: {inner})", e.g. "Bad uri (inner: ...)", where
        /// the dots are the inner exception's text, and keeps the inner exception as
        /// InnerException.
        /// </summary>
        public InvalidCropUriException(string message, Exception inner) : base(string.Format("{0} (inner: {1})",message,inner),inner) {
            HResult = Error;
        }
    }
}
