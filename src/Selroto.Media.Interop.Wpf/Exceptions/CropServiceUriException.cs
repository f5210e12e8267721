/*
 * Defines a COMException subtype that carries one fixed HResult, set again at the end of each of
 * its four constructors.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Selroto.Media.Interop.Wpf.Exceptions
{
    public class CropServiceUriException : COMException
    {
        /// <summary>
        /// Assigned to HResult in every constructor; this constant is what COM callers see as the
        /// failure code.
        /// </summary>
        private const int Error = unchecked((int)0xA0040204);

        public CropServiceUriException()
        {
            HResult = Error;
        }
        
        public CropServiceUriException(string message) : base(message) {
            HResult = Error;
        }
        
        /// <summary>
        /// The HResult restored from the serialized data is replaced by the constant, so
        /// deserialized instances report the same code.
        /// </summary>
        public CropServiceUriException(SerializationInfo serializationInfo, StreamingContext context) : base(serializationInfo,context) {    
            HResult = Error;
        }
        
        /// <summary>
        /// Builds the message as the given text followed by " (inner: " plus the inner exception's
        /// ToString output and ")".
        /// </summary>
        public CropServiceUriException(string message, Exception inner) : base(string.Format("{0} (inner: {1})",message,inner),inner) {
            HResult = Error;
        }
    }
}
