/*
 * Decodes the merged image of a Photoshop PSD file into a 32-bit ARGB GDI+ bitmap. Load reads the
 * sections in file order: it parses the header and color mode data, seeks past two length-prefixed
 * sections, then decodes the image data section, unpacking RLE when needed. The planar channel
 * data is then interleaved into one byte per component in the pixels field. ToBitmap must run
 * after Load, because it reads header, colorModeData, pixels and decodedChannels as Load left
 * them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Selroto.Media.Imaging.Photoshop
{
   /// <summary>
   /// Each instance holds the decoded state of the last stream passed to Load, so a second Load
   /// replaces the previous image.
   /// </summary>
   public class PsdImage
    { 
        /// <summary>
        /// Values of the two-byte compression field at the start of the image data section, matched
        /// in GetRawStream.
        /// </summary>
        private const int CompressionModeRaw = 0;
        private const int CompressionModeRle = 1;
        private const int CompressionModeZipWithoutPrediction = 2;
        private const int CompressionModeZipWithPrediction = 3;

        /// <summary>
        /// Header information of the PSD image
        /// </summary>
        private PsdHeader header;

        /// <summary>
        /// Data for the indexed color pallet (RGB = 256 bytes + 256 bytes + 256 bytes)
        /// </summary>
        private byte[] colorModeData;

        /// <summary>
        /// Channel image data
        /// </summary>
        private byte[] pixels;

        /// <summary>
        /// The chosen number of channels to decode (can be less  than what's in the image)
        /// </summary>
        private int decodedChannels;

        /// <summary>
        /// Current index (bit) of the bitmap when reading
        /// single-bit images. Values range from  0-7.
        /// </summary>
        private int bitCounter;

        /// <summary>
        /// Current byte of a single-bit image.
        /// </summary>
        private int currentByte;

        public void Load(string fileName)
        {
            // The file is opened read-only and closed when the stream overload returns or throws.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                Load(stream);
            }
        }

       public void Load(Stream stream)
        {       
            // Disposing the BinaryReader also closes the passed stream, so a caller cannot reuse
            // it after Load.
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The calls must stay in this order because each section starts where the previous
                // one ends in the stream.
                ReadFileHeaderSection(reader);
                ReadColorModeDataSection(reader);

                SkipSection(reader);    // skip the image resources section
                SkipSection(reader);    // skip the layer and mask section

                ReadAndConvertImageDataSection(reader);
            }            
        }

        public Bitmap ToBitmap()
        {
            int width = header.Width;
            int height = header.Height;

            // Each pixel is written as one 32-bit integer, so bits 24-31 hold alpha, 16-23 red,
            // 8-15 green and 0-7 blue.
            Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData bitmapData = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, result.PixelFormat);
            IntPtr bitmapDataPointer = bitmapData.Scan0;
            ColorMode mode = header.Mode;

            switch(mode)
            {
                case ColorMode.Indexed:
                {
                    // This code path assumes Depth = 8 and colorModeData.Length = 768
                    int sourceIndex = 0;
                    for (int y = 0; y < result.Height; y++)
                    {
                        // Rows start at Stride rather than Width * 4, because GDI+ may pad each
                        // scanline.
                        int destinationIndex = y * bitmapData.Stride;
                        for (int x = 0; x < result.Width; x++)
                        {
                            byte i = pixels[sourceIndex];
                            // The palette is stored as three 256-byte planes, so index 5 takes its
                            // red from byte 5, green from byte 261 and blue from byte 517.
                            byte b = colorModeData[512 + i];
                            byte g = colorModeData[256 + i];
                            byte r = colorModeData[i];                                                                        
                            int pixel = unchecked((int)0xFF000000) | r << 16 | g << 8 | b;                 
                            Marshal.WriteInt32(bitmapDataPointer, destinationIndex, pixel);
                            // The source advances by decodedChannels, which is at most 2 here, so
                            // a second channel is skipped rather than read as the next index.
                            sourceIndex += decodedChannels;
                            destinationIndex += 4;                    
                        }
                    }
                    break;
                }

                case ColorMode.Bitmap:
                case ColorMode.Grayscale:
                case ColorMode.Duotone:                                        
                {                    
                    int sourceIndex = 0;
                    for (int y = 0; y < result.Height; y++)
                    {
                        int destinationIndex = y * bitmapData.Stride;
                        for (int x = 0; x < result.Width; x++)
                        {
                            byte i = pixels[sourceIndex];
                            // A second decoded channel becomes alpha; with a single channel every
                            // pixel is opaque.
                            int alpha = decodedChannels > 1 ? pixels[sourceIndex + 1] : 255;
                            int pixel = alpha << 24 | i << 16 | i << 8 | i;                 
                            Marshal.WriteInt32(bitmapDataPointer, destinationIndex, pixel);
                            sourceIndex += decodedChannels;
                            destinationIndex += 4;                    
                        }
                    }
                    break;
                }

                case ColorMode.Rgb:
                case ColorMode.Cmyk:
                {
                    // The RGB and CMYK buffers share one layout, so both are copied the same way.
                    CopyPixels(bitmapDataPointer, decodedChannels, result, bitmapData);
                    break;
                }
            }
            // The bits must be unlocked before the bitmap is handed back, or GDI+ rejects later
            // use of it.
            result.UnlockBits(bitmapData);
            return result;
        }

        private void ReadFileHeaderSection(BinaryReader br)
        {
            header = new PsdHeader();
            header.Read(br);
        }

        private void ReadColorModeDataSection(BinaryReader br)
        {
            // PSD stores integers big-endian, so the length is byte-swapped before use.
            uint tableSize = Endian.Reverse(br.ReadUInt32());
            // The length is checked against the bytes left so a corrupt value fails with
            // ImageException instead of a short or huge read; this needs a seekable stream.
            if (tableSize > br.BaseStream.Length - br.BaseStream.Position)
            {
                throw new ImageException("Not a valid psd image.");
            }
            colorModeData = br.ReadBytes((int)tableSize);
        }

        private void SkipSection(BinaryReader br)
        {                                
            // Each skipped section starts with a big-endian four-byte length that excludes the
            // length field itself, so seeking by it lands on the next section.
            uint length = Endian.Reverse(br.ReadUInt32());
            br.BaseStream.Seek(length, SeekOrigin.Current);
        }                

        private void ReadAndConvertImageDataSection(BinaryReader br)
        {         
            // Get an input stream for the (possibly compressed) image data
            Stream rawStream = GetRawStream(br);

            // Read in the raw data from the input stream
            pixels = ConvertToColorMode(rawStream, header);
        }

        /// <summary>
        /// Returns one component scaled to 0-255 at the given bit depth; any other depth throws
        /// ArgumentException.
        /// </summary>
        private byte GetComponentValue(BinaryReader reader, int depth)
        {                        
            switch (depth)
            {
                case 1:
                {
                    // A new byte is read only at bit 0, so eight calls share one byte and
                    // bitCounter carries the position between calls.
                    if (bitCounter == 0)
                    {
                        currentByte = reader.ReadByte();
                    }

                    // Bits are taken most significant first: bitCounter 0 reads bit 7, bitCounter
                    // 7 reads bit 0.
                    byte bit = (byte)(((currentByte >> (7 - bitCounter++)) & 1));
                    if (bitCounter > 7)
                    {
                        bitCounter = 0;
                    }

                    // A clear bit gives white (255) and a set bit gives black (0).
                    return (bit == 0) ? (byte)255 : (byte)0;
                }

                case 8:
                {                    
                    return reader.ReadByte();
                }

                case 16:
                {
                    // The 16-bit value is scaled to 0-255 and truncated, so 32768 gives 127 and
                    // 65535 gives 255.
                    return (byte)((Endian.Reverse(reader.ReadUInt16()) / 65535.0) * 255.0);
                }

                case 32:
                {
                    // The float is assumed to lie between 0.0 and 1.0, so 0.5 gives 127.
                    return (byte)(Endian.Reverse(reader.ReadSingle()) * 255.0f);
                }
            }

            throw new ArgumentException("Pixeldepth '" + depth + "' is not supported", "depth");
        }

        private byte[] ConvertToColorMode(Stream rawStream, PsdHeader imageHeader)
        {
            // Always need at least 8 bits per channel per pixel, so colors 
            // have to be expanded before passback.
            byte[] outByteData = null;

            // Only RGB needs its channel order swapped while interleaving; every other mode keeps
            // file order.
            bool mapChannels = imageHeader.Mode == ColorMode.Rgb;
            int sourceChannels = header.Channels;

            using (BinaryReader br = new BinaryReader(rawStream))
            {
                // Pick the requested number of channels (max of 4)
                decodedChannels = Math.Min(sourceChannels, 4);

                switch (imageHeader.Mode)
                {
                    // Grayscale images need to be expanded + have the R,G,B channels duplicated;
                    // a second channel, if any, is kept as alpha
                    case ColorMode.Bitmap:
                    case ColorMode.Grayscale:                    
                    case ColorMode.Indexed:
                    case ColorMode.Duotone:
                    {                    
                        // At most a value channel and one alpha channel are kept; further channel
                        // planes are never read.
                        decodedChannels = Math.Min(sourceChannels, 2);
                        outByteData = InterleaveChannels(imageHeader, br, decodedChannels, mapChannels);
                        break;
                    }

                    case ColorMode.Rgb:
                    {                        
                        outByteData = InterleaveChannels(imageHeader, br, decodedChannels, mapChannels);
                        break;
                    }

                    case ColorMode.Cmyk:
                    {
                        // Convert the CMYK information to the proper format
                        decodedChannels = Math.Min(sourceChannels, 5);
                        // The interleaved stride is kept apart from decodedChannels because the
                        // buffer is rewritten below with a smaller stride.
                        int interleavedChannels = decodedChannels;
                        outByteData = InterleaveChannels(imageHeader, br, decodedChannels, false);
                        decodedChannels = decodedChannels = Math.Min(sourceChannels, 4);
                        bool hasAlphaChannel = interleavedChannels > 4;

                        // Convert the CMYK values to RGB
                        for (int y = 0; y < header.Height; y++)
                        {
                            for (int x = 0; x < header.Width; x++)
                            {
                                // Grab the current CMYK value
                                int sourceIndex = (y * header.Width + x) * interleavedChannels;
                                byte c = outByteData[sourceIndex];
                                byte m = outByteData[sourceIndex + 1];
                                byte yy = outByteData[sourceIndex + 2];
                                byte k = outByteData[sourceIndex + 3];

                                // Each component is passed as 1 minus its fraction of 255, so a
                                // stored 255 becomes 0.0 and a stored 0 becomes 1.0.
                                byte[] rgb = ColorConversion.CmykToRgb(1.0 - c / 255f, 1.0 - m / 255f, 1.0 - yy / 255f, 1.0 - k / 255f);

                                // Replace the current CMYK value with an RGB value, reusing
                                // the same array to prevent creating an additional large array
                                int destinationIndex = (y * header.Width + x) * decodedChannels;
                                // The components go into reversed offsets, matching the layout
                                // MapChannel gives RGB images, so CopyPixels treats both modes
                                // alike.
                                outByteData[destinationIndex] = rgb[2];
                                outByteData[destinationIndex + 1] = rgb[1];
                                outByteData[destinationIndex + 2] = rgb[0];
                                // A fifth source channel is kept as alpha; with only four the
                                // pixel is opaque.
                                outByteData[destinationIndex + 3] = hasAlphaChannel ? outByteData[sourceIndex + 4] : (byte)255;
                            }             
                        }
                        break;
                    }

                default:
	                    throw new ImageException(string.Format("Image mode '{0}' is not supported.", header.Mode));
            }
            }
            return outByteData;
        }    
        
        /// <summary>
        /// The data holds one whole plane per channel, so planes are read one after another and
        /// spread into a pixel-interleaved buffer with outputChannelCount bytes per pixel.
        /// </summary>
        private byte[] InterleaveChannels(PsdHeader imageHeader, BinaryReader br, int outputChannelCount, bool mapChannels = true)
        {
            int width = imageHeader.Width;
            int height = imageHeader.Height;
            // checked makes an oversized width, height and channel product throw OverflowException
            // instead of allocating a wrong-sized buffer.
            byte[] sourceBuffer = new byte[checked(height * width * outputChannelCount)];
            for (int channel = 0; channel < outputChannelCount; channel++)
            {
                for (int i = 0; i < height; i++)
                {
                    // Resetting per row makes each 1-bit row start on a fresh byte, since rows are
                    // padded to whole bytes.
                    bitCounter = 0;
                    for (int j = 0; j < width; j++)
                    {
                        int c = mapChannels ? MapChannel(channel, outputChannelCount) : channel;
                        // With width 10 and four channels, row 2, column 3, slot c lands at (2 *
                        // 10 + 3) * 4 + c = 92 + c.
                        sourceBuffer[(i * width + j) * outputChannelCount + c] = GetComponentValue(br, imageHeader.Depth);
                    }
                }
            }
            return sourceBuffer;
        }

        /// <summary>
        /// Maps the channel to the correct color (Photoshop channels are backwards for RGB at least
        /// </summary>
        /// <param name="channel">The input channel</param>
        /// <param name="channels">The number of channels</param>
        /// <returns>The correct color channel</returns>
        private int MapChannel(int channel, int channels)
        {
            // Swaps planes 0 and 2 and leaves 1, 3 and any higher index in place, so the first
            // plane lands at offset 2 of each pixel.
            switch(channel)
            {
                case 0: return 2;
                case 1: return 1;
                case 2: return 0;
                case 3: return 3;
            }
            return channel;
        }

        /// <summary>
        /// RLE data starts with one big-endian two-byte count per scanline of every channel,
        /// channel by channel, and these give the compressed length of each row.
        /// </summary>
        private ushort[,] ReadScanlineCompressedByteCountSection(BinaryReader br, out int totalCompressedSize)
        {
            totalCompressedSize = 0;
            ushort[,] byteCounts = new ushort[header.Channels, header.Height];
            for (int channel = 0; channel < header.Channels; channel++)
            {
                for (int scanline = 0; scanline < header.Height; scanline++)
                {
                    byteCounts[channel, scanline] = Endian.Reverse(br.ReadUInt16());
                    totalCompressedSize += byteCounts[channel, scanline];
                }
            }
            return byteCounts;
        }    
        
        private void CopyPixels(IntPtr pointer, int channels, Bitmap result, BitmapData bitmapData)
        {
            int sourceIndex = 0;
            for (int y = 0; y < result.Height; y++)
            {
                int destinationIndex = y * bitmapData.Stride;
                for (int x = 0; x < result.Width; x++)
                {
                    byte r = pixels[sourceIndex];
                    byte g = pixels[sourceIndex + 1];
                    byte b = pixels[sourceIndex + 2];
                    int alpha = channels > 3 ? pixels[sourceIndex + 3] : 255; 
                    // The byte at offset 2 goes to bits 16-23 and offset 0 to bits 0-7, undoing
                    // the swap MapChannel made for RGB.
                    int pixel = alpha << 24 | b << 16 | g << 8 | r;                 
                    Marshal.WriteInt32(pointer, destinationIndex, pixel);
                    sourceIndex += channels;
                    destinationIndex += 4;                    
                }
            }            
        }

        private Stream GetRawStream(BinaryReader br)
        {
            // The compression field immediately follows the layer and mask section, so the reader
            // must already be positioned there.
            ushort compressionMode = Endian.Reverse(br.ReadUInt16());
            switch (compressionMode)
            {
                // Uncompressed
                case CompressionModeRaw:
                {
                    // Uncompressed data is read straight from the file stream at its current
                    // position.
                    return br.BaseStream;
                }

                // RLE
                case CompressionModeRle:
                {
                    // A scanline holds Width samples of Depth bits, rounded up to whole bytes.
                    int scanlineBytes = checked((header.Width * header.Depth + 7) / 8);
                    // The output holds every channel plane, not just the decoded ones, since rows
                    // are stored channel by channel in the file.
                    int totalPixelBits = checked(scanlineBytes * header.Height * header.Channels);
                    int totalCompressedSize;
                    ushort[,] scanlineSize = ReadScanlineCompressedByteCountSection(br, out totalCompressedSize);

                    int outPos = 0;
                    byte[] output = new byte[totalPixelBits];

                    // Assumes scanlines are grouped together by color channel, not interlaced
                    for (int channel = 0; channel < header.Channels; channel++)
                    {
                        for (int scanline = 0; scanline < header.Height; scanline++)
                        {
                            // Each row is read by its own count from the count table, so the rows
                            // are consumed in the same order they were counted.
                            byte[] buffer = br.ReadBytes(scanlineSize[channel, scanline]);
                            // Each row is unpacked into the shared output, and outPos advances by
                            // the value UnPack returns.
                            outPos += PackBits.UnPack(ref buffer, ref output, buffer.Length, scanlineBytes, 0, outPos);
                        }
                    }
                    return new MemoryStream(output);
                }

                // Zip without and with prediction
                case CompressionModeZipWithoutPrediction:
                case CompressionModeZipWithPrediction:
                {
                    // Both zip variants are rejected with ImageException.
                    throw new ImageException("Zip compressed photoshop images are not supported.");
                }
            }
            // Any other compression value is rejected.
            throw new ImageException("Invalid compression format.");
        }
    }
}
