/*
 * Rebuilds PlainTalkMessage objects from received bytes that arrive in chunks of any size. The
 * current field, the partial message and any pending raw count persist between Process calls, so a
 * message or a "{n}" block may span chunks. An unescaped space ends a field, LF ends a field and
 * the message, and CR is dropped. A '{' starts a decimal count, after which that many bytes are
 * copied verbatim, spaces and newlines included. Finished messages go to Callback in arrival order
 * at the end of each Process call. Clear resets all state.
 */
using System;
using System.Collections.Generic;

namespace Selroto.Mse.MseClient.Protocol
{
    public class PlainTalkParser
    {
        /// <summary>
        /// Accumulates the bytes of the field being read. It is doubled in size whenever a chunk
        /// might not fit.
        /// </summary>
        private byte[] buffer = new byte[1000000];
        private int bufferIndex;
        private PlainTalkMessage partialMessage = new PlainTalkMessage();
        private readonly Queue<PlainTalkMessage> completeMessages = new Queue<PlainTalkMessage>();

        /// <summary>
        /// True between '{' and '}' while the count digits are being read. remainingRaw then holds
        /// how many verbatim bytes are still owed.
        /// </summary>
        private bool readingRawCount;
        private int remainingRaw;

        public PlainTalkEventCallback Callback { get; set; }
        public int BytesReceived { get; set; }

        public void Clear()
        {
            BytesReceived = bufferIndex = remainingRaw = 0;
            partialMessage = new PlainTalkMessage();
            readingRawCount = false;
            completeMessages.Clear();
        }

        public void Process(byte[] data, int size)
        {
            // Resize buffer to fit new data (since unescaping can only reduce it size).
            while (bufferIndex + size >= buffer.Length)
            {
                // The check is against bufferIndex + size because a whole chunk, appended
                // verbatim, is the most one call can add.
                Array.Resize(ref buffer, buffer.Length * 2);
            }

            BytesReceived += size; // Update with the number of bytes received.

            for (var i = 0; i < size; ++i)
            {
                var b = data[i];
                if (readingRawCount)
                {
                    if (b == '}')
                    {
                        readingRawCount = false;
                    }
                    else
                    {
                        if (b < (byte)'0' || b > (byte)'9')
                        {
                            throw new FormatException("Invalid character in plaintalk length prefix.");
                        }
                        var digit = b - (byte)'0';
                        // Rejects a digit that would push the count past int.MaxValue. For
                        // example, 214748364 followed by 8 fails, because (2147483647 - 8) / 10 =
                        // 214748363.
                        if (remainingRaw > (int.MaxValue - digit) / 10)
                        {
                            throw new OverflowException("Plaintalk length prefix is too large.");
                        }
                        remainingRaw = (remainingRaw * 10) + digit;
                    }
                }
                else if (remainingRaw > 0)
                {
                    // Copies only what this chunk holds, and the remainder is finished in the next
                    // call. The loop's ++i supplies the last step, hence count - 1.
                    var count = Math.Min(remainingRaw, size - i);
                    remainingRaw -= count;
                    Buffer.BlockCopy(data, i, buffer, bufferIndex, count);
                    bufferIndex += count;
                    i += (count - 1);
                }
                else if (b == ' ')
                {
                    // After "{0}", remainingRaw stays 0, so this space adds the empty field.
                    partialMessage.AddField(buffer, 0, bufferIndex);
                    bufferIndex = 0;
                }
                else if (b == '\n')
                {
                    partialMessage.AddField(buffer, 0, bufferIndex);
                    bufferIndex = 0;
                    completeMessages.Enqueue(partialMessage);
                    partialMessage = new PlainTalkMessage();
                }
                else if (b == '{')
                {
                    readingRawCount = true;
                }
                else if (b != '\r')
                {
                    buffer[bufferIndex++] = b;
                }
            }

            // Delivery waits until the chunk is fully parsed. If parsing throws, messages
            // completed earlier in that chunk stay queued until the next call or Clear.
            while (completeMessages.Count > 0)
            {
                var msg = completeMessages.Dequeue();
                if (Callback != null)
                {
                    Callback(msg);
                }
            }
        }
    }
}
