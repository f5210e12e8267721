// Verbs of Selroto.VideoTimeline.Interop.Wpf: the id mapping and the preview requests of the
// video editor guest module (the module itself shows WPF and does not run here).
using System;
using System.Reactive.Linq;
using Selroto.VideoTimeline.Interop.Wpf;

namespace Host
{
  internal static class VideoEditorVerbs
  {
    /// <summary>Maps a host database id to its payload URI, or a payload URI back to its id.</summary>
    [Verb("payload-uri", "<app-server-url> <payload-uri-template> <id|uri>")]
    static int PayloadUri(string[] args)
    {
      var mediator = new IdMediator(new Uri(args[0]), args[1]);
      string id;
      if (Uri.IsWellFormedUriString(args[2], UriKind.Absolute))
      {
        if (!mediator.TryConvertToDatabaseId(args[2], out id))
        {
          Console.WriteLine("not a payload URI of the template");
          return 1;
        }
        Console.WriteLine(id);
      }
      else
      {
        Console.WriteLine(mediator.ConvertToUri(args[2]));
      }
      return 0;
    }

    /// <summary>
    /// The preview images the editor requests for an overlay of the given length: with a rate of
    /// 0 one image URL is built locally; otherwise image sets are fetched from the preview server.
    /// </summary>
    [Verb("preview-urls", "<preview-server-url> <payload-uri> <seconds> [images-per-second]")]
    static int PreviewUrls(string[] args)
    {
      var loader = new PreviewLoader(new Uri(args[0]), args.Length > 3 ? int.Parse(args[3]) : 0);
      var images = loader.LoadPreviews(args[1], 480, 270, TimeSpan.FromSeconds(double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture)), false)
        .ToList().Wait();
      foreach (var image in images)
        Console.WriteLine("{0:0.###}s +{1:0.###}s {2}", image.Position.TotalSeconds, image.Duration.TotalSeconds, image.Url);
      return 0;
    }
  }
}
