/*
 * Checks ImageUtil's loading from bytes, a URL and a file, its proportional resize, thumbnails,
 * flattening, centred cropping and saving. Each test builds its images in memory with Png.
 * Anything written to disk goes under a per-instance temp directory, and Dispose removes it. xUnit
 * makes a new instance for each test, so no two tests share that directory. The URL test gets its
 * image from an HttpStandIn that serves PNG bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Selroto.Media.Interop;
using Selroto.Tests.Web;
using Xunit;

namespace Selroto.Tests.MediaInterop
{
  public class ImageUtilTests : IDisposable
  {
    /// <summary>
    /// A GUID keeps the name unique across instances and runs. Only the file tests create the
    /// directory, which is why Dispose checks that it exists first.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "imageutil-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    /// <summary>
    /// The image uses 32bpp ARGB, so clearing it with Color.Transparent keeps a real alpha channel,
    /// which the flatten test relies on.
    /// </summary>
    static byte[] Png(int width, int height, Color color)
    {
      using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
      using (var stream = new MemoryStream())
      {
        using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
      }
    }

    [Fact]
    public void BytesAreResizedInProportionAndSavedInTheirFormat()
    {
      IImageUtilInterop util = new ImageUtil();
      var png = Png(40, 20, Color.Red);
      util.FromBytes(png, png.Length);
      // A 40x20 image fitted into 20x20 scales by 0.5 to 20x10; the longer side sets the scale.
      util.ProportionalResize(20, 20);
      // Original writes the bytes back in the format they were loaded in, here PNG.
      var bytes = util.ToBytes(ImageUtilFormat.Original);
      using (var result = Image.FromStream(new MemoryStream(bytes)))
      {
        Assert.Equal(new Size(20, 10), result.Size);
        Assert.Equal(ImageFormat.Png, result.RawFormat);
      }
      util.Dispose();
    }

    [Fact]
    public void PaletteImagesAreResized()
    {
      byte[] gif;
      // Re-saving the PNG as GIF gives palette-based input, so the resize below runs on an indexed
      // image rather than an ARGB one.
      using (var bitmap = new Bitmap(new MemoryStream(Png(40, 20, Color.Red))))
      using (var stream = new MemoryStream())
      {
        bitmap.Save(stream, ImageFormat.Gif);
        gif = stream.ToArray();
      }
      var util = new ImageUtil();
      util.FromBytes(gif, gif.Length);
      util.ProportionalResize(20, 20);
      Assert.Equal(new[] { 20, 10 }, new[] { util.GetWidth(), util.GetHeight() });
      util.Dispose();
    }

    [Fact]
    public void UrlImageIsSavedUnderAFreeNameUnlessOverwriting()
    {
      using (var http = new HttpStandIn(r => new Reply(200, "image/png", null) { Bytes = Png(30, 60, Color.Blue) }))
      {
        var util = new ImageUtil();
        util.FromUrl(http.At("pic.png").ToString());

        var target = Path.Combine(dir, "out", "pic.jpg");
        // The first save goes to a path that does not exist yet, including the "out" folder, and
        // returns the requested path unchanged.
        Assert.Equal(target, util.ToFile(target, ImageUtilFormat.JPEG, false));
        Assert.Equal(target, util.ToFile(target, ImageUtilFormat.JPEG, true));
        // The file now exists and overwriting is off, so ToFile picks another name with a "pic_"
        // prefix and returns it.
        var other = util.ToFile(target, ImageUtilFormat.JPEG, false);
        Assert.StartsWith(Path.Combine(dir, "out", "pic_"), other);
        Assert.True(File.Exists(other));
        using (var saved = Image.FromFile(other)) Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
      }
    }

    [Fact]
    public void ThumbnailIsSavedBesideTheFileAndLoadedBack()
    {
      Directory.CreateDirectory(dir);
      var source = Path.Combine(dir, "photo.png");
      File.WriteAllBytes(source, Png(20, 40, Color.Green));
      var util = new ImageUtil();
      util.FromFile(source);
      // A 20x40 source fitted into 10x10 gives a 5x10 thumbnail, stored as a .bmp in a "bmp"
      // folder beside the source. LoadThumbnail finds it from the source path alone.
      util.SaveThumbnail(10, 10);
      Assert.True(File.Exists(Path.Combine(dir, "bmp", "photo.bmp")));

      var thumb = new ImageUtil();
      thumb.LoadThumbnail(source);
      Assert.Equal(5, thumb.GetWidth());
      Assert.Equal(10, thumb.GetHeight());
      util.Dispose();
      thumb.Dispose();
    }

    [Fact]
    public void FlattenFillsTransparencyAndCropCentres()
    {
      var util = new ImageUtil();
      var png = Png(4, 2, Color.Transparent);
      util.FromBytes(png, png.Length);
      Assert.True(util.HasAlphaChannel());
      // Flatten fills the transparent pixels with RGB (0, 0, 255), which is opaque blue, so the
      // alpha channel goes away.
      util.Flatten(0, 0, 255);
      Assert.False(util.HasAlphaChannel());

      // Widening 4x2 to 8x2 centres the old image at x = (8 - 4) / 2 = 2. Columns 2 to 5 stay blue
      // and the new margins stay transparent.
      util.CenteredCrop(8, 2);
      using (var result = (Bitmap)Image.FromStream(new MemoryStream(util.ToBytes(ImageUtilFormat.Original))))
      {
        Assert.Equal(8, result.Width);
        Assert.Equal(0, result.GetPixel(0, 0).A);
        Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(2, 0).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(5, 1).ToArgb());
      }
      // Format value 7 is outside the enum, and ToBytes rejects it with ArgumentException.
      Assert.Throws<ArgumentException>(() => util.ToBytes((ImageUtilFormat)7));
    }
  }
}
