/*
 * Reads a stream to its end into a byte array sized exactly to the data. A buffer grows by
 * doubling, and a one-byte probe tells a full buffer apart from the end of the stream.
 */
using System;
using System.IO;

namespace Selroto.Utilities.General
{
    public static class StreamTools
    {
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            if (initialLength < 1)
            {
                // A length below 1 falls back to a 32768-byte starting buffer.
                initialLength = 32768;
            }

            byte[] buf = new byte[initialLength];
            int totalBytesRead = 0;
            int bytesRead;

            while ((bytesRead = stream.Read(buf, totalBytesRead, buf.Length - totalBytesRead)) > 0)
            {
                totalBytesRead += bytesRead;

                if (totalBytesRead == buf.Length)
                {
                    // The buffer is full, so one byte is read to check for more data. If the
                    // stream has ended, the full buffer is already the exact size and is returned
                    // without a copy.
                    int nextByte = stream.ReadByte();

                    if (nextByte == -1)
                    {
                        return buf;
                    }

                    // For example, with initialLength 4 and a 5-byte stream, the fifth byte is
                    // probed, the buffer grows to 8 and the count goes to 5. The next Read returns
                    // 0, and the result is trimmed to 5 bytes.
                    byte[] bigBuffer = new byte[buf.Length * 2];
                    Array.Copy(buf, bigBuffer, buf.Length);
                    bigBuffer[totalBytesRead] = (byte)nextByte;
                    buf = bigBuffer;

                    totalBytesRead ++;
                }
            }

            // An empty stream gives an empty array.
            var slimBuffer = new byte[totalBytesRead];
            Array.Copy(buf, slimBuffer, totalBytesRead);

            return slimBuffer;
        }
    }
}
