using System;

namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// An RLE snapshot could not be decompressed; the inner exception tells why, where there is one.
    /// </summary>
    public class RleDecompressionException : Exception
    {
        public RleDecompressionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
