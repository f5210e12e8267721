/*
 * Describes the 22-byte header placed in front of raw pixel data. The layout is a pixel format
 * name of up to 6 bytes at offset 0, then little-endian 32-bit values: bit depth at 6, width at
 * 10, height at 14 and pixel byte count at 18. One constructor parses and validates a header from
 * a buffer. The other stores given values, which Write then lays out, as RleDecoder does in front
 * of decoded pixels.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Selroto.VizProtocol
{
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Equals on headers are not needed/used.")]
    public struct RawHeader
    {
        /// <summary>
        /// The header spans offsets 0 through 21, ending after the 4-byte count at offset 18.
        /// </summary>
        public const int RawHeaderSize = 22; 
        
        private const int RawPixelDataCountOffset = 18;
        public const int RawWidthOffset = 10;
        public const int RawHeightOffset = 14;
        private const int RawBitDepthOffset = 6;
        /// <summary>
        /// Holds the pixel byte count recorded in the header; only Write reads it back.
        /// </summary>
        private readonly int pixelDataSize;

        private readonly int bitDepth;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Optimization")]
        public readonly string PixelFormat;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Optimization")]
        public readonly int Width;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Optimization")]
        public readonly int Height;

        public RawHeader(byte[] buffer, int offset = 0)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }
            
            // The buffer must hold the whole header starting at offset, so a 22-byte buffer
            // accepts only offset 0.
            if (buffer.Length < RawHeaderSize)
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), "No room in buffer for the raw header.");
            }

            if (offset < 0 || offset > buffer.Length - RawHeaderSize)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            // The name ends at its first zero byte, so "RGBA" followed by two zero bytes reads as
            // "RGBA".
            this.PixelFormat = BinaryParsing.ReadUtf8String(buffer, offset, 6);
            // Only these two formats are accepted, with 8 bits per channel, positive width and
            // height, and a non-negative pixel count. Failures throw the private
            // RawHeaderException, which outside callers can catch only as Exception.
            if (this.PixelFormat != "RGBA" && this.PixelFormat != "BGRA")
            {
                throw new RawHeaderException("Unexpected RAW pixel format: " + this.PixelFormat);
            }

            this.bitDepth = BinaryParsing.ReadInt32LittleEndian(buffer, offset + RawBitDepthOffset);

            if (this.bitDepth != 8)
            {
                throw new RawHeaderException("Unexpected RAW BPP: " + this.bitDepth);
            }
            this.Width = BinaryParsing.ReadInt32LittleEndian(buffer, offset + RawWidthOffset);
            if (this.Width < 1)
            {
                throw new RawHeaderException("Unexpected RAW width: " + this.Width);
            }
            this.Height = BinaryParsing.ReadInt32LittleEndian(buffer, offset + RawHeightOffset);
            if (this.Height < 1)
            {
                throw new RawHeaderException("Unexpected RAW height: " + this.Height);
            }
            this.pixelDataSize = BinaryParsing.ReadInt32LittleEndian(buffer, offset + RawPixelDataCountOffset);
            if (this.pixelDataSize < 0)
            {
                throw new RawHeaderException("Unexpected RAW pixel byte count: " + this.pixelDataSize);
            }
        }
        
        /// <summary>
        /// Performs no validation, so values the parsing constructor would reject can be stored and
        /// written.
        /// </summary>
        public RawHeader(string pixelFormat, int bitDepth, int width, int height, int pixelDataSize)
        {
            this.PixelFormat = pixelFormat;            
            this.bitDepth = bitDepth;
            this.Width = width;
            this.Height = height;
            this.pixelDataSize = pixelDataSize;
        }
        
        public void Write(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));    
            }
            
            if (buffer.Length < RawHeaderSize)
            {
                throw new ArgumentOutOfRangeException(nameof(buffer), "Buffer not big enough.");
            }
            
            // Writes up to the first six characters of the format at offset 0 and leaves the bytes
            // after them unchanged. A shorter name such as "BGRA" therefore reads back correctly
            // only when those bytes are zero, as in a newly allocated array.
            Encoding.UTF8.GetBytes(
                            this.PixelFormat,
                            0,
                            Math.Min(6, this.PixelFormat.Length),
                            buffer,
                            0);

            // Writes each value as the four bytes BitConverter produces, at the offsets the
            // parsing constructor reads little-endian.
            Buffer.BlockCopy(BitConverter.GetBytes(this.bitDepth), 0, buffer, RawBitDepthOffset, sizeof(int));
            Buffer.BlockCopy(BitConverter.GetBytes(this.Width), 0, buffer, RawWidthOffset, sizeof(int));
            Buffer.BlockCopy(BitConverter.GetBytes(this.Height), 0, buffer, RawHeightOffset, sizeof(int));
            Buffer.BlockCopy(BitConverter.GetBytes(this.pixelDataSize), 0, buffer, RawPixelDataCountOffset, sizeof(int));
        }

        private class RawHeaderException : Exception
        {
            internal RawHeaderException(string message) : base(message)
            {
            }
        }
    }
}
