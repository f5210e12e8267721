using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Selroto.Utilities.General;
using Selroto.Utilities.Image;
using Selroto.Utilities.Logging;

namespace Selroto.FenleRio.Image {
	/// <summary>
	/// Holds data and information about images rendered by Viz Engine.
	/// <para>Has methods for constructing <see cref="VizBitmap"/> objects.</para>
	/// </summary>
	public class VizSnapshot {
		/// <param name="returnedUpsideDown">Used when Viz Engine returns the snapshot upside-down. Will then be flipped during conversion.</param>
		public VizSnapshot(CaptureFormat snapshotType, SnapshotFormat snapshotByteorder, int snapshotSize, byte[] data, int offset, bool returnedUpsideDown = false) {
			// The constructor copies the slice so the snapshot never shares the caller's buffer;
			// offset plus snapshotSize must lie within data or BlockCopy throws.
			snapshotData = new byte[snapshotSize];
			Buffer.BlockCopy(data, offset, snapshotData, 0, snapshotSize);
			this.snapshotType = snapshotType;
			this.snapshotByteorder = snapshotByteorder;
			this.snapshotSize = snapshotSize;
			this.returnedUpsideDown = returnedUpsideDown;
		}

		/// <summary>
		/// If there's no key in the image, set it to 100% all over the image. Turning the image yellow in some areas.
		/// </summary>
		public bool AddFullKeyIfNoKeyPresent { get; set; }

		/// <summary>Snapshot format produced by Viz Engine.</summary>
		public CaptureFormat CaptureFormat { get { return snapshotType; } }
		private CaptureFormat snapshotType;

		/// <summary>
		/// Byte order of the snapshot. Can be used by <see cref="HelpersBitmap"/> to avoid unnecessary color conversions.
		/// </summary>
		public SnapshotFormat ByteOrder { get { return snapshotByteorder; } }
		private SnapshotFormat snapshotByteorder;

		/// <summary>Snapshot size.</summary>
		public int SnapshotSize { get { return snapshotSize; } }
		private int snapshotSize;

		/// <summary>Snapshot data.</summary>
		public byte[] SnapshotData { get { return snapshotData; } }
		private byte[] snapshotData;

		private bool returnedUpsideDown;

		/// <summary>
		/// Get an Int (4 bytes, Little Endian) from the data.
		/// </summary>
		public static int GetInt(byte[] data, int offset) {
			// Little endian: bytes 01 00 00 00 at offset give 1, and 00 01 00 00 give 256.
			return (data[offset + 3] << 24) | (data[offset + 2] << 16) | (data[offset + 1] << 8) | data[offset + 0];
		}

		/// <summary>
		/// Get a null-terminated UTF-8 string from the data.
		/// </summary>
		public static string GetString(byte[] data, int offset, int length) {
			// The string stops at the first zero byte inside the window, so a 16-byte field
			// holding "abc" and a zero decodes as "abc".
			for (int i = offset; i < offset + length; ++i) {
				if (data[i] == 0) {
					length = i - offset;
					break;
				}
			}
			return Encoding.UTF8.GetString(data, offset, length);
		}

