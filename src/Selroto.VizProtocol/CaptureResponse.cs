/*
 * Reads one capture reply, made of a 14-byte header followed by a chunk of image data, and returns
 * the chunk or throws a VizException. The header holds a little-endian status at offset 0, a type
 * name of up to 6 bytes at offset 4 and the chunk length at offset 10. When the status is not 1
 * and the header contains no zero byte, the header is pushed back and read as the start of a
 * VizMessage text reply, which requires the stream to be a PushBackReadStream. DecodeRleBytes
 * turns a run-length chunk into the raw layout through RleHeader and RleDecoder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    public static class CaptureResponse
    {
        public const int HeaderSize = 14;

        public static int GetImageChunkSize(byte[] header)
        {
            // The chunk length occupies header bytes 10 to 13.
            return BinaryParsing.ReadInt32LittleEndian(header, 10);
        }

        public static async Task<byte[]> ReadCaptureImage(Stream inStream, CancellationToken cancellationToken)
        {
            var header = new byte[HeaderSize];
            await ReadStream.ReadExactlyAsync(inStream, HeaderSize, header, cancellationToken).ConfigureAwait(false);
            const string Message = "VizEngine returned status '{0}'.";
            int status = BinaryParsing.ReadInt32LittleEndian(header, 0);
            if (status != 1)
            {
                VizMessage remainingMessage = null;
                // True only when none of the 14 header bytes is zero. A binary status such as 2 is
                // stored as 02 00 00 00 and contains zeros, so the text reading is tried only for
                // headers that could be text.
                bool isNonZero = !header.Any(b => b == 0);
                if (isNonZero)
                {
                    // The cast throws InvalidCastException for any other stream type.
                    var pbr = (PushBackReadStream)inStream;
                    pbr.PushBack(header, 0, header.Length);
                    remainingMessage = await TextResponse.ReadVizMessageAsync(pbr, cancellationToken).ConfigureAwait(false);
                }
                throw new VizException(string.Format(CultureInfo.CurrentCulture, Message, status), remainingMessage);
            }

            int chunkSize = GetImageChunkSize(header);
            // A top byte of 0x80 or more reads as a negative length, which cannot size an array.
            if (chunkSize < 0)
            {
                const string ChunkSizeErrorMessage = "VizEngine returned invalid capture response with negative chunk size";
                throw new VizException(ChunkSizeErrorMessage);
            }

            // The type name is cut at its first zero byte, so "RAW" padded with zeros compares
            // equal to "RAW".
            string captureType = BinaryParsing.ReadUtf8String(header, 4, 6);

            var imageData = new byte[chunkSize];
            await ReadStream.ReadExactlyAsync(inStream, chunkSize, imageData, cancellationToken)
                      .ConfigureAwait(false);

            // A RAW chunk must hold at least the 22-byte raw header, and its width and height
            // fields at chunk offsets 10 and 14 must be nonzero. Other capture types are returned
            // without these checks.
            if (captureType == "RAW")
            {
                if (imageData.Length < RawHeader.RawHeaderSize)
                {
                    const string RawSizeErrorMessage = "VizEngine returned invalid capture response shorter than the raw header";
                    throw new VizException(RawSizeErrorMessage);
                }

                int width = BinaryParsing.ReadInt32LittleEndian(imageData, RawHeader.RawWidthOffset);
                int height = BinaryParsing.ReadInt32LittleEndian(imageData, RawHeader.RawHeightOffset);
                if (width == 0 || height == 0)
                {
                    const string CaptureErrorMessage = "VizEngine returned invalid capture response with width/height zero";
                    throw new VizException(CaptureErrorMessage);
                }
            }

            return imageData;
        }

        public static byte[] DecodeRleBytes(byte[] imageData)
        {
            if (imageData == null)
            {
                throw new ArgumentNullException(nameof(imageData));
            }

            // skip holds the number of bytes after the RLE header. DecodeBuffer takes it as the
            // count to decode, starting at offset RleHeaderSize.
            int skip = imageData.Length - RleHeader.RleHeaderSize;
            // First scan header of compressed data to get dimensions for decompressed image.
            var header = new RleHeader(imageData, 0);

            // Decompress RLE commands.
            var decoder = new RleDecoder(header);
            decoder.DecodeBuffer(imageData, skip, RleHeader.RleHeaderSize);

            // The result is a 22-byte RawHeader describing 8-bit BGRA pixels, followed by the
            // pixel data.
            return decoder.CreateRawResult();
        }
    }
}
