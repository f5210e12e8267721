/*
 * Serves the fast XML parser from a seekable stream without loading it whole, keeping a sliding
 * window of bytes in memory. BufferData is the one place that moves the window: each read and
 * search first asks it for a position and length, then indexes the returned buffer slot directly.
 * The window also holds bytes just before the requested position, the history, so short backward
 * reads need no reseek, and a backward jump that lands close to the window doubles that history.
 * Searches request blocks that start small and double, so a nearby match reads little while a long
 * scan reads in larger chunks.
 */
using System;
using System.IO;
using System.Text;

namespace Selroto.Mse.MseClient.XmlParser
{
	internal sealed class FastStreamXmlParserInput : FastXmlParserInput
	{
		/// <summary>
		/// The starting buffer has length zero, so the first BufferData call, made in the
		/// constructor, always allocates.
		/// </summary>
		private static readonly byte[] EmptyByteArray = new byte[0];

		/// <summary>
		/// Size in bytes of the first block a search requests; each later block in the same search
		/// is twice the previous one.
		/// </summary>
		private const int InitialPrefetchSize = 32;
		/// <summary>
		/// Buffer sizes are this value times a power of two, and the constructor preloads from
		/// offset 0 at least this many bytes.
		/// </summary>
		private const int BaseBufferSize = 1024;
		/// <summary>
		/// Bytes to keep before a requested position; it only grows, doubling on backward jumps
		/// that land close to the window.
		/// </summary>
		private const int InitialHistoryBufferSize = 256;

		private readonly Stream inputStream;

		/// <summary>
		/// Window onto the stream: buffer[i] holds stream byte bufferStartPosition + i, and
		/// bufferLength is kept equal to buffer.Length.
		/// </summary>
		private byte[] buffer;
		private int bufferLength;
		private int bufferStartPosition;
	    private int historyBufferSize;

		public FastStreamXmlParserInput(Stream inputStream)
		{
			this.inputStream = inputStream;

			// The stream must support Length and Seek; Length is cast to int, so positions are
			// byte offsets that fit in an int.
			InputLength = (int) inputStream.Length;

		    historyBufferSize = InitialHistoryBufferSize;
		    buffer = EmptyByteArray;
			bufferStartPosition = 0;
			// With an empty buffer this takes the forward path with nothing to keep:
			// CreateBuffer(1024) gives 2048 bytes, which are read from offset 0.
			BufferData(0, BaseBufferSize);
		}

		public override char this[int index]
		{
			get
			{
				// Fast path: a position inside the window is read without calling BufferData, and
				// the byte is cast to char without decoding.
				if (index >= bufferStartPosition && index < (bufferStartPosition+bufferLength))
					return (char) buffer[index - bufferStartPosition];

				// Asking for one byte still refills the whole buffer, so nearby reads that follow
				// hit the fast path.
				var localIndex = BufferData(index, 1);
				return (char)buffer[localIndex];
			}
		}

		public override void GetAsciiCharacterSequence(int startIndex, char[] targetBuffer, int targetBufferOffset, int length)
		{
			var localIndex = BufferData(startIndex, length);
			for (int i = 0; i < length; i++)
			{
				targetBuffer[targetBufferOffset + i] = (char) buffer[localIndex + i];
			}
		}

		public override void GetByteSequence(int startIndex, byte[] targetBuffer, int targetBufferOffset, int length)
		{
			var localIndex = BufferData(startIndex, length);
			for (int i = 0; i < length; i++)
			{
				targetBuffer[targetBufferOffset + i] = buffer[localIndex + i];
			}
		}

		public override string Substring(int startIndex, int length)
		{
			// Decodes in place when the range lies in the window and ends strictly before the
			// window's end; otherwise BufferData moves the window first.
			if (startIndex >= bufferStartPosition && (startIndex+length) < (bufferStartPosition + bufferLength))
			{
				return Encoding.UTF8.GetString(buffer, startIndex - bufferStartPosition, length);
			}
			
			int bufferIndex = BufferData(startIndex, length);
			return Encoding.UTF8.GetString(buffer, bufferIndex, length);
		}

