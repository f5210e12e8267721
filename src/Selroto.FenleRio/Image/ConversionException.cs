using System;

namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// A snapshot could not be converted to a bitmap.
    /// </summary>
    public class ConversionException : Exception
    {
        public ConversionException(string message)
            : base(message)
        {
        }
    }
}