		/// <summary>
		/// Decompress an array of bytes with RLE encoding. Throws an exception if decompression failes.
		/// </summary>
		public static DecompressedRle DecompressRle(byte[] compressed, int offset) {
			//RLE decompress http://en.wikipedia.org/wiki/Run-length_encoding
			const int elemSize = 4; // RGBA
			// The header is read first and its length is added to current, so the run data starts
			// right after the header.
			var current = offset;
			var outputIndex = 0;
			var decompressedRle = new DecompressedRle();
			// Read header
			current += decompressedRle.Header.Read(compressed, offset);
			// Reserver space for output
			var outputBytes = new byte[decompressedRle.Header.Width * decompressedRle.Header.Height * elemSize];
			var marker = decompressedRle.Header.Marker;
			try {
				// The format is marker, count, then value; a count of 0 to 2 stands for count+1
				// literal marker bytes, since such a short run costs no more written plainly.
				do {
					byte nextByte = compressed[current++];
					if (nextByte == marker) {
						int num = compressed[current++];

						if (num <= 2) {
							// Write num number of markers
							for (int i = 0; i <= num; ++i) {
								// Output overflow from a malformed stream throws here and is
								// wrapped as RleDecompressionException below.
								outputBytes[outputIndex++] = marker;
							}
						} else {
							// End positive bitshift on MSB
							if (num > 127)
								num = ((num & 127) << 8) | compressed[current++];
							// Get number to repeat
							nextByte = compressed[current++];
							// Write it repeated num times
							for (int i = 0; i <= num; ++i) {
								// The run length is inclusive, so a count of 3 writes the byte 4
								// times; counts above 127 take a second byte, giving a 15-bit
								// length.
								outputBytes[outputIndex++] = nextByte;
							}
						}
					} else {
						// Single value: Write it
						outputBytes[outputIndex++] = nextByte;
					}
				} while (current < compressed.Length);
			} catch (Exception ex) {
				// Any index error, in the input or the output, surfaces as this one exception
				// type.
				throw new RleDecompressionException("RLE decompression failed.", ex);
			}
			// Did compression include split channels?
			if (decompressedRle.Header.SplitChannels) {
				// With split channels the stream holds all of channel 0, then channel 1, and so
				// on; here they are interleaved back into 4-byte pixels.
				var splitChannelsDecompressedOutput = new byte[outputBytes.Length];
				// Since channels are split we're limited to the actual number of pixels
				// before we continue to the next colorchannel.
				int pixels = outputBytes.Length / elemSize;
				// Start at all the different channel offsets in outputBytes.
				// First is B (If bgra) is always 0.
				int gOffset = pixels, rOffset = pixels * 2, aOffset = pixels * 3, bOffset = 0;
				// Example: for 2 pixels with planes B0 B1 G0 G1 R0 R1 A0 A1, the output is B0 G0
				// R0 A0 B1 G1 R1 A1.
				for (int i = 0; i < outputBytes.Length; ) {
					// Append values in linear order
					splitChannelsDecompressedOutput[i++] = outputBytes[bOffset++];
					splitChannelsDecompressedOutput[i++] = outputBytes[gOffset++];
					splitChannelsDecompressedOutput[i++] = outputBytes[rOffset++];
					splitChannelsDecompressedOutput[i++] = outputBytes[aOffset++];
				}
				decompressedRle.UncompressedData = splitChannelsDecompressedOutput;
			} else {
				decompressedRle.UncompressedData = outputBytes;
			}
			return decompressedRle;
		}

		/// <summary>
		/// Converts a snapshot to a <see cref="VizBitmap"/>. Dispose the bitmap when you are done. 
		/// <para>snapshotView specifies what image the bitmap holds:</para>
		/// <para>Regular: Regular image with key alpha if key present in page.</para>
		/// <para>BW use image as grayscale.</para>
		/// <para>Key use key as grayscale (and as a bitmap alpha channel. White is true alpha, black is false alpha.).</para>
		/// </summary>
		public VizBitmap ToBitmap(SnapshotView view = SnapshotView.Regular, Orientation orientation = Orientation.Normal) {
			switch (snapshotType) {
				case CaptureFormat.Raw:
					return DecodeRaw(snapshotData, view, orientation);
				case CaptureFormat.Rle:
					return DecodeRle(SnapshotData, view, orientation);
				case CaptureFormat.Png:
					return DecodePng(snapshotData, view, orientation);
			}
			throw new ConversionException("Unable to convert " + CaptureFormat + " to Bitmap");
		}

		/// <summary>
		/// The orientation argument is ignored here; RLE frames are always decoded as Normal.
		/// </summary>
		private VizBitmap DecodeRle(byte[] input, SnapshotView view, Orientation orientation = Orientation.Normal, int offset = 0) {
			var decompressedRle = DecompressRle(input, offset);
			if (decompressedRle.Header.ByteOrder != SnapshotFormat.Bgra && decompressedRle.Header.ByteOrder != SnapshotFormat.Rgba) {
				throw new Exception("Only BGRA and RGBA format supported.");
			}
			return PixelBufferToBitmap(decompressedRle.UncompressedData, 0, decompressedRle.Header.ByteOrder, decompressedRle.Header.Width, decompressedRle.Header.Height, view, Orientation.Normal, true, true);
		}

		private VizBitmap DecodeRaw(byte[] input, SnapshotView view, Orientation orientation = Orientation.Normal, int offset = 0) {
			int current = offset;
			var rawHeader = new SnapshotRawHeader();
			current += rawHeader.Read(input, current);
			if (rawHeader.ByteOrder == SnapshotFormat.Argb01) {
				throw new Exception("Only BGRA and RGBA formats supported.");
			}
			return PixelBufferToBitmap(input, current, rawHeader.ByteOrder, rawHeader.Width, rawHeader.Height, view, orientation, true, true);
		}

