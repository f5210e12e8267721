/*
 * Tests decoding of engine snapshots into a VizBitmap. RAW and RLE captures are built by hand byte
 * by byte, and the PNG capture is made from a System.Drawing bitmap. Each capture is decoded with
 * a chosen view and orientation and read back pixel by pixel. Metadata flags are checked for
 * captures with no alpha, captures given an added key, and blank captures.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Selroto.FenleRio.Image;
using Selroto.VizProtocol;
using Xunit;

namespace Selroto.Tests.FenleRio
{
  /// <summary>Snapshot decoding: RAW, RLE and PNG captures into a VizBitmap with its key/blank metadata.</summary>
  public class VizSnapshotTests
  {
    /// <summary>A RAW BGRA 2x2 capture; rows come bottom-up: red green, then blue and half-keyed white.</summary>
    static byte[] Raw(params byte[] bgra)
    {
      // The header is written at the front and the pixel bytes are copied right after it, so the
      // buffer is exactly header plus pixels.
      var data = new byte[RawHeader.RawHeaderSize + bgra.Length];
      new RawHeader("BGRA", 8, 2, 2, bgra.Length).Write(data);
      Buffer.BlockCopy(bgra, 0, data, RawHeader.RawHeaderSize, bgra.Length);
      return data;
    }

    /// <summary>
    /// Four BGRA pixels of four bytes each: red, green, blue, then white with alpha 128.
    /// </summary>
    static readonly byte[] Colours = { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 255, 255, 255, 128 };

    static VizBitmap Decode(CaptureFormat format, byte[] data, SnapshotView view = SnapshotView.Regular, Orientation orientation = Orientation.Normal, bool addKey = false)
    {
      // The whole buffer from offset 0 is the capture; AddFullKeyIfNoKeyPresent is set only where
      // a test asks for it.
      var snapshot = new VizSnapshot(format, SnapshotFormat.Unknown, data.Length, data, 0) { AddFullKeyIfNoKeyPresent = addKey };
      return snapshot.ToBitmap(view, orientation);
    }

    static int[] Pixels(VizBitmap bitmap)
    {
      using (bitmap)
      {
        var b = bitmap.Bitmap;
        // Reads the top row first, left to right, as ARGB ints; the using block disposes the
        // bitmap afterwards.
        return Enumerable.Range(0, b.Height).SelectMany(y => Enumerable.Range(0, b.Width).Select(x => b.GetPixel(x, y).ToArgb())).ToArray();
      }
    }

    static int Argb(int a, int r, int g, int b) { return Color.FromArgb(a, r, g, b).ToArgb(); }

    [Fact]
    public void RawCaptureBecomesABitmap()
    {
      var bitmap = Decode(CaptureFormat.Raw, Raw(Colours));
      Assert.Empty(bitmap.Metadata);
      // Blue and half-keyed white come out first because the stored rows are bottom-up; a keyed
      // RAW capture carries no metadata.
      Assert.Equal(new[] { Argb(255, 0, 0, 255), Argb(128, 255, 255, 255), Argb(255, 255, 0, 0), Argb(255, 0, 255, 0) }, Pixels(bitmap));
    }

    [Fact]
    public void ViewsAndFlipChangeThePixels()
    {
      // HorizontalFlip keeps the stored row order, so red comes first.
      Assert.Equal(Argb(255, 255, 0, 0), Pixels(Decode(CaptureFormat.Raw, Raw(Colours), orientation: Orientation.HorizontalFlip))[0]);
      // The Key view turns the alpha of 128 on pixel 1 into opaque grey 128, while the BW view
      // turns the same pixel opaque white.
      Assert.Equal(Argb(255, 128, 128, 128), Pixels(Decode(CaptureFormat.Raw, Raw(Colours), SnapshotView.Key))[1]);
      Assert.Equal(Argb(255, 255, 255, 255), Pixels(Decode(CaptureFormat.Raw, Raw(Colours), SnapshotView.BW))[1]);
    }

    [Fact]
    public void MissingKeyAndBlankSceneAreFlagged()
    {
      // Zeroing every fourth byte removes all alpha, which sets MissingFullKey but adds no key
      // unless one is asked for.
      var noKey = Colours.Select((b, i) => i % 4 == 3 ? (byte)0 : b).ToArray();
      var flagged = Decode(CaptureFormat.Raw, Raw(noKey));
      Assert.True(flagged.Metadata[VizBitmapMetadata.MissingFullKey]);
      Assert.False(flagged.Metadata.ContainsKey(VizBitmapMetadata.AddedFullKey));
      var keyed = Decode(CaptureFormat.Raw, Raw(noKey), addKey: true);
      Assert.True(keyed.Metadata[VizBitmapMetadata.AddedFullKey]);
      // With a key added, red at index 2 comes back opaque.
      Assert.Equal(Argb(255, 255, 0, 0), Pixels(keyed)[2]);
      // A capture with every colour byte at 3 and full alpha is flagged BlankScene and nothing
      // else.
      var blank = Decode(CaptureFormat.Raw, Raw(Colours.Select((b, i) => i % 4 == 3 ? (byte)255 : (byte)3).ToArray()));
      Assert.Equal(new[] { VizBitmapMetadata.BlankScene }, blank.Metadata.Keys);
    }

    [Fact]
    public void RleCaptureIsDecompressedFromItsPlanes()
    {
      const byte Marker = 200;
      // The header carries the run marker at byte 4; the other fields are written as the decoder
      // needs them for this four-pixel capture.
      var header = new byte[24];
      BitConverter.GetBytes(444445).CopyTo(header, 0);
      header[4] = Marker;
      header[5] = 2;
      BitConverter.GetBytes(4).CopyTo(header, 6);
      BitConverter.GetBytes(1).CopyTo(header, 10);
      header[14] = 2;
      header[15] = 8;
      header[16] = 1;
      header[17] = 1;
      // Planes B, G, R, A: a run of four 10s, two marker bytes and two literals, four literals, a run of 255s.
      var runs = new byte[] { Marker, 3, 10, Marker, 1, 0, 0, 1, 2, 3, 4, Marker, 3, 255 };

      var pixels = Pixels(Decode(CaptureFormat.Rle, header.Concat(runs).ToArray()));

      // Read per pixel, the planes give blue 10 throughout, green 200, 200, 0, 0, red 1 to 4 and
      // alpha 255.
      Assert.Equal(new[] { Argb(255, 1, 200, 10), Argb(255, 2, 200, 10), Argb(255, 3, 0, 10), Argb(255, 4, 0, 10) }, pixels);
      header[0] = 0;
      // Changing the first header value makes decoding throw, and so does a stream of one literal
      // followed by a bare marker.
      Assert.Throws<RleDecompressionException>(() => Decode(CaptureFormat.Rle, header.Concat(runs).ToArray()));
      Assert.Throws<RleDecompressionException>(() => Decode(CaptureFormat.Rle, header.Concat(new byte[] { 1, Marker }).ToArray()));
    }

    [Fact]
    public void PngCaptureKeepsItsKey()
    {
      byte[] png;
      using (var source = new Bitmap(2, 1, PixelFormat.Format32bppArgb))
      using (var stream = new MemoryStream())
      {
        source.SetPixel(0, 0, Color.FromArgb(255, 255, 0, 0));
        source.SetPixel(1, 0, Color.FromArgb(255, 0, 0, 255));
        source.Save(stream, ImageFormat.Png);
        png = stream.ToArray();
      }

      // The PNG keeps its own alpha, so no key flags are set.
      var bitmap = Decode(CaptureFormat.Png, png);
      Assert.Empty(bitmap.Metadata);
      Assert.Equal(new[] { Argb(255, 255, 0, 0), Argb(255, 0, 0, 255) }, Pixels(bitmap));
      // Format value 7 is not decoded and throws ConversionException instead.
      Assert.Throws<ConversionException>(() => Decode((CaptureFormat)7, png));
    }
  }
}
