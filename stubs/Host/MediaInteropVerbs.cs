// Verbs of Selroto.Media.Interop: the COM ImageUtil that the host creates to resize images.
using System;
using System.IO;
using Selroto.Media.Interop;

namespace Host
{
  internal static class MediaInteropVerbs
  {
    /// <summary>Loads an image, resizes it in proportion to fit the box and saves it (.bmp, .jpg, else the input's format).</summary>
    [Verb("image", "<in> <out> <width> <height>")]
    static int Image(string[] args)
    {
      using (IImageUtilInterop util = new ImageUtil())
      {
        util.FromFile(args[0]);
        util.ProportionalResize(int.Parse(args[2]), int.Parse(args[3]));
        var extension = Path.GetExtension(args[1]).ToLowerInvariant();
        var format = extension == ".bmp" ? ImageUtilFormat.BMP
          : extension == ".jpg" || extension == ".jpeg" ? ImageUtilFormat.JPEG : ImageUtilFormat.Original;
        var path = util.ToFile(Path.GetFullPath(args[1]), format, true);
        Console.WriteLine("{0} {1}x{2}", path, util.GetWidth(), util.GetHeight());
      }
      return 0;
    }
  }
}
