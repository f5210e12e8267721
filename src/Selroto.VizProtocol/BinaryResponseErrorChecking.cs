/*
 * Reads a fixed-size binary payload from a response stream while watching for a text error reply
 * in its place. ReadBinaryAndCheckError collects bytes in a MemoryStream. After each read it asks
 * IsErrorResponse whether the bytes so far begin with a number followed by " ERROR". If so, it
 * hands the whole reply to TextResponse.ReadVizMessageAsync and throws a VizException that carries
 * the message. How it reads and how it recovers depend on whether the stream is a
 * PushBackReadStream, because only that kind lets it read in blocks and return bytes to the
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    internal static class BinaryResponseErrorChecking
    {
        internal static async Task<byte[]> ReadBinaryAndCheckError(
            Stream inStream,
            CancellationToken cancellationToken,
            byte[] alreadyReadHeader,
            int possibleDataSize,
            int skipHeaderSize)
        {
            var readStream = inStream as PushBackReadStream;
            var readBytes = new MemoryStream();
            // Header bytes the caller has already consumed are kept at the front. They are then
            // part of the error check and of the returned data, unless skipHeaderSize drops them.
            if (alreadyReadHeader != null)
            {
                readBytes.Write(alreadyReadHeader, 0, alreadyReadHeader.Length);
            }

            const int BufferSize = 4 * 1024;
            var readDataCount = 0;
            var buffer = new byte[BufferSize];
            while (true)
            {
                // Without push-back, the loop reads one byte at a time so that nothing past the
                // payload or the error text is taken from the stream. With push-back, it reads up
                // to 4 KiB but never more than the bytes still expected; possibleDataSize counts
                // only bytes read in this loop, not the passed header.
                var readCount = readStream == null
                    ? 1
                    : Math.Min(buffer.Length, possibleDataSize - readDataCount);
                int bytesRead = await inStream.ReadAsync(buffer, 0, readCount, cancellationToken).ConfigureAwait(false);
                // A zero-byte read means the stream ended before the payload was complete.
                if (bytesRead == 0)
                {
                    const string Message = "Reached end of stream while reading image response.";
                    throw new EndOfStreamException(Message);
                }

                readBytes.Write(buffer, 0, bytesRead);
                readDataCount += bytesRead;

                // GetBuffer exposes the MemoryStream's backing array, so no copy is made on each
                // pass.
                if (IsErrorResponse(readBytes.GetBuffer(), 0, readDataCount))
                {
                    // The possibly remaining data in the stream are interpreted
                    // as a final VizMessage. Push back the already read data
                    // before reading the rest of the stream to allow reading
                    // HTTP responses with update pushes.
                    Stream data;
                    if (readStream == null)
                    {
                        // Reads up to the zero terminator and appends that text, then rewinds so
                        // the message parser sees the reply from its first byte.
                        byte[] moreData = await inStream.ReadUntilAsync(0, cancellationToken).ConfigureAwait(false);
                        readBytes.Write(moreData, 0, moreData.Length);
                        readBytes.Position = 0;
                        data = readBytes;
                    }
                    else
                    {
                        // Position equals all bytes written, header included, so the complete
                        // reply goes back onto the stream and is read again from its start.
                        readStream.PushBack(readBytes.GetBuffer(), 0, (int)readBytes.Position);
                        data = readStream;
                    }

                    VizMessage message = await TextResponse.ReadVizMessageAsync(data, cancellationToken)
                                               .ConfigureAwait(false);
                    throw new VizException("Image read error", message);
                }

                // Every read is capped at the remaining count, so the total lands exactly on
                // possibleDataSize and the loop ends there.
                if (readDataCount == possibleDataSize)
                {
                    break;
                }
            }

            // Drops the first skipHeaderSize bytes. With a 4-byte header already read, 12 payload
            // bytes and a skip of 0, the result is all 16 bytes.
            var responseBytes = new byte[readBytes.Position - skipHeaderSize];
            readBytes.Position = skipHeaderSize;
            readBytes.Read(responseBytes, 0, responseBytes.Length);
            return responseBytes;
        }

        /// <summary>
        /// Returns true when the data begins with zero or more ASCII digits followed by " ERROR".
        /// For example, "42 ERROR ..." gives true, while "12 OK" gives false.
        /// </summary>
        private static bool IsErrorResponse(IList<byte> data, int offset, int count)
        {
            const string ErrorHeader = " ERROR";
            int end = offset + count;
            int actualStart;
            for (actualStart = offset; actualStart != end; actualStart++)
            {
                byte b = data[actualStart];
                const int Digit0 = 48; // '0';
                const int Digit9 = 57; // '9';
                if (b < Digit0 || b > Digit9)
                {
                    break;
                }
            }

            // Data made only of digits so far cannot yet be told apart from an error reply, so it
            // counts as not an error.
            if (actualStart == end)
            {
                return false;
            }

            for (int i = 0; i < ErrorHeader.Length; ++i)
            {
                if (data[actualStart + i] != ErrorHeader[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
