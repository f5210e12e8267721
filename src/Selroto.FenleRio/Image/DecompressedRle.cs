using Selroto.VizProtocol;

namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// An RLE snapshot's header and its pixels once decompressed (4 bytes a pixel, in the
    /// header's byte order).
    /// </summary>
    public class DecompressedRle
    {
        public DecompressedRle()
        {
            Header = new SnapshotRleHeader();
        }

        public SnapshotRleHeader Header { get; private set; }

        public byte[] UncompressedData { get; set; }
    }

    /// <summary>
    /// The 24-byte header in front of an RLE snapshot, laid out as Selroto.VizProtocol's RleHeader reads it:
    /// int32 id 444445, marker, version, int32 width, int32 height, byte order, bit depth, split
    /// channels, optimized alpha (integers little-endian).
    /// </summary>
    public class SnapshotRleHeader
    {
        public const int HeaderSize = 24;
        private const int RleId = 444445;
        // Byte orders from 2 on are BGRA, lower ones RGBA (as Selroto.VizProtocol's RleDecoder reads them).
        private const int ByteOrderBgra = 2;

        public byte Marker { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public SnapshotFormat ByteOrder { get; private set; }
        public bool SplitChannels { get; private set; }

        /// <summary>
        /// Reads the header at offset and returns its size, so the run data starts that many
        /// bytes on.
        /// </summary>
        /// <exception cref="RleDecompressionException">The id is not the RLE id.</exception>
        public int Read(byte[] data, int offset)
        {
            var id = BinaryParsing.ReadInt32LittleEndian(data, offset);
            if (id != RleId)
            {
                throw new RleDecompressionException("Unexpected RLE id: " + id, null);
            }
            Marker = data[offset + 4];
            Width = BinaryParsing.ReadInt32LittleEndian(data, offset + 6);
            Height = BinaryParsing.ReadInt32LittleEndian(data, offset + 10);
            ByteOrder = data[offset + 14] >= ByteOrderBgra ? SnapshotFormat.Bgra : SnapshotFormat.Rgba;
            SplitChannels = data[offset + 16] == 1;
            return HeaderSize;
        }
    }
}
