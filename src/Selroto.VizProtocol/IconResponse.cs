/*
 * Reads an icon reply, made of a 4-byte header holding big-endian 16-bit width and height,
 * followed by Width*Height*3 bytes of pixel data. The pixel read goes through
 * BinaryResponseErrorChecking, so a text error reply in place of the pixels becomes a
 * VizException. The returned array includes the header.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    public class IconInfo
    {
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Uses three bytes per pixel, so a 16 by 16 icon needs 768 bytes.
        /// </summary>
        public int NeededBytes => Width * Height * 3;
    }

    public static class IconResponse
    {
        public const int HeaderSize = 4;
        public const int BytesPerPixel = 3;
        public const int WidthOffset = 0;
        public const int HeightOffset = 2;

        public static async Task<byte[]> ReadIcon(Stream inStream, CancellationToken cancellationToken)
        {
            var header = new byte[HeaderSize];
            await inStream.ReadExactlyAsync(HeaderSize, header, cancellationToken).ConfigureAwait(false);
            IconInfo info = GetIconInfo(header);
            // A zero dimension means the header is not an icon. The four header bytes, decoded as
            // UTF-8, are attached to the exception as the message text.
            if (info.Width == 0 || info.Height == 0)
            {
                const string Message = "VizEngine returned invalid icon with width/height zero";
                throw new VizException(Message, new VizMessage("0", Encoding.UTF8.GetString(header)));
            }
            int count = info.NeededBytes;
            // With skipHeaderSize 0 the header stays in the result, so a 2 by 2 icon returns 4 +
            // 12 = 16 bytes.
            return await BinaryResponseErrorChecking.ReadBinaryAndCheckError(
                            inStream, cancellationToken, header, count, 0)
                .ConfigureAwait(false);
        }

        public static IconInfo GetIconInfo(byte[] iconData)
        {
            if (iconData == null)
            {
                throw new ArgumentNullException(nameof(iconData));
            }

            int width = BinaryParsing.ReadInt16BigEndian(iconData, 0);
            int height = BinaryParsing.ReadInt16BigEndian(iconData, 2);
            return new IconInfo { Width = width, Height = height };
        }
    }
}