		/// <summary>
		/// Buffers in the provided data, with the specified position in the first position of the buffer/history buffer.
		/// </summary>
		/// <param name="position">Position in the input that must be available.</param>
		/// <param name="neededLength">Number of bytes needed from that position.</param>
		/// <returns>The index in the buffer that holds the requested position.</returns>
		private int BufferData(int position, int neededLength)
		{
			// Backward path: the position lies before the window, so the stream is reread from
			// shortly before it.
			if (position < bufferStartPosition)
			{
				// Buffer refill from before the buffer
				if (bufferStartPosition - position < historyBufferSize*2)
				{
					// Example: window at 1784, history 256, request at 1500; the gap of 284 is
					// under 512, so history becomes 512.
					historyBufferSize *= 2;
				}

				if (buffer.Length < (neededLength + historyBufferSize))
				{
					// Reallocates only when the buffer can't hold the needed bytes plus the
					// possibly doubled history.
					buffer = CreateBuffer(neededLength);
					bufferLength = buffer.Length;
				}
				
				// The refill starts history bytes before position, clamped at 0; in the example
				// 1500 - 512 = 988.
				int fillIndex = Math.Max(position - historyBufferSize, 0);

				inputStream.Seek(fillIndex, SeekOrigin.Begin);
				// The whole buffer is refilled and the old window dropped; in the example the
				// method returns 1500 - 988 = 512.
				ReadData(buffer, 0, buffer.Length);

				bufferStartPosition = fillIndex;
				return position - bufferStartPosition;
			}

			// Buffer refill from or after the buffer
			int offset = position - bufferStartPosition;
			// Amount of data we have in the buffer after the requested position
			int bufferDataSize = Math.Max(buffer.Length - offset, 0);

			// If we don't have to refill, just return the buffer index
			if (bufferDataSize >= neededLength)
			{
				// No refill needed: at least neededLength bytes already sit in the buffer from the
				// requested slot onward.
				return position - bufferStartPosition;
			}

			// How much data do we want to keep from the history buffer: only bytes right before
			// position, so none when position lies past the end of the buffer.
			int keepHistorySize = offset <= buffer.Length ? Math.Min(Math.Min(historyBufferSize, buffer.Length), offset) : 0;
			// How much data there is to have in the history buffer
			int existingHistorySize = Math.Min(buffer.Length, offset) - keepHistorySize;

			// The kept history is up to historyBufferSize bytes just before position, and anything
			// older is dropped. Example: window at 0, buffer 2048, history 256, 32 bytes requested
			// at 2040. That leaves offset 2040 with 8 bytes after it, keeps 256 bytes of history,
			// drops 1784, and keeps 264 in all.
			int keepDataSize = keepHistorySize + bufferDataSize;

			// The buffer is reused unless it is smaller than the needed length plus history; in
			// the example 2048 is at least 288, so it is reused.
			byte[] target = buffer.Length < (neededLength + historyBufferSize) ? CreateBuffer(neededLength) : buffer;
			
			if (keepDataSize > 0)
			{
			    // Moves the kept bytes to the front, history first, so the requested position
			    // lands at slot keepHistorySize.
			    Buffer.BlockCopy(buffer, existingHistorySize, target, 0, keepDataSize);

				// Reading resumes right after the last kept byte; in the example at 2040 + 8 =
				// 2048.
				inputStream.Seek(position + bufferDataSize, SeekOrigin.Begin);

				// In the example the window now starts at 1784 and the method returns 256.
				bufferStartPosition = position - keepHistorySize;
			}
			else
			{
				// Nothing to keep, as when position lies past the buffer: the refill starts
				// history bytes before position, clamped at 0, as on the backward path.
				int fillIndex = Math.Max(position - historyBufferSize, 0);

				inputStream.Seek(fillIndex, SeekOrigin.Begin);
				bufferStartPosition = fillIndex;
			}

			buffer = target;
			bufferLength = buffer.Length;

			// Fills the rest of the buffer after the kept bytes; in the example 1784 bytes from
			// stream offset 2048.
			ReadData(buffer, keepDataSize, buffer.Length - keepDataSize);

			return position - bufferStartPosition;
		}

	    private byte[] CreateBuffer(int neededLength)
	    {
            // Gives the smallest 1024 times a power of two that holds neededLength plus history:
            // 1024 and 256 give 1280/1024, rounded up to 2, so 2048; 32 and 512 give 1024.
            return new byte[(int)(BaseBufferSize * Math.Pow(2.0, Math.Ceiling(Math.Log(Math.Ceiling(((double)neededLength + (double)this.historyBufferSize) / (double)BaseBufferSize), 2.0))))];
	    }

	    /// <summary>
		/// Reads data to the specified buffer
		/// </summary>
		/// <param name="bytes">Target buffer</param>
		/// <param name="offset">Offset in target buffer</param>
		/// <param name="count">Number of bytes to read</param>
		private void ReadData(byte[] bytes, int offset, int count)
		{
			// Stream.Read may return fewer bytes than asked, so reading loops; a return of 0 means
			// end of stream and leaves the remaining slots untouched.
			int readData = count;
			while (readData > 0)
			{
				int x = inputStream.Read(bytes, offset, readData);
				if (x == 0)
					break;

				readData -= x;
				offset += x;
			}
		}

	    public override int IndexOfAscii(int startIndex, char value)
		{
			int localIndex = startIndex;
			// For startIndex 100 the first block covers 100 to 131 and the next 132 to 195, then
			// 128 bytes follow; one BufferData call makes each block resident.
			int prefetchSize = InitialPrefetchSize;
	        
		    while (localIndex < InputLength)
		    {
	            int sourceIndex = BufferData(localIndex, prefetchSize);
		        int blockEnd = localIndex + prefetchSize;

		        while (localIndex < blockEnd)
		        {
	                // Stops at the input's end inside a block, because a block's requested size
	                // may reach past InputLength.
	                if (localIndex >= InputLength)
	                    return -1;

		            // The byte is compared with the char, so only ASCII values can match.
		            if (buffer[sourceIndex] == value)
		                return localIndex;

		            sourceIndex += 1;
		            localIndex += 1;
		        }

		        prefetchSize *= 2;
		    }

		    return -1;
		}

