/*
 * Expands run-length encoded image bytes into a width*height*4 buffer and packages the result as a
 * raw BGRA image. DecodeBuffer is a state machine driven one byte at a time: plain bytes are
 * copied, while a marker byte starts a command. Its one- or two-byte count either emits literal
 * marker bytes or repeats a value. State, count and output position live in fields, so input may
 * arrive over several calls and a command may span them. CreateRawResult interleaves planar
 * channels when the header says they are split, then prepends a RawHeader.
 */
using System;
using System.IO;

namespace Selroto.VizProtocol
{
    internal class RleDecoder
    {
        /// <summary>
        /// Masks the low seven bits of a count byte; a count byte above this value means a second
        /// count byte follows.
        /// </summary>
        private const byte Mask = 0x7F;
        private const int BytesPerPixel = 4;
        private const int ByteOrderPbgra = 2;
        private const int SplitChannelsTrue = 1;
        /// <summary>
        /// Counts up to this value encode literal marker bytes rather than a run.
        /// </summary>
        private const int MarkerCountLimit = 2;
        private const int NoRepeat = 0;
        private readonly byte[] decompressed;
        private readonly byte marker;
        
        private readonly bool swapRedAndBlue;
        private readonly bool splitChannels;
        
        private readonly int width;
        private readonly int height;

        // The next position in the uncompressed buffer to write to.
        private int output;
        /// <summary>
        /// Holds the length of the command being decoded, built up over its count bytes.
        /// </summary>
        private int count;
        
        /// <summary>
        /// Keeps the decoding state between bytes and between calls.
        /// </summary>
        private DecodeState state;
        
        public RleDecoder(RleHeader header)
        {
            // The checked context makes an overflowing dimension product throw OverflowException
            // instead of wrapping. A 100 by 50 image needs 20000 bytes.
            int decompressedLength = checked(header.Width * header.Height * BytesPerPixel);

            this.decompressed = new byte[decompressedLength];
            this.marker = header.Marker;
            this.swapRedAndBlue =
                header.ByteOrder < ByteOrderPbgra;
            this.splitChannels =
                header.SplitChannels == SplitChannelsTrue;
            this.width = header.Width;
            this.height = header.Height;
        }

        public void DecodeBuffer(byte[] buffer, int max, int offset = 0)
        {
            // max arrives as a byte count and becomes the end index.
            max += offset;
            for (int i = offset; i < max; ++i)
            {
                byte input = buffer[i];
                switch (this.state)
                {
                case DecodeState.Ready:
                    if (input == this.marker)
                    {
                        this.state = DecodeState.GotMarker;
                    }
                    else
                    {
                        // Every write checks the remaining room first, so data describing more
                        // bytes than the header allows throws InvalidDataException.
                        this.EnsureRoom(1);
                        this.decompressed[this.output++] = input;
                    }
                    break;
                case DecodeState.GotMarker:
                    this.count = input;
                    // With the high bit set the count takes two bytes: the high seven bits come
                    // from this byte and the low eight from the next. For example, 0x81 then 0x20
                    // give 0x120 = 288.
                    if (this.count > Mask)
                    {
                        this.count = (this.count & Mask) << 8;
                        this.state = DecodeState.GotCountPartly;
                    }
                    else if (this.count <= MarkerCountLimit)
                    {
                        // Counts 0 to 2 emit the marker count+1 times, so a marker followed by 0
                        // stands for one literal marker byte and a marker followed by 2 for three.
                        this.EnsureRoom(this.count + 1);
                        for (int j = 0; j <= this.count; ++j)
                        {
                            this.decompressed[this.output++] = this.marker;
                        }
                        this.state = DecodeState.Ready;
                    }
                    else
                    {
                        this.state = DecodeState.GotCount;
                    }
                    break;
                case DecodeState.GotCountPartly:
                    this.count |= input;
                    this.state = DecodeState.GotCount;
                    break;
                case DecodeState.GotCount:
                    // A stored count n means a run of n+1 bytes, so a one-byte count of 9 gives a
                    // run of 10.
                    ++this.count;
                    if (input > NoRepeat)
                    {
                        // Max covers the four bytes written before the loop, which exceed the run
                        // when a two-byte count of 0 yields a 1-byte run. The extra bytes are
                        // overwritten by later output.
                        this.EnsureRoom(Math.Max(this.count, BytesPerPixel));
                        this.decompressed[this.output] = input;
                        this.decompressed[this.output + 1] = input;
                        this.decompressed[this.output + 2] = input;
                        this.decompressed[this.output + 3] = input;
                        int blockWidth = BytesPerPixel;
                        int blockCount;
                        // Doubles the filled block by copying it onto itself until another
                        // doubling would pass the run, then copies the remainder. For a run of 11:
                        // 4 bytes are set, 4 are copied to reach 8, then 3 more to reach 11.
                        while ((blockCount = blockWidth << 1) < this.count)
                        {
                            Buffer.BlockCopy(
                                this.decompressed,
                                this.output,
                                this.decompressed,
                                this.output + blockWidth,
                                blockWidth);
                            blockWidth = blockCount;
                        }
                        Buffer.BlockCopy(
                            this.decompressed,
                            this.output,
                            this.decompressed,
                            this.output + blockWidth,
                            this.count - blockWidth);
                    }
                    else
                    {
                        // A zero value needs no writing because a new array is already zeroed, so
                        // the output position just skips ahead.
                        this.EnsureRoom(this.count);
                    }
                    this.output += this.count;
                    this.state = DecodeState.Ready;
                    break;
                }
            }
        }

