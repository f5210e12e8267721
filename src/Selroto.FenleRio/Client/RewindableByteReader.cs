/*
 * Wraps a stream in a TaskStream for asynchronous reads and lets the caller push back the tail of
 * the last read. Read serves pushed-back bytes first, from an already completed task, before it
 * touches the stream again. Only one read may be pending at a time, and each Rewind needs a
 * completed Read before it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Selroto.Threading.Tasks;

namespace Selroto.FenleRio.Client
{
	public class RewindableByteReader
	{
		readonly TaskStream taskStream;
		/// <summary>
		/// Bytes handed back by Rewind, which the next Read returns before reading new data from
		/// the stream.
		/// </summary>
		ArraySegment<byte>? putBackSegment;
		byte[] buffer;
		Task<ArraySegment<byte>> lastReadTask;

		public RewindableByteReader(Stream stream)
		{
			this.taskStream = new TaskStream(stream, TaskCreationOptions.None);
		}

		public RewindableByteReader(TaskStream taskStream)
		{
			this.taskStream = taskStream;
		}

		public Task<ArraySegment<byte>> Read(int maxBytes)
		{
			if (lastReadTask != null && !lastReadTask.IsCompleted)
			{
				throw new InvalidOperationException("Read operation already in progress.");
			}
			Task<ArraySegment<byte>> readTask;
			if (putBackSegment != null)
			{
				// A completed task lets callers await pushed-back bytes the same way they await
				// stream reads.
				var completionSource = new TaskCompletionSource<ArraySegment<byte>>(null);
				completionSource.SetResult(ReadFromPutBackSegment(maxBytes));
				readTask = completionSource.Task;
			}
			else
			{
				// A new buffer on each read keeps earlier segments and the put-back bytes from
				// being overwritten.
				buffer = new byte[maxBytes];
				readTask = taskStream.Read(buffer, 0, buffer.Length);
			}
			lastReadTask = readTask;
			return readTask;
		}

		public void Rewind(int byteCount)
		{
			if (byteCount == 0)
			{
				return;
			}
			if (lastReadTask != null && !lastReadTask.IsCompleted)
			{
				throw new InvalidOperationException("Cannot rewind while read operation is ongoing");
			}
			if (lastReadTask == null)
			{
				throw new InvalidOperationException("Previous operation was not a read operation.");
			}
			var buffer = lastReadTask.Result;
			if (byteCount > buffer.Count)
			{
				throw new ArgumentOutOfRangeException("byteCount", "Cannot rewind beyond last read.");
			}
			// The put-back segment covers the last byteCount bytes of the last read plus any bytes
			// still left over after it. Example: with 8 bytes put back, Read(5) returns 5 and
			// leaves 3, then Rewind(2) gives a segment of 2 + 3 = 5 bytes.
			putBackSegment = new ArraySegment<byte>(buffer.Array, buffer.Offset + buffer.Count - byteCount, byteCount + (putBackSegment.HasValue ? putBackSegment.Value.Count : 0));
			// Clearing this means a second Rewind without a Read in between throws.
			lastReadTask = null;
		}

		private ArraySegment<byte> ReadFromPutBackSegment(int maxBytes)
		{
			var buffer = putBackSegment.Value;
			if (maxBytes >= buffer.Count)
			{
				putBackSegment = null;
				return buffer;
			}
			else
			{
				putBackSegment = new ArraySegment<byte>(buffer.Array, buffer.Offset + maxBytes, buffer.Count - maxBytes);
				return new ArraySegment<byte>(buffer.Array, buffer.Offset, maxBytes);
			}
		}
	}
}
