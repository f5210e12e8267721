using System;

namespace Selroto.Mse.MseClient.XmlParser {
    /// <summary>
    /// The fast xml parser can be run on different input - this is the interface for those inputs.
    /// </summary>
    internal abstract class FastXmlParserInput {
        /// <summary>
        /// Gets the Ascii character at index. Returns ' ' if index is out of bounds.
        /// </summary>
        public abstract char this[int index] { get; }
        /// <summary>
        /// Gets the length of the input
        /// </summary>
        public int InputLength {
            // InputLength is the first index past the data. The search methods are documented to
            // match String.IndexOf, so they return -1 when nothing is found. Callers such as
            // FastByteArrayXmlParser then use InputLength as the end position instead. The two- to
            // four-character overloads take no char array, so a search needs no array per call.
            get;
            // Only derived inputs can assign the length.
            protected set;
        }
        /// <summary>
        /// Copies a sequence of ASCII encoded characters into the target buffer.
        /// </summary>
        public abstract void GetAsciiCharacterSequence(int startIndex, char[] targetBuffer, int targetBufferOffset, int length);
        /// <summary>
        /// Copies a sequence of bytes into the target buffer.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="targetBuffer">The target buffer.</param>
        /// <param name="targetBufferOffset">The target buffer offset.</param>
        /// <param name="length">The length.</param>
        public virtual void GetByteSequence(int startIndex, byte[] targetBuffer, int targetBufferOffset, int length) {
            // Inputs that do not override this throw NotSupportedException.
            // FastByteArrayXmlParser.GetOuterXmlAsBytes depends on its byte-array input overriding
            // it.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Gets a substring of the input.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The length.</param>
        public abstract string Substring(int startIndex, int length);
        /// <summary>
        /// Identical to original .NET String.IndexOf(char, int)
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value">The value.</param>
        public abstract int IndexOfAscii(int startIndex, char value);
        /// <summary>
        /// Identical to original .NET String.IndexOfAny(char[], int)
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        public abstract int IndexOfAnyAscii(int startIndex, char value1, char value2);
        /// <summary>
        /// Identical to original .NET String.IndexOfAny(char[], int)
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="value3">The value3.</param>
        public abstract int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3);
        /// <summary>
        /// Identical to original .NET String.IndexOfAny(char[], int)
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="value3">The value3.</param>
        /// <param name="value4">The value4.</param>
        public abstract int IndexOfAnyAscii(int startIndex, char value1, char value2, char value3, char value4);
        /// <summary>
        /// Return the index of the first character in the string that is not the specified character.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value">The value.</param>
        public abstract int IndexOfNotAscii(int startIndex, char value);
        /// <summary>
        /// Return the index of the first character in the string that is not any of the two specified characters.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        public abstract int IndexOfNoneAscii(int startIndex, char value1, char value2);
        /// <summary>
        /// Return the index of the first character in the string that is not any of the three specified characters.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="value3">The value3.</param>
        public abstract int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3);
        /// <summary>
        /// Return the index of the first character in the string that is not any of the four specified characters.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value1">The value1.</param>
        /// <param name="value2">The value2.</param>
        /// <param name="value3">The value3.</param>
        /// <param name="value4">The value4.</param>
        public abstract int IndexOfNoneAscii(int startIndex, char value1, char value2, char value3, char value4);
    }
}
