using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    public static class ReadStream
    {
        //
        // Summary:
        //     Reads to the next occurrence of a special last byte. The byte array read will
        //     not include the last byte.
        // Returns:
        //     A task returning byte array instances that will data until the end token or an
        //     empty instance if reading of the stream immediately resulted in EOF.
        public static async Task<byte[]> ReadUntilAsync(
            this Stream stream,
            byte endByte,
            CancellationToken cancellationToken)
        {
            // The buffer doubles whenever the scan reaches its end: 256, 512, 1024 and so on.
            byte[] buf = new byte[256];
            int scanned = 0, filled = 0;
            var pbrStream = stream as PushBackReadStream;
            while (true)
            {
                if (scanned == buf.Length)
                {
                    Array.Resize(ref buf, buf.Length * 2);
                }
                if (scanned == filled)
                {
                    // Without push-back only one byte is read per call, so nothing after the end
                    // byte is consumed. With push-back it reads as much as fits and returns the
                    // surplus afterwards.
                    int read = pbrStream == null ? 1 : buf.Length - scanned;
                    int baseOffset = scanned;
                    var result = await stream.ReadAsync(buf, baseOffset, read, cancellationToken).ConfigureAwait(false);
                    if (result == 0)
                    {
                        // At end of stream the bytes so far are returned without an end byte, and
                        // an empty array if nothing was read.
                        break;
                    }

                    filled += result;
                }
                if (buf[scanned] == endByte)
                {
                    break;
                }

                scanned++;
            }

            // These are the bytes read beyond the end byte. With filled 10 and the end byte at
            // index 3, 6 bytes go back. A value above 0 only occurs with multi-byte reads, i.e.
            // with a PushBackReadStream.
            int adjust = (filled - scanned) - 1;
            if (adjust > 0)
            {
                pbrStream.PushBack(buf, (scanned + 1), adjust);
            }
            Array.Resize(ref buf, scanned);
            return buf;
        }

        /// <summary>
        /// Throws EndOfStreamException if the stream ends early. Bytes already read stay in the
        /// buffer.
        /// </summary>
        internal static async Task ReadExactlyAsync(
            this Stream inStream,
            int count,
            byte[] buffer,
            CancellationToken cancellationToken,
            int offset = 0)
        {
            var readCount = 0;
            while (readCount < count)
            {
                int read = await inStream.ReadAsync(buffer, readCount + offset, count - readCount, cancellationToken)
                        .ConfigureAwait(false);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }
                readCount += read;
            }
        }
    }
}
