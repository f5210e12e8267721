using System;
using System.IO;

namespace Selroto.Media.Imaging.Photoshop
{
    /// <summary>
    /// Represents the image header information for a psd image
    /// </summary>
    /// <remarks>
    /// Specification : http://www.adobe.com/devnet-apps/photoshop/fileformatashtml/PhotoshopFileFormats.htm#50577409_18848
    /// </remarks>
    public class PsdHeader
    {
        /// <summary>
        /// Signature: always equal to '8BPS'.
        /// </summary>
        private char[] signature;        

        /// <summary>
        /// The version number is always 1.
        /// </summary>
        private ushort version;

        /// <summary>
        /// Reserved: must be zero.
        /// </summary>
        private byte[] reserved;        

        /// <summary>
        /// The number of channels in the image, including any  alpha channels. Supported range
        /// is 1 to 56.
        /// </summary>
        private ushort channels;        

        /// <summary>
        /// The height of the image in pixels.Supported range is 1 to 30,000.
        /// </summary>
        private int height;       
        
        /// <summary>
        /// The width of the image in pixels.Supported rangeis 1 to 30,000.
        /// </summary>
        private int width;        
        
        /// <summary>
        /// The number of bits per channel. Supported values are 1, 8, 16 and 32.
        /// </summary>
        private ushort depth;        
        
        /// <summary>
        /// Enum: bitmap = 0; grayscale = 1; indexed = 2; RGB = 3; CMYK = 4;
        /// multichannel = 7; duotone = 8; lab = 9
        /// </summary>
        private ColorMode mode;

        public string Signature
        {
            get
            {
                return new string(signature);
            }
        }

        public ushort Version
        {
            get
            {
                return version;
            }
        }

        /// <summary>
        /// Returns the internal array, so changes made by a caller alter this header.
        /// </summary>
        public byte[] Reserved
        {
            get
            {
                return reserved;
            }
        }

        public ushort Channels
        {
            get
            {
                return channels;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
        }

        public ushort Depth
        {
            get
            {
                return depth;
            }
        }

        public ColorMode Mode
        {
            get
            {
                return mode;
            }
        }

        /// <summary>
        /// Reads a Psd header from an input stream.
        /// </summary>
        /// <param name="br">Reader over a stream containing a valid PSD image</param>
        /// <exception cref="ImageException">if the supplied stream does not contain a valid PSD image.</exception>
        public void Read(BinaryReader br)
        {
            // 26 bytes is the fixed header size: 4 signature, 2 version, 6 reserved, 2 channels, 4
            // height, 4 width, 2 depth and 2 mode. Reading Length requires a seekable stream.
            if(br.BaseStream.Length < 26)
            {
                throw new ImageException("Not a valid psd image.");
            }

            // Fields are read in file order, each checked just after it is read. On failure,
            // earlier fields stay assigned and the stream sits just past the rejected field.
            signature = br.ReadChars(4);
            if (!string.Equals("8BPS", Signature))
            {
                throw new ImageException("Not a valid psd image.");
            }

            // Every multi-byte field is big-endian, so each value is reversed after reading.
            version = Endian.Reverse(br.ReadUInt16());
            if(version != 1)
            {
                throw new ImageException(string.Format("Unsupported psd version ({0}).", version));
            }

            // The reserved bytes are kept as read and are not checked.
            reserved = br.ReadBytes(6);
            channels = Endian.Reverse(br.ReadUInt16());
            if (channels < 1 || channels > 56)
            {
                throw new ImageException(string.Format("Unsupported psd channel count ({0}).", channels));
            }

            // Values above int.MaxValue turn negative in the cast and fail the range check below.
            height = (int)Endian.Reverse(br.ReadUInt32());
            width = (int)Endian.Reverse(br.ReadUInt32());
            if (height < 1 || height > 30000 || width < 1 || width > 30000)
            {
                throw new ImageException(string.Format("Unsupported psd dimensions ({0}x{1}).", width, height));
            }

            depth = Endian.Reverse(br.ReadUInt16());
            if (depth != 1 && depth != 8 && depth != 16 && depth != 32)
            {
                throw new ImageException(string.Format("Unsupported psd depth ({0}).", depth));
            }

            // Any 16-bit value is accepted, so Mode may hold a number with no named member.
            mode = (ColorMode)Endian.Reverse(br.ReadUInt16());
        }
    }
}
