using Selroto.VizProtocol;

namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// The 22-byte header in front of a RAW snapshot's pixels, read through Selroto.VizProtocol's
    /// <see cref="RawHeader"/>.
    /// </summary>
    public class SnapshotRawHeader
    {
        public SnapshotFormat ByteOrder { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Reads the header at offset and returns its size, so the pixels start that many bytes on.
        /// </summary>
        public int Read(byte[] data, int offset)
        {
            var header = new RawHeader(data, offset);
            // RawHeader accepts only "RGBA" and "BGRA".
            ByteOrder = header.PixelFormat == "BGRA" ? SnapshotFormat.Bgra : SnapshotFormat.Rgba;
            Width = header.Width;
            Height = header.Height;
            return RawHeader.RawHeaderSize;
        }
    }
}
