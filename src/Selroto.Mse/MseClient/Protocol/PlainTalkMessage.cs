/*
 * Holds one plaintalk message as an ordered list of UTF-8 byte fields and converts it to strings
 * and to wire bytes. Strings are decoded lazily into a cache array that is grown to the current
 * field count on every string access, so fields added after a read are still seen. ToBytes joins
 * fields with single spaces and ends the line with CR LF. It gives an empty field, or one
 * containing a space, CR, LF or '{', a "{length}" prefix so the receiver reads its bytes verbatim.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Selroto.Mse.MseClient.Protocol
{
    public class PlainTalkMessage
    {
        /// <summary>
        /// Each entry is a private copy made by AddField, so later changes to the caller's buffer
        /// do not alter the message.
        /// </summary>
        private readonly List<byte[]> fields;
        /// <summary>
        /// Decoded string cache. It is null until the first string access, and a null slot means
        /// that field has not been decoded yet.
        /// </summary>
        private string[] stringFields;

        /// <summary>
        /// Store plaintalk messages as collection of byte arrays.
        /// The messages can then be converted back and forth to string arrays.
        /// </summary>
        public PlainTalkMessage()
        {
            fields = new List<byte[]>(8); // Messages are usually less than 8 fields long?
            stringFields = null;
        }

        public PlainTalkMessage(params string[] strFields)
            : this()
        {
            foreach (var f in strFields)
            {
                AddField(f);
            }
        }

        public PlainTalkMessage(params byte[][] byteFields)
            : this()
        {
            foreach (var f in byteFields)
            {
                AddField(f, 0, f.Length);
            }
        }

        public PlainTalkMessage(IEnumerable<string> strFields)
            : this()
        {
            foreach (var f in strFields)
            {
                AddField(f);
            }
        }

        public IList<byte[]> ByteFields
        {
            get
            {
                return fields;
            }
        }

        public int Count
            {
                get{ return fields.Count; }
            }

        /// <summary>
        /// Counts the decimal digits of the length and adds two for the braces. For example, 123
        /// gives 3 digits and 5 bytes ("{123}"), and 0 gives "{0}" at 3 bytes.
        /// </summary>
        private static int EscapingPrefixByteCount(int blockLength)
        {
            var digitsRequired = 1;
            var remainder = blockLength;
            while (remainder >= 10)
            {
                remainder /= 10;
                ++digitsRequired;
            }
            return digitsRequired + 2; // '{', <length digits>, '}'
        }

        private static int FieldEscapingLength(byte[] field)
        {
            // An empty field still needs "{0}"; otherwise it would vanish between two delimiters
            // on the wire.
            if (field.Length == 0)
            {
                return EscapingPrefixByteCount(0);
            }

            foreach (var b in field)
            {
                switch (b)
                {
                    case (byte)'\n':
                    case (byte)'\r':
                    case (byte)' ':
                    case (byte)'{':
                        {
                            // Need escape of type '{'<number where number is length escaped block>'}'
                            return EscapingPrefixByteCount(field.Length);
                        }
                }
            }
            return 0; // No character requires escaping.
        }

        /// <summary>
        /// Fills digits right to left, from the slot before '}' down to the slot after '{'. For
        /// length 45 and byteCount 4, slot 3 gets '}', slot 2 gets '5', slot 1 gets '4' and slot 0
        /// gets '{'. byteCount must come from EscapingPrefixByteCount for the same length, or
        /// digits are lost or zero-padded.
        /// </summary>
        private static void CopyEscapingPrefix(byte[] buffer, int startIndex, int blockLength, int byteCount)
        {
            buffer[startIndex + byteCount - 1] = (byte)'}';
            var remainder = blockLength;
            for (var i = startIndex + byteCount - 2; i >= startIndex + 1; i--)
            {
                int digit;
                remainder = Math.DivRem(remainder, 10, out digit);
                buffer[i] = (byte)(digit + (byte)'0');
            }
            buffer[startIndex] = (byte)'{';
        }

        public string this[int index]
        {
            get
            {
                EnsureArray();
                EnsureArrayIndex(index);
                return stringFields[index];
            }
        }

        /// <summary>
        /// Does not touch the string cache. EnsureArray resizes it on the next string access.
        /// </summary>
        public void AddField(byte[] buffer, int startIndex, int length)
        {
            var copy = new byte[length];
            Array.Copy(buffer, startIndex, copy, 0, length);
            fields.Add(copy);
        }

        public void AddField(string field)
        {
            if (field == null)
            {
                // A null field is sent as an empty field, which ToBytes escapes as "{0}".
                field = string.Empty;
            }
            var buffer = Encoding.UTF8.GetBytes(field);
            AddField(buffer, 0, buffer.Length);
        }

        public bool Contains(string field)
        {
            EnsureArray();
            // Decodes fields one at a time and stops at the first exact, case-sensitive match.
            for (var i = 0; i < fields.Count; i++)
            {
                EnsureArrayIndex(i);
                if (stringFields[i] == field)
                {
                    return true;
                }
            }
            return false;
        }

        public string[] ToStringArray()
        {
            EnsureArray();

            for (var i = 0; i < fields.Count; i++)
            {
               EnsureArrayIndex(i);
            }

            // Returns the cache array itself, so writes into it change what the indexer returns.
            return stringFields;
        }

        public override string ToString()
        {
            return string.Join(" | ", ToStringArray());
        }

        public byte[] ToBytes()
        {
            // Pass 1: figure out required length number field escaping

            var length = 2 + Math.Max(fields.Count - 1, 0); // \n and delimiter spaces
            // For the fields "a", "b c" and "": 2 + 2 spaces + 1 + (3 + 3) + (0 + 3) = 14 bytes,
            // giving `a {3}b c {0}` followed by CR LF. A message with no fields is just CR LF.
            var escapingPrefixLengths = new int[fields.Count];
            for (var i = 0; i < fields.Count; ++i)
            {
                length += fields[i].Length;
                escapingPrefixLengths[i] = FieldEscapingLength(fields[i]);
                length += escapingPrefixLengths[i];
            }

            // Pass 2: copy to buffer
            var buffer = new byte[length];
            var bufferIndex = 0;
            for (var i = 0; i < fields.Count; i++)
            {
                if (i > 0)
                {
                    buffer[bufferIndex++] = (byte)' ';
                }
                if (escapingPrefixLengths[i] > 0)
                {
                    CopyEscapingPrefix(buffer, bufferIndex, fields[i].Length, escapingPrefixLengths[i]);
                    bufferIndex += escapingPrefixLengths[i];
                }
                Array.Copy(fields[i], 0, buffer, bufferIndex, fields[i].Length);
                bufferIndex += fields[i].Length;
            }
            buffer[bufferIndex] = (byte)'\r';
            buffer[bufferIndex + 1] = (byte)'\n';
            return buffer;
        }

        private void EnsureArray()
        {
            if (stringFields == null)
            {
                stringFields = new string[fields.Count];
            }
            else if (stringFields.Length != fields.Count)
            {
                // Array.Resize keeps the strings already decoded, so only new fields get decoded
                // later.
                Array.Resize(ref stringFields, fields.Count);
            }
        }

        private void EnsureArrayIndex(int index)
        {
            if (stringFields[index] == null)
            {
                stringFields[index] = Encoding.UTF8.GetString(fields[index]);
            }
        }
    }
}
