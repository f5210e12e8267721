using System;
using System.IO;
using System.Threading.Tasks;

namespace Selroto.Threading.Tasks
{
    /// <summary>
    /// Task-based reads and writes over a stream, built on the stream's Begin/End methods.
    /// Writes are queued, so each one starts only after the previous write has finished and
    /// their bytes reach the stream in call order.
    /// </summary>
    public class TaskStream
    {
        private readonly Stream stream;
        private readonly TaskCreationOptions options;
        private readonly object writeLock = new object();
        private Task lastWriteTask;

        public TaskStream(Stream stream)
            : this(stream, TaskCreationOptions.None)
        {
        }

        public TaskStream(Stream stream, TaskCreationOptions options)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            this.stream = stream;
            this.options = options;
        }

        public bool CanRead
        {
            get { return stream.CanRead; }
        }

        /// <summary>
        /// Reads up to count bytes into buffer at offset. The segment's count is the number of
        /// bytes read; 0 means the other end closed the stream.
        /// </summary>
        public Task<ArraySegment<byte>> Read(byte[] buffer, int offset, int count)
        {
            return Task<ArraySegment<byte>>.Factory.FromAsync(
                stream.BeginRead,
                ar => new ArraySegment<byte>(buffer, offset, stream.EndRead(ar)),
                buffer, offset, count, null, options);
        }

        /// <summary>
        /// Reads up to maxBytes and returns exactly the bytes read; an empty array means the
        /// other end closed the stream.
        /// </summary>
        public Task<byte[]> Read(int maxBytes)
        {
            return Read(new byte[maxBytes], 0, maxBytes).ContinueWith(t =>
            {
                var segment = t.Result;
                var bytes = new byte[segment.Count];
                Buffer.BlockCopy(segment.Array, segment.Offset, bytes, 0, segment.Count);
                return bytes;
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        public Task Write(byte[] buffer)
        {
            return Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Queues a write of count bytes from buffer at offset. The task faults when this write
        /// fails; a failed earlier write does not stop it.
        /// </summary>
        public Task Write(byte[] buffer, int offset, int count)
        {
            lock (writeLock)
            {
                Func<Task> write = () => Task.Factory.FromAsync(stream.BeginWrite, stream.EndWrite, buffer, offset, count, null, options);
                lastWriteTask = lastWriteTask == null ? write() : lastWriteTask.ContinueWith(t => write()).Unwrap();
                return lastWriteTask;
            }
        }
    }
}
