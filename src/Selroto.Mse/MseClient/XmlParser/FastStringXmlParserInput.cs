/*
 * Serves the fast XML parser from an in-memory string, so positions here are UTF-16 char indexes,
 * not byte offsets. Reads and substrings come straight from the string, and each search scans
 * forward from startIndex to InputLength, returning the first matching index or -1.
 */
using System;

namespace Selroto.Mse.MseClient.XmlParser
{
	internal sealed class FastStringXmlParserInput : FastXmlParserInput
	{
		private readonly string input;

		public FastStringXmlParserInput(string input)
		{
			// A null string is treated as empty, which makes InputLength 0, so every search
			// returns -1 at once.
			this.input = input ?? String.Empty;
			InputLength = this.input.Length;
		}

		public override char this[int index]
		{
			// Unlike the byte-based inputs, this returns the stored character itself, so non-ASCII
			// text is seen as is.
			get { return input[index]; }
		}

		public override void GetAsciiCharacterSequence(int startIndex, char[] targetBuffer, int targetBufferOffset, int length)
		{
			// Copies chars unchanged, whatever their range; string.CopyTo throws if either range
			// runs outside its string or array.
			input.CopyTo(startIndex, targetBuffer, targetBufferOffset, length);
		}

		public override string Substring(int startIndex, int length)
		{
			// Length counts chars; string.Substring throws when the range runs past the end.
			return input.Substring(startIndex, length);
		}

        public override int IndexOfAscii(int startIndex, char value)
        {
            // string.IndexOf throws when startIndex is greater than the length, so any start at or
            // past the end returns -1 here instead.
            if (startIndex >= InputLength)
                return -1;

            return input.IndexOf(value, startIndex);
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = input[i];
                if (currentChar == value1 || currentChar == value2)
                    return i;
            }

            return -1;
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = input[i];
                if (currentChar == value1 || currentChar == value2 || currentChar == value3)
                    return i;
            }

            return -1;
        }

        public override int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3, char value4)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = input[i];
                if (currentChar == value1 || currentChar == value2 || currentChar == value3 || currentChar == value4)
                    return i;
            }

            return -1;
        }

        public override int IndexOfNotAscii(int startIndex, char value)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                // Returns the first char that differs from value; a start at or past InputLength
                // skips the loop and gives -1.
                if (input[i] != value)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The None variants return the first char equal to none of the values; for ' ' and '\t'
        /// over "a\t b" from index 1 the result is 3.
        /// </summary>
        public override int IndexOfNoneAscii(int startIndex, char value1, char value2)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = input[i];
                if (currentChar != value1 && currentChar != value2)
                    return i;
            }

            return -1;
        }

        public override int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = input[i];
                if (currentChar != value1 && currentChar != value2 && currentChar != value3)
                    return i;
            }

            return -1;
        }

        public override int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3, char value4)
        {
            for (int i = startIndex; i < InputLength; i++)
            {
                char currentChar = input[i];
                if (currentChar != value1 && currentChar != value2 && currentChar != value3 && currentChar != value4)
                    return i;
            }

            return -1;
        }
    }
}