		private VizBitmap DecodePng(byte[] input, SnapshotView view, Orientation orientation = Orientation.Normal, int offset = 0) {
			// Create a memory stream from offset instead of copying the input data
			MemoryStream memStream;
			Bitmap bmp;
			// The stream must stay open for the bitmap's lifetime; it holds only managed memory.
			memStream = new MemoryStream(input, offset, input.Length - offset);
			bmp = new Bitmap(memStream);

			// Rotate180 plus FlipX amounts to a vertical flip, which turns an upside-down PNG
			// right way up.
			if (returnedUpsideDown && orientation == Orientation.Normal)
				bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

			VizBitmap ret = new VizBitmap(bmp);
			// Assume metadata about no key present is lost, so invert the view in case of missing key.
			// In regular views, always turn it to 100% alpha (only if bitmap don't already have key present).
			if (view != SnapshotView.Regular) {
				// Handle alpha channel decoding
				BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
				ImageLockMode.ReadWrite, bmp.PixelFormat);
				IntPtr ptr = bmpData.Scan0;
				for (int y = 0; y < bmp.Height; ++y) {
					int yIndex = y * bmpData.Stride;
					for (int x = 0; x < bmp.Width; ++x) {
						// Each pixel is read as a 32-bit word, so this assumes a 4-byte pixel
						// format; yIndex restarts at each row's stride.
						int pixel = Marshal.ReadInt32(ptr, yIndex);
						if (view == SnapshotView.BW) {
							// The BW view keeps the color and forces the alpha to opaque.
							pixel = (pixel | unchecked((int)0xff000000));
						} else {
							byte a = (byte)((pixel >> 24) & 0xff);
							// The Key view writes the alpha into R, G and B, giving a grayscale
							// key at full opacity.
							pixel = (unchecked((int)0xff000000) | (a << 16) | (a << 8) | a);
						}
						Marshal.WriteInt32(ptr, yIndex, pixel);
						yIndex += 4;
					}
				}
				bmp.UnlockBits(bmpData);
			} else {
				// Check null alpha on all pixels in bitmap.
				// PNG don't have alpha, but might set a key into the alpha channel which we want to check.
				BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
				ImageLockMode.ReadWrite, bmp.PixelFormat);
				bool hasKey = HasKey(bmpData);
				if (!hasKey) {
					// Save infor about lack of "real alpha" in metadata
					ret.Metadata[VizBitmapMetadata.MissingFullKey] = true;
					if (AddFullKeyIfNoKeyPresent) {
						ret.Metadata[VizBitmapMetadata.AddedFullKey] = true;
						SetFullKey(bmpData);
					}
				}
				// A blank scene is flagged only when a key exists, because with no key the colors
				// carry no usable meaning.
				if (hasKey & IsBlankScene(bmpData)) {
					// Only register blank snapshot when it has the key present, since we can't know which colors to check otherwise
					AppLog.Info("Preview image is empty or nearly empty, which could indicate an invalid stop point.");
					ret.Metadata[VizBitmapMetadata.BlankScene] = true;
				}
				bmp.UnlockBits(bmpData);
			}
			return ret;
		}

		private bool IsBlankScene(BitmapData bitmap) {
			IntPtr ptr = bitmap.Scan0;
			for (int h = 0; h < bitmap.Height; ++h) {
				int yOffset = h * bitmap.Stride;
				for (int w = 0; w < bitmap.Width; ++w) {
					int pixel = Marshal.ReadInt32(ptr, yOffset);
					byte r = (byte)((pixel >> 16) & 0xff);
					byte g = (byte)((pixel >> 8) & 0xff);
					byte b = (byte)((pixel >> 0) & 0xff);
					// A scene counts as blank when every channel of every pixel is 5 or less.
					if (r > 5 || g > 5 || b > 5) {
						return false;
					}
					yOffset += 4;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks for real alpha (not just all zeroes (black snapshot).
		/// </summary>
		private bool HasKey(int width, int height, int offset, int alphaOffset, byte[] input) {
			// Only the alpha byte of each 4-byte pixel is checked, and the first nonzero alpha
			// ends the scan.
			for (int a = alphaOffset; a < width * height * 4; a += 4) {
				if (input[offset + a] > 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Checks for real alpha (not just all zeroes (black snapshot).
		/// </summary>
		private bool HasKey(BitmapData bitmap) {
			IntPtr ptr = bitmap.Scan0;
			for (int h = 0; h < bitmap.Height; ++h) {
				int yOffset = h * bitmap.Stride;
				for (int w = 0; w < bitmap.Width; ++w) {
					int pixel = Marshal.ReadInt32(ptr, yOffset);
					byte alpha = (byte)((pixel >> 24) & 0xff);
					if (alpha > 0)
						return true;
					yOffset += 4;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the alpha of every pixel in the image to 100%.
		/// </summary>
		private void SetFullKey(BitmapData bitmap) {
			IntPtr ptr = bitmap.Scan0;
			for (int h = 0; h < bitmap.Height; ++h) {
				int yOffset = h * bitmap.Stride;
				for (int w = 0; w < bitmap.Width; ++w) {
					int pixel = Marshal.ReadInt32(ptr, yOffset);
					pixel |= unchecked((int)0xff000000); // Set alpha to FF
					Marshal.WriteInt32(ptr, yOffset, pixel);
					yOffset += 4;
				}
			}
		}

		private VizBitmap PixelBufferToBitmap(byte[] input, int offset, SnapshotFormat snapshotFormat, int width, int height, SnapshotView view = SnapshotView.Regular, Orientation orientation = Orientation.Normal, bool warnIfNoKeyPresent = true, bool checkForBlankScene = true) {
			// blackSnapshot actually means "non-blank content found"; it starts true when the
			// blank check is off, so no blank warning is raised.
			bool hasKey = true,
				blackSnapshot = !checkForBlankScene;
			if (warnIfNoKeyPresent & view != SnapshotView.Regular)
				warnIfNoKeyPresent = false; // Let's not warn about key when checking for key presence.
			// Pinned memory path
			var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, width, height),
			ImageLockMode.ReadWrite, bitmap.PixelFormat);
			IntPtr ptr = bmpData.Scan0;
			// In BGRA red sits at byte 2 and blue at byte 0; any other accepted order is read as
			// RGBA.
			int redOffset = snapshotFormat == SnapshotFormat.Bgra ? 2 : 0;
			int greenOffset = 1;
			int blueOffset = snapshotFormat == SnapshotFormat.Bgra ? 0 : 2;
			int alphaOffset = 3;
			// Seek to start of snapshot data
			var i = offset;
			bool flipHorizontal = orientation == Orientation.HorizontalFlip;
			if (AddFullKeyIfNoKeyPresent | warnIfNoKeyPresent)
				hasKey = HasKey(width, height, offset, alphaOffset, input); // Check before going into loop
			// A frame with no key is shown at full alpha when AddFullKeyIfNoKeyPresent is set, so
			// the image does not come out fully transparent.
			bool isKeyView = view != SnapshotView.Regular || (AddFullKeyIfNoKeyPresent && !hasKey);
			// Unlike Int, Vortex always saves pixels in positive Y direction - from bottom to top.
			for (int y = height - 1; y >= 0; y--) {// Thus: from height (bottom) and down to 0 
				int flipYIndex = flipHorizontal ? height - y - 1 : y; // Also perform flip if orientation == FlippedHorizontally.
				flipYIndex *= bmpData.Stride;
				// Save time and add info about blank scene while we're at it
				for (int x = 0; x < width; x++) {
					int a, r, g, b;
					a = isKeyView ? a = 0xff : input[i + alphaOffset];
					if (view == SnapshotView.Key) { // Metadata packed into 24 most sig. bits is ignored.
						r = g = b = input[i + alphaOffset]; // There's no need to check this on key scenes, as the user then knows what she's doing.
					} else {
						r = input[i + redOffset];
						g = input[i + greenOffset];
						b = input[i + blueOffset];
					}
					int pixel = a << 24 | r << 16 | g << 8 | b;
					// A pixel counts as content only when it is visible (alpha > 5) and some color
					// channel is above 5; the first such pixel ends the check.
					if (checkForBlankScene && input[i + alphaOffset] > 5 && (input[i + redOffset] > 5 || input[i + greenOffset] > 5 || input[i + blueOffset] > 5)) {
						checkForBlankScene = false;
						blackSnapshot = true;
					}
					Marshal.WriteInt32(ptr, flipYIndex, pixel);
					i += 4;
					flipYIndex += 4;
				}
			}
			bitmap.UnlockBits(bmpData);
			VizBitmap ret = new VizBitmap(bitmap);
			if (!hasKey) {
				ret.Metadata[VizBitmapMetadata.MissingFullKey] = true;
				if (warnIfNoKeyPresent)
					AppLog.Info("Snapshot is missing key!");
				if (AddFullKeyIfNoKeyPresent) {
					AppLog.Info("Added full key to snapshot.");
					ret.Metadata[VizBitmapMetadata.AddedFullKey] = true;
				}
			}

			// This flags a blank scene only when a key is present and no visible content was
			// found.
			if (!blackSnapshot && hasKey) {
				AppLog.Info("Preview image is empty or nearly empty, which could indicate an invalid stop point.");
				ret.Metadata[VizBitmapMetadata.BlankScene] = true;
			}

			return ret;
		}
	}
}