        public override int IndexOfNotAscii(int startIndex, char value)
        {
            int localIndex = startIndex;
            int prefetchSize = InitialPrefetchSize;
            
            while (localIndex < InputLength)
            {
                int sourceIndex = BufferData(localIndex, prefetchSize);
                int blockEnd = localIndex + prefetchSize;

                while (localIndex < blockEnd)
                {
                    if (localIndex >= InputLength)
                        return -1;

                    if (buffer[sourceIndex] != value)
                        return localIndex;

                    sourceIndex += 1;
                    localIndex += 1;
                }

                prefetchSize *= 2;
            }

            return -1;
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2)
        {
            int localIndex = startIndex;
            int prefetchSize = InitialPrefetchSize;
            
            while (localIndex < InputLength)
            {
                int sourceIndex = BufferData(localIndex, prefetchSize);
                int blockEnd = localIndex + prefetchSize;

                while (localIndex < blockEnd)
                {
                    if (localIndex >= InputLength)
                        return -1;

                    var currentChar = (char) buffer[sourceIndex];
                    if (currentChar == value1 || currentChar == value2)
                        return localIndex;

                    sourceIndex += 1;
                    localIndex += 1;
                }

                prefetchSize *= 2;
            }

            return -1;
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3)
        {
            int localIndex = startIndex;
            int prefetchSize = InitialPrefetchSize;
            
            while (localIndex < InputLength)
            {
                int sourceIndex = BufferData(localIndex, prefetchSize);
                int blockEnd = localIndex + prefetchSize;

                while (localIndex < blockEnd)
                {
                    if (localIndex >= InputLength)
                        return -1;
                            
                    var currentChar = (char)buffer[sourceIndex];
                    if (currentChar == value1 || currentChar == value2 || currentChar == value3)
                        return localIndex;

                    sourceIndex += 1;
                    localIndex += 1;
                }

                prefetchSize *= 2;
            }

            return -1;
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3, char value4)
        {
            int localIndex = startIndex;
            int prefetchSize = InitialPrefetchSize;
            
            while (localIndex < InputLength)
            {
                int sourceIndex = BufferData(localIndex, prefetchSize);
                int blockEnd = localIndex + prefetchSize;

                while (localIndex < blockEnd)
                {
                    if (localIndex >= InputLength)
                        return -1;

                    var currentChar = (char)buffer[sourceIndex];
                    if (currentChar == value1 || currentChar == value2 || currentChar == value3 || currentChar == value4)
                        return localIndex;

                    sourceIndex += 1;
                    localIndex += 1;
                }

                prefetchSize *= 2;
            }

            return -1;
        }

        /// <summary>
        /// The None variants use the same block walk and return the first byte equal to none of the
        /// values.
        /// </summary>
        public override int IndexOfNoneAscii(int startIndex, char value1, char value2)
        {
            int localIndex = startIndex;
            int prefetchSize = InitialPrefetchSize;
            
            while (localIndex < InputLength)
            {
                int sourceIndex = BufferData(localIndex, prefetchSize);
                int blockEnd = localIndex + prefetchSize;

                while (localIndex < blockEnd)
                {
                    if (localIndex >= InputLength)
                        return -1;

                    var currentChar = (char) buffer[sourceIndex];
                    if (currentChar != value1 && currentChar != value2)
                        return localIndex;

                    sourceIndex += 1;
                    localIndex += 1;
                }

                prefetchSize *= 2;
            }

            return -1;
        }

        public override int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3)
        {
            int localIndex = startIndex;
            int prefetchSize = InitialPrefetchSize;
            
            while (localIndex < InputLength)
            {
                int sourceIndex = BufferData(localIndex, prefetchSize);
                int blockEnd = localIndex + prefetchSize;

                while (localIndex < blockEnd)
                {
                    if (localIndex >= InputLength)
                        return -1;

                    var currentChar = (char)buffer[sourceIndex];
                    if (currentChar != value1 && currentChar != value2 && currentChar != value3)
                        return localIndex;

                    sourceIndex += 1;
                    localIndex += 1;
                }

                prefetchSize *= 2;
            }

            return -1;
        }

        public override int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3, char value4)
        {
            int localIndex = startIndex;
            int prefetchSize = InitialPrefetchSize;
            
            while (localIndex < InputLength)
            {
                int sourceIndex = BufferData(localIndex, prefetchSize);
                int blockEnd = localIndex + prefetchSize;

                while (localIndex < blockEnd)
                {
                    if (localIndex >= InputLength)
                        return -1;

                    var currentChar = (char)buffer[sourceIndex];
                    if (currentChar != value1 && currentChar != value2 && currentChar != value3 && currentChar != value4)
                        return localIndex;

                    sourceIndex += 1;
                    localIndex += 1;
                }

                prefetchSize *= 2;
            }

            return -1;
        }
    }
}
