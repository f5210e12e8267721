using System;
using System.IO;

namespace Selroto.Media.Imaging
{
    /// <summary>
    /// Implementation of the Macintosh's PackBits compression algorithm.
    /// </summary>
    public static class PackBits
    {
        /// <summary>
        /// Inflates a compressed stream back into a decompressed state using the standard PackBits algorithm.
        /// </summary>
        /// <remarks>
        /// Adobe Photoshop writes scanline data in such a way that the decompressed output array may not always
        /// the expected size.  To accommodate this, we loop until we hit a specified number of decompressed bytes.
        /// Adobe Photoshop writes scanline data sets (i.e. decompressed size/compressed size) together before the 
        /// channel data.  This means we can't move to ScanlineDataBytes + currentScanline and continue because the 
        /// first scanline for the second channel is ScanlineDataBytes + 1 * # height.
        /// </remarks>
        /// <param name="input">Input byte array</param>
        /// <param name="output">Output byte array</param>
        /// <param name="compressedSize">Compressed data size</param>
        /// <param name="decompressedSize">Decompressed data size</param>
        /// <param name="outPos">Current output byte array's position</param>
        /// <returns>The number of expanded bytes written to the output array.</returns>
        public static int UnPack(ref byte[] input, ref byte[] output, int compressedSize,  int decompressedSize, int inPos = 0, int outPos = 0)
        {
            // Only expanded bytes are counted, so compressedSize never limits reading. A final run
            // that crosses decompressedSize is written whole, and the result can exceed it. inPos
            // and outPos are passed by value, so callers never see the advanced positions.
            int totalExpandedSize = 0;

            while (totalExpandedSize < decompressedSize)
            {
                if (inPos >= input.Length)
                {
                    throw new InvalidDataException("PackBits data ended unexpectedly.");
                }
                // The header byte is read unsigned (0 to 255). 0 to 127 means a literal of n+1
                // bytes, 129 to 255 repeats the next byte 257-n times, and 128 is skipped with no
                // output.
                int code = input[inPos++];
                if (code < 128)
                {
                    // 0 copies 1 byte and 127 copies 128 bytes.
                    code += 1;
                    // Checking bounds first means malformed data raises InvalidDataException
                    // instead of an exception from Array.Copy.
                    if (code > input.Length - inPos || code > output.Length - outPos)
                    {
                        throw new InvalidDataException("PackBits run exceeds the buffer bounds.");
                    }
                    totalExpandedSize += code;
                    Array.Copy(input, inPos, output, outPos, code);
                    outPos += code;
                    inPos += code;
                }
                else if (code > 128)
                {
                    if (inPos >= input.Length)
                    {
                        throw new InvalidDataException("PackBits data ended unexpectedly.");
                    }
                    byte b = input[inPos++];
                    // 254 repeats the byte 3 times and 129 repeats it 128 times.
                    code = 257 - code;
                    if (code > output.Length - outPos)
                    {
                        throw new InvalidDataException("PackBits run exceeds the buffer bounds.");
                    }
                    totalExpandedSize += code;
                    while (code-- > 0)
                    {
                        output[outPos++] = b;
                    }
                }
            }
            return totalExpandedSize;
        }
    }
}
