/*
 * Parses and validates the fixed header that precedes RLE image data, reading each field at a set
 * offset from a byte array. The constructor throws RleHeaderException as soon as any checked field
 * has an unexpected value. A constructed header therefore always has version 2, bit depth 8, split
 * channels 1 and optimized alpha 1.
 */
using System;
using System.Globalization;
namespace Selroto.VizProtocol
{
    internal struct RleHeader
    {
        /// <summary>
        /// Declared header length; the constructor reads only the bytes from offset through
        /// offset+17 of it.
        /// </summary>
        public const int RleHeaderSize = 24;

        public readonly byte Marker;

        public readonly int Width;

        public readonly int Height;

        public readonly byte ByteOrder;

        public readonly byte SplitChannels;

        /// <summary>
        /// Needs at least 18 bytes from offset; a shorter array fails with an exception before the
        /// header is built.
        /// </summary>
        public RleHeader(byte[] bytes, int offset = 0)
        {
            const int RleId = 444445;

            var id = BinaryParsing.ReadInt32LittleEndian(bytes, offset);
            if (id != RleId)
            {
                throw new RleHeaderException(string.Format(CultureInfo.InvariantCulture, "Unexpected RLE id. Expected {0}, got {1}.", RleId, id));
            }

            // Marker and byte order are stored as read, with no validation.
            this.Marker = bytes[offset + 4];

            const byte RleVersion = 2;

            var version = bytes[offset + 5];
            if (version != RleVersion)
            {
                throw new RleHeaderException(string.Format(CultureInfo.InvariantCulture, "Unexpected RLE version. Expected {0}, got {1}.", RleVersion, version));
            }

            // Width and height are taken as given; nothing here rejects zero or negative sizes.
            this.Width = BinaryParsing.ReadInt32LittleEndian(bytes, offset + 6);

            this.Height = BinaryParsing.ReadInt32LittleEndian(bytes, offset + 10);

            this.ByteOrder = bytes[offset + 14];

            const byte BitDepth = 8;

            var bitDepth = bytes[offset + 15];
            if (bitDepth != BitDepth)
            {
                throw new RleHeaderException(string.Format(CultureInfo.InvariantCulture, "Unexpected RLE bit depth. Expected {0}, got {1}.", BitDepth, bitDepth));
            }

            this.SplitChannels = bytes[offset + 16];
            const byte ExpectedSplitChannels = 1;
            if (this.SplitChannels != ExpectedSplitChannels)
            {
                throw new RleHeaderException(string.Format(CultureInfo.InvariantCulture, "Unexpected RLE split channels. Expected {0}, got {1}.", ExpectedSplitChannels, this.SplitChannels));
            }

            const byte ExpectedOptimizedAlpha = 1;
            var optimizedAlpha = bytes[offset + 17];
            if (optimizedAlpha != ExpectedOptimizedAlpha)
            {
                throw new RleHeaderException(string.Format(
                                                 CultureInfo.InvariantCulture,
                                                 "Unexpected RLE optimized alpha. Expected {0}, got {1}.",
                                                 ExpectedOptimizedAlpha,
                                                 optimizedAlpha
                                                 ));
            }
        }

        /// <summary>
        /// This class is nested and private, so code outside RleHeader can catch it only as
        /// Exception.
        /// </summary>
        class RleHeaderException : Exception
        {
            internal RleHeaderException(string message)
                : base(message)
            {
            }
        }
    }
}
