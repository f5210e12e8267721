/*
 * Defines a COMException subtype that stamps one fixed HResult on every instance, whichever
 * constructor builds it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Selroto.Media.Interop.Wpf.Exceptions
{
    [Serializable]
    public class CropIngestException : COMException
    {
        private const int Error = unchecked((int)0xA0040202);

        public CropIngestException()
        {
            // Assigned after the base constructor has run, so it overwrites whatever HResult the
            // base chose.
            HResult = Error;
        }
        
        public CropIngestException(string message) : base(message) {
            HResult = Error;
        }
        
        public CropIngestException(SerializationInfo serializationInfo, StreamingContext context) : base(serializationInfo,context) {    
            HResult = Error;
        }
        
        /// <summary>
        /// The inner exception's text is folded into the message, e.g. "Upload failed (inner: ...)"
        /// with the inner exception's ToString output in place of the dots.
        /// </summary>
        public CropIngestException(string message, Exception inner) : base(string.Format("{0} (inner: {1})",message,inner),inner) {
            HResult = Error;
        }
    }
}
