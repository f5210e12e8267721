/*
 * Static helpers that decode integers and strings at fixed positions in raw response byte arrays,
 * which the capture, icon and raw-header parsers call with fixed offsets. Callers must size
 * buffers so the read fits; an out-of-range offset surfaces as IndexOutOfRangeException from the
 * array access.
 */
using System;
using System.Text;

namespace Selroto.VizProtocol
{
    public static class BinaryParsing
    {
        public static int ReadInt32LittleEndian(byte[] buffer, int offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // The least significant byte comes first, so bytes 01 02 00 00 give 0x00000201 = 513.
            // A top byte of 0x80 or more makes the result negative, which callers check for.
            return (
                       buffer[offset + 0] << 0 |
                       buffer[offset + 1] << 8 |
                       buffer[offset + 2] << 16 |
                       buffer[offset + 3] << 24);
        }

        public static int ReadInt16BigEndian(byte[] buffer, int offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // The most significant byte comes first, so bytes 01 02 give 258. The value is built
            // in an int without sign extension, so it ranges from 0 to 65535.
            return (
                      buffer[offset + 0] << 8 |
                      buffer[offset + 1] << 0);
        }

        public static string ReadUtf8String(byte[] buffer, int offset, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // Enforce stop at the first null terminator
            for (int i = offset; i < (offset + length); ++i)
            {
                if (buffer[i] == 0)
                {
                    // Shortens the decoded range to the bytes before the first zero. "RAW"
                    // followed by three zero bytes with length 6 gives length 3 and the result
                    // "RAW".
                    length = i - offset;
                    break;
                }
            }

            // If no zero byte is found, the whole given length is decoded.
            return Encoding.UTF8.GetString(buffer, offset, length);
        }
    }
}
