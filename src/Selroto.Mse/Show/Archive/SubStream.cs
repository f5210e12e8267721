/*
 * Exposes a read-only, seekable window onto a larger stream, from a fixed start offset for a given
 * length, so one stored archive entry can be read as a stream of its own. The window keeps its own
 * position in source-stream coordinates and moves the source there before each read, so several
 * windows over one source can be read in turn without disturbing each other.
 */
using System;
using System.IO;

namespace Selroto.Mse.Show.Archive
{
    public class SubStream : Stream
    {
        private readonly Stream sourceStream;
        private readonly long sourceOffset;

        private long length;
        /// <summary>
        /// Absolute position in the source stream, not relative to the window; the Position
        /// property converts by subtracting sourceOffset.
        /// </summary>
        private long position;

        public SubStream(Stream sourceStream, long offset, long length)
        {
            if (sourceStream == null)
            {
                throw new ArgumentNullException("sourceStream");
            }

            if (!sourceStream.CanSeek || !sourceStream.CanRead)
            {
                throw new ArgumentException("The source stream does not support reading or seeking. Both are needed.", "sourceStream");
            }

            // The whole range must lie inside the source: with a 2000-byte source, offset 1500 and
            // length 600 is rejected because 2100 exceeds 2000.
            if (offset < 0 || length < 0 || offset + length > sourceStream.Length)
            {
                throw new ArgumentOutOfRangeException("offset+length", "Offset and length need to specify a valid range of the source stream.");
            }

            this.sourceStream = sourceStream;
            this.length = length;
            // Starting at the window's offset makes Position read as 0.
            this.position = this.sourceOffset = offset;
        }

        public override long Length
        {
            get { return length; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override long Position
        {
            get { return position - sourceOffset; }
            // Positions past the end are accepted; Read then finds nothing available and returns
            // 0.
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Negative position value was specified.");
                }

                position = value + sourceOffset;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Bytes left in the window: offset 1024, length 100, position 1100 gives 24, so a
            // request for 50 bytes is cut to 24.
            long available = (length + sourceOffset) - position;
            if (available <= 0)
            {
                return 0;
            }

            if (available < count)
            {
                count = (int) available;
            }

            // The source may have been moved by another reader, so it is repositioned on every
            // read.
            sourceStream.Position = position;
            int read = sourceStream.Read(buffer, offset, count);
            position += read;
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long relativeOffset;

            switch (origin)
            {
                case SeekOrigin.Begin:
                    relativeOffset = offset;
                    break;
                case SeekOrigin.Current:
                    // Position is already relative to the window, so the result stays relative
                    // too.
                    relativeOffset = Position + offset;
                    break;
                case SeekOrigin.End:
                    relativeOffset = Length + offset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("origin");
            }

            if (relativeOffset < 0)
            {
                throw new ArgumentOutOfRangeException("offset+origin", "Negative position value was specified.");
            }

            // Stored in absolute terms, but the returned value is relative to the window.
            position = sourceOffset + relativeOffset;
            return relativeOffset;
        }

        public override void SetLength(long value)
        {
            length = value;
        }

        public override void Flush()
        {
            sourceStream.Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
