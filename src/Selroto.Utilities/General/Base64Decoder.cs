/*
 * Decodes standard Base64 text into bytes, using a lazily built table from character code to 6-bit
 * value and an overlay struct that splits each 24-bit group into bytes. Input is read four
 * characters at a time, and padding '=' in the third or fourth place shortens that group to one or
 * two output bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Utilities.General
{
    public class Base64Decoder
    {
        /// <summary>
        /// Int1 shares memory with Byte1 to Byte3, so on a little-endian machine Byte1 is the
        /// lowest byte and Byte3 the highest of the 24-bit value.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct ByteArray
        {
            [FieldOffset(0)]
            public byte Byte1;

            [FieldOffset(1)]
            public byte Byte2;

            [FieldOffset(2)]
            public byte Byte3;

            [FieldOffset(0)]
            public int Int1;
        }

        private static byte[] convertArray = null;

        public static byte[] Convert(string s)
        {
            if (string.IsNullOrEmpty(s))
                return new byte[0];
            if (s.Length % 4 != 0)
                throw new FormatException("Number of bytes is not a multiple of 4");

            if (convertArray == null)
            {
                // i counts up from 0, giving A-Z the values 0-25, a-z 26-51, digits 52-61, '+' 62
                // and '/' 63.
                byte i = 0;
                // The 123 entries cover codes up to 'z'; a higher character indexes past the end,
                // and that IndexOutOfRangeException becomes the FormatException below.
                convertArray = new byte[123];
                for (int j = 0; j < 123; j++) convertArray[j] = 0xFF;
                for (int j = 'A'; j <= 'Z'; j++) convertArray[j] = i++;
                for (int j = 'a'; j <= 'z'; j++) convertArray[j] = i++;
                for (int j = '0'; j <= '9'; j++) convertArray[j] = i++;
                convertArray['+'] = i++;
                convertArray['/'] = i++;
            }

            // Allocates three bytes per group; padding leaves fewer, and the resize at the end
            // trims to the count written, e.g. "TQ==" allocates 3 and keeps 1.
            byte[] s2 = new byte[s.Length * 3 / 4];
            ByteArray b = new ByteArray();

            int d = 0;
            for (int j = 0; j < s.Length; j += 4)
            {
                try
                {
                    if (s[j + 2] == '=')
                    {
                        b.Int1 = (convertArray[s[j]] << 18) | (convertArray[s[j + 1]] << 12);
                        s2[d++] = b.Byte3;
                    }
                    else if (s[j + 3] == '=')
                    {
                        b.Int1 = (convertArray[s[j]] << 18) | (convertArray[s[j + 1]] << 12) | (convertArray[s[j + 2]] << 6);
                        s2[d++] = b.Byte3;
                        s2[d++] = b.Byte2;
                    }
                    else
                    {
                        // Example: "TWFu" looks up 19, 22, 5 and 46, which combine to 0x4D616E and
                        // give the bytes 0x4D, 0x61, 0x6E in that order.
                        b.Int1 = (convertArray[s[j]] << 18) | (convertArray[s[j + 1]] << 12) | (convertArray[s[j + 2]] << 6) | (convertArray[s[j + 3]] << 0);
                        s2[d++] = b.Byte3;
                        s2[d++] = b.Byte2;
                        s2[d++] = b.Byte1;
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    throw new FormatException("Illegal character in string");
                }
            }
            Array.Resize(ref s2, d);
            return s2;
        }
    }
}
