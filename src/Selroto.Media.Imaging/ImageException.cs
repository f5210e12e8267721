using System;

namespace Selroto.Media.Imaging
{
    /// <summary>
    /// Thrown when an image cannot be decoded, such as a PSD with an invalid header or an
    /// unsupported format.
    /// </summary>
    public class ImageException : Exception
    {
        public ImageException(string message) : base(message)
        {
        }
    }
}
