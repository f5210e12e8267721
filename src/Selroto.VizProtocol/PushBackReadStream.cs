/*
 * Wraps a source as a read-only, non-seekable stream that lets a parser return bytes it has read,
 * so later reads see them again before any new source data. Returned bytes are copied into
 * segments on a stack. Each read is served from the top segment alone if one exists, and goes to
 * the source only once the stack is empty. Parsers use this to read a header, find that it belongs
 * to a text reply, and hand it back to the text reader.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selroto.VizProtocol
{
    public class PushBackReadStream : Stream
    {
        private readonly bool leaveOpen;
        /// <summary>
        /// The last pushed segment is read first, so pushing back A and then B yields B's bytes
        /// before A's.
        /// </summary>
        private readonly Stack<ArraySegment<byte>> preloaded;
        /// <summary>
        /// Set to null when the stream is closed without leaveOpen; every later operation then
        /// throws ObjectDisposedException.
        /// </summary>
        private Stream source;

        public PushBackReadStream(Stream source, bool leaveOpen)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (!source.CanRead)
            {
                throw new ArgumentException("Source stream must be readable.", nameof(source));
            }
            this.source = source;
            this.leaveOpen = leaveOpen;
            this.preloaded = new Stack<ArraySegment<byte>>();
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            ThrowIfNotOpen();
            // A read returns at most one segment's bytes and never mixes them with source data, so
            // it can return fewer bytes than asked even when more are available.
            int fromPreloaded = this.ReadFromPreloaded(buffer, offset, count);
            if (fromPreloaded > 0)
            {
                return fromPreloaded;
            }

            return this.source.Read(buffer, offset, count);
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            ThrowIfNotOpen();
            int fromPreloaded = this.ReadFromPreloaded(buffer, offset, count);
            if (fromPreloaded > 0)
            {
                // A read served from pushed-back bytes is returned synchronously as an already
                // completed task.
                return Task.FromResult(fromPreloaded);
            }
            return this.source.ReadAsync(buffer, offset, count, cancellationToken);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            // With leaveOpen set, the source stays open and this wrapper stays usable.
            if (!this.leaveOpen)
            {
                this.source.Close();
                this.source = null;
            }
        }

        public void PushBack(byte[] data, int offset, int count)
        {
            ThrowIfNotOpen();
            // Empty push-backs are ignored, so no empty segment lands on the stack.
            if (count == 0)
            {
                return;
            }
            // Copies the bytes so the caller may reuse its buffer after the call.
            var buffer = new byte[count];
            Buffer.BlockCopy(data, offset, buffer, 0, count);
            this.preloaded.Push(new ArraySegment<byte>(buffer));
        }

        private void ThrowIfNotOpen()
        {
            if (this.source == null)
            {
                throw new ObjectDisposedException("Can't perform operation on closed stream.");
            }
        }

        private int ReadFromPreloaded(byte[] buffer, int offset, int count)
        {
            int readCount = 0;
            if (this.preloaded.Count > 0)
            {
                ArraySegment<byte> preloadedData = this.preloaded.Pop();
                // If the whole segment fits in the request, it is consumed entirely.
                if (preloadedData.Count <= count)
                {
                    readCount = preloadedData.Count;
                }
                else
                {
                    // If only part fits, the rest goes back on the stack. Reading a 10-byte
                    // segment with count 4 copies 4 bytes and leaves a 6-byte segment starting 4
                    // bytes further into the same array.
                    readCount = count;
                    this.preloaded.Push(new ArraySegment<byte>(preloadedData.Array, preloadedData.Offset + readCount, preloadedData.Count - readCount));
                }
                Buffer.BlockCopy(preloadedData.Array, preloadedData.Offset, buffer, offset, readCount);
            }
            return readCount;
        }
    }
}
