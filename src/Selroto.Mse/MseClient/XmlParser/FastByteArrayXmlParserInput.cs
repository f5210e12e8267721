/*
 * Exposes an in-memory byte array to the fast XML parser through the FastXmlParserInput members,
 * with each byte counting as one position. Single-character reads and all searches cast a byte
 * straight to a char, so they match only single-byte ASCII values. Substring instead decodes the
 * chosen byte range as UTF-8 to recover full text. Every search walks forward from startIndex to
 * InputLength and returns the first matching index, or -1 when it reaches the end.
 */
using System;
using System.Text;

namespace Selroto.Mse.MseClient.XmlParser
{
	internal sealed class FastByteArrayXmlParserInput : FastXmlParserInput
	{
		private readonly byte[] input;
	    private readonly Encoding encoding;

		public FastByteArrayXmlParserInput(byte[] input)
		{
			// The array is held by reference, not copied, so later changes to the caller's array
			// are seen by later reads.
			this.input = input;

			// InputLength is the byte count, so every position and length on this input is a byte
			// offset, not a count of decoded characters.
			InputLength = input.Length;

            // One UTF8Encoding is made per input and reused by every Substring call.
            encoding = new UTF8Encoding();
		}

		public override char this[int index]
		{
			// A byte of 0x80 or higher becomes the char with the same code number, not a decoded
			// UTF-8 character.
			get { return (char)input[index]; }
		}

		public override void GetAsciiCharacterSequence(int startIndex, char[] targetBuffer, int targetBufferOffset, int length)
		{
			for (int i = 0; i < length; i++)
			{
				targetBuffer[targetBufferOffset + i] = (char)input[startIndex + i];
			}
		}

		public override void GetByteSequence(int startIndex, byte[] targetBuffer, int targetBufferOffset, int length)
		{
			// Copies raw bytes without decoding; Buffer.BlockCopy throws if either range runs
			// outside its array.
			Buffer.BlockCopy(input, startIndex, targetBuffer, targetBufferOffset, length);
		}

		public override string Substring(int startIndex, int length)
		{
			// Length is in bytes; a range that cuts through a multi-byte UTF-8 sequence decodes
			// the broken part as the replacement character.
			return encoding.GetString(input, startIndex, length);
		}

		public override int IndexOfAscii(int startIndex, char value)
	    {
	        // Bytes are compared as chars, so value must be ASCII to ever match; a start at or
	        // past InputLength skips the loop and gives -1.
	        for (int i = startIndex; i < InputLength; i++)
	        {
	            if ((char) input[i] == value)
	                return i;
	        }
            
            return -1;
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = (char) input[i];
                if (currentChar == value1 || currentChar == value2)
                    return i;
            }

            return -1;
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = (char)input[i];
                if (currentChar == value1 || currentChar == value2 || currentChar == value3)
                    return i;
            }

            return -1;
	    }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3, char value4)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = (char)input[i];
                if (currentChar == value1 || currentChar == value2 || currentChar == value3 || currentChar == value4)
                    return i;
            }

            return -1;
        }

        public override int IndexOfNotAscii(int startIndex, char value)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                // Finds the first byte that differs from value, for example the first non-space
                // after a run of spaces; -1 means the rest is all value.
                if ((char) input[i] != value)
                    return i;
            }

            return -1;
        }


        /// <summary>
        /// The None variants return the first byte equal to none of the values; for ' ' and '\t'
        /// over "a  b" from index 1 the result is 3.
        /// </summary>
        public override int IndexOfNoneAscii(int startIndex, char value1, char value2)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = (char) input[i];
                if (currentChar != value1 && currentChar != value2)
                    return i;
            }

            return -1;
        }

        public override int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = (char)input[i];
                if (currentChar != value1 && currentChar != value2 && currentChar != value3)
                    return i;
            }

            return -1;
        }

        public override int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3, char value4)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = (char)input[i];
                if (currentChar != value1 && currentChar != value2 && currentChar != value3 && currentChar != value4)
                    return i;
            }

            return -1;
        }
    }
}