        private void EnsureRoom(int needed)
        {
            // A negative count is rejected as well.
            if (needed < 0 || needed > this.decompressed.Length - this.output)
            {
                throw new InvalidDataException("RLE data exceeds the image dimensions given in its header.");
            }
        }

        public byte[] CreateRawResult()
        {
            // Either the decompressed bytes themselves or an int array of packed pixels.
            // Buffer.BlockCopy accepts both and counts in bytes.
            Array channels = JoinChannels();

            // The byte count is the same in both cases, pixelCount*4.
            int pixelDataSize = this.decompressed.Length;

            var resultData = new byte[RawHeader.RawHeaderSize + pixelDataSize];
            var header = new RawHeader("BGRA", 8, this.width, this.height, pixelDataSize);
            header.Write(resultData);

            Buffer.BlockCopy(channels, 0, resultData, RawHeader.RawHeaderSize, pixelDataSize);

            return resultData;
        }

        /// <summary>
        /// Split data holds four planes one after another, each pixelCount bytes long. This
        /// interleaves them into one int per pixel: plane 0 (plane 2 when swapped) in the low byte,
        /// then plane 1, then plane 2 (or 0), with plane 3 in the high byte. With two pixels [a0 a1
        /// b0 b1 c0 c1 d0 d1] and no swap, pixel 0 is a0 | b0&lt;&lt;8 | c0&lt;&lt;16 |
        /// d0&lt;&lt;24.
        /// </summary>
        private Array JoinChannels()
        {
            if (!this.splitChannels)
            {
                // Without split channels the bytes are returned as decoded; the red/blue swap
                // applies only to split data.
                return this.decompressed;
            }

            int pixelCount = this.decompressed.Length / BytesPerPixel;
            
            var packed = new int[pixelCount];

            int red = 0;
            int green = pixelCount;
            int blue = pixelCount * 2;
            int alpha = pixelCount * 3;
            if (this.swapRedAndBlue)
            {
                int swap = red;
                red = blue;
                blue = swap;
            }

            // When copied out as ints, each pixel's low byte comes first in memory on a
            // little-endian host.
            for (int i = 0; i < pixelCount; ++i)
            {
                packed[i] =
                    this.decompressed[red++] |
                    this.decompressed[green++] << 8 |
                    this.decompressed[blue++] << 16 |
                    this.decompressed[alpha++] << 24;
            }

            return packed;
        }

        /// <summary>
        /// Ready expects a literal or a marker, GotMarker the first count byte, GotCountPartly the
        /// low count byte, and GotCount the value to repeat.
        /// </summary>
        private enum DecodeState
        {
            Ready,
            GotMarker,
            GotCountPartly,
            GotCount,
        }
    }
}
