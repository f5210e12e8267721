/*
 * Builds minimal one-row Photoshop files in memory and checks that PsdImage decodes them to the
 * expected pixels across colour modes, bit depths, and raw or RLE data, and that malformed files
 * throw. Psd writes the header, empty resource and layer sections, and the channel planes. Load
 * decodes the file with PsdImage and reads the first row of its bitmap. AssertArgb then compares
 * those pixels as packed ARGB values.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Selroto.Media.Imaging;
using Selroto.Media.Imaging.Photoshop;
using Xunit;

namespace Selroto.Tests.MediaImaging
{
  public class PsdImageTests
  {
    /// <summary>A PSD of one row; each channel plane holds one byte a pixel (raw, or each row as one PackBits literal run).</summary>
    static byte[] Psd(ColorMode mode, int depth, bool rle, byte[][] planes, byte[] colorModeData = null, int width = 0)
    {
      width = width > 0 ? width : planes[0].Length;
      var s = new MemoryStream();
      // Writes value big-endian in the given number of bytes, as PSD fields are stored.
      Action<int, int> put = (value, bytes) => { for (int i = bytes - 1; i >= 0; i--) s.WriteByte((byte)(value >> (8 * i))); };
      // Signature, version 1 and six reserved zero bytes; with the fields that follow, the header
      // ends at byte 26, which puts the compression field at bytes 38 and 39.
      s.Write(new byte[] { (byte)'8', (byte)'B', (byte)'P', (byte)'S', 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 12);
      put(planes.Length, 2); put(1, 4); put(width, 4); put(depth, 2); put((int)mode, 2);
      colorModeData = colorModeData ?? new byte[0];
      // The colour mode data length fills bytes 26 to 29; the two zero lengths after it leave out
      // image resources and layer data.
      put(colorModeData.Length, 4); s.Write(colorModeData, 0, colorModeData.Length);
      put(0, 4); put(0, 4);
      put(rle ? 1 : 0, 2);
      if (rle)
        foreach (var p in planes) put(p.Length + 1, 2);
      foreach (var p in planes)
      {
        // A header byte n below 128 copies the next n + 1 bytes literally, so a plane of up to 128
        // bytes fits in one run.
        if (rle) s.WriteByte((byte)(p.Length - 1));
        s.Write(p, 0, p.Length);
      }
      return s.ToArray();
    }

    static Color[] Load(byte[] psd)
    {
      var image = new PsdImage();
      image.Load(new MemoryStream(psd));
      // The pixels are copied out by ToArray before the bitmap is disposed.
      using (var bitmap = image.ToBitmap())
        return Enumerable.Range(0, bitmap.Width).Select(x => bitmap.GetPixel(x, 0)).ToArray();
    }

    static void AssertArgb(Color[] actual, params uint[] expected)
    {
      Assert.Equal(expected, actual.Select(c => (uint)c.ToArgb()));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RgbaPsdGivesItsPixels(bool rle)
    {
      // The planes are red, green, blue and alpha: pixel 1 is full red at full alpha, and pixel 2
      // is 0, 128, 255 at alpha 64, giving 0x400080FF.
      var planes = new[] { new byte[] { 255, 0 }, new byte[] { 0, 128 }, new byte[] { 0, 255 }, new byte[] { 255, 64 } };
      AssertArgb(Load(Psd(ColorMode.Rgb, 8, rle, planes)), 0xFFFF0000, 0x400080FF);
    }

    [Fact]
    public void ThreeChannelRgbKeepsRedAndBlue()
    {
      var planes = new[] { new byte[] { 255, 0 }, new byte[] { 0, 0 }, new byte[] { 0, 255 } };
      // Without a fourth channel, the pixels come out opaque.
      AssertArgb(Load(Psd(ColorMode.Rgb, 8, false, planes)), 0xFFFF0000, 0xFF0000FF);

      // A file that another reader holds open loads too, as loading only reads it.
      var path = Path.GetTempFileName();
      File.WriteAllBytes(path, Psd(ColorMode.Rgb, 8, false, planes));
      using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        new PsdImage().Load(path);
      File.Delete(path);
    }

    [Fact]
    public void GrayWithAlphaGivesGrayWithAlpha()
    {
      var planes = new[] { new byte[] { 200, 10 }, new byte[] { 255, 128 } };
      // The gray values 200 and 10 become C8 and 0A in each colour, and the second plane becomes
      // alpha.
      AssertArgb(Load(Psd(ColorMode.Grayscale, 8, false, planes)), 0xFFC8C8C8, 0x800A0A0A);
      AssertArgb(Load(Psd(ColorMode.Grayscale, 8, true, planes)), 0xFFC8C8C8, 0x800A0A0A);
    }

    [Fact]
    public void IndexedCmykAndBitmapModesGiveTheirColours()
    {
      var palette = new byte[768];
      // The palette holds 256 reds, then 256 greens, then 256 blues, so index 3 maps to 10, 20,
      // 30.
      palette[3] = 10; palette[256 + 3] = 20; palette[512 + 3] = 30;
      AssertArgb(Load(Psd(ColorMode.Indexed, 8, false, new[] { new byte[] { 3 } }, palette)), 0xFF0A141E);

      // CMYK planes are stored inverted: 255 is no ink.
      var cmyk = new[] { new byte[] { 255 }, new byte[] { 0 }, new byte[] { 0 }, new byte[] { 255 } };
      // Full cyan and black planes mean no cyan or black ink, and zero magenta and yellow mean
      // full ink, which mixes to red.
      AssertArgb(Load(Psd(ColorMode.Cmyk, 8, false, cmyk)), 0xFFFF0000);

      // One bit a pixel, a set bit is black.
      AssertArgb(Load(Psd(ColorMode.Bitmap, 1, false, new[] { new byte[] { 0x80 } }, null, 2)), 0xFF000000, 0xFFFFFFFF);
    }

    [Fact]
    public void RleScanlinesOfOneAndSixteenBitsGiveTheirPixels()
    {
      // Width 2 is passed because one byte holds both pixels: 0x80 sets only the first bit.
      AssertArgb(Load(Psd(ColorMode.Bitmap, 1, true, new[] { new byte[] { 0x80 } }, null, 2)), 0xFF000000, 0xFFFFFFFF);
      // Sixteen-bit samples are two big-endian bytes, so FFFF is white and 0000 is black.
      var gray16 = new[] { new byte[] { 0xFF, 0xFF, 0x00, 0x00 } };
      AssertArgb(Load(Psd(ColorMode.Grayscale, 16, true, gray16, null, 2)), 0xFFFFFFFF, 0xFF000000);
    }

    [Fact]
    public void BadFilesThrow()
    {
      var good = Psd(ColorMode.Rgb, 8, false, new[] { new byte[] { 1 }, new byte[] { 2 }, new byte[] { 3 } });
      // Each case copies the good file, changes one byte and records what Load throws.
      Func<Action<byte[]>, Exception> loadChanged = change =>
      {
        var bytes = (byte[])good.Clone();
        change(bytes);
        return Record.Exception(() => new PsdImage().Load(new MemoryStream(bytes)));
      };
      // Byte 0 breaks the signature, byte 5 sets version 2, byte 23 sets depth 4 and byte 39 sets
      // compression 2, reported as Zip.
      Assert.IsType<ImageException>(loadChanged(b => b[0] = (byte)'7'));
      Assert.Contains("version", loadChanged(b => b[5] = 2).Message);
      Assert.Contains("depth", loadChanged(b => b[23] = 4).Message);
      Assert.Contains("Zip", loadChanged(b => b[39] = 2).Message);

      var truncated = Psd(ColorMode.Grayscale, 8, true, new[] { new byte[] { 1, 2, 3 } });
      // Bytes 40 and 41 hold the row's byte count; lowering it to 2 while the run header still
      // asks for three bytes makes the data run short.
      truncated[41] = 2;
      Assert.IsType<InvalidDataException>(Record.Exception(() => new PsdImage().Load(new MemoryStream(truncated))));
    }
  }
}
