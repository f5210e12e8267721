// Verbs of Selroto.Media.Interop.Wpf: the COM media processor the host asks whether a media item
// passes a field's keyword and aspect restrictions.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Selroto.Media.Interop.Wpf;

namespace Host
{
  internal static class MediaInteropWpfVerbs
  {
    private sealed class Strings : IStringEnumerator
    {
      private readonly string[] items;
      public Strings(string[] items) { this.items = items; }
      public int Count { get { return items.Length; } }
      public string ElementAt(int index) { return items[index]; }
    }

    private sealed class Restrictions : IMediaRestrictions
    {
      public int DestWidth { get; set; }
      public int DestHeight { get; set; }
      public bool AlwaysUseCropTool { get { return false; } }
      public bool ResizeWhenCropping { get { return false; } }
      public bool MustHaveAllKeywords { get { return true; } }
      public IStringEnumerator RequiredKeywords { get; set; }
      public IStringEnumerator DisallowedKeywords { get; set; }
      public bool AllowCropAspectOverride { get { return false; } }
    }

    private sealed class Media : IMediaInfo
    {
      public string MediaType { get { return "image"; } }
      public string ThumbUri { get { return null; } }
      public string MediaUri { get; set; }
      public string PreviewUri { get { return null; } }
      public string AssetUri { get { return null; } }
      public string AssetXml { get { return null; } }
      public string CropIngestUri { get { return null; } }
      public IStringEnumerator Keywords { get; set; }
    }

    /// <summary>
    /// Checks an image (an http address, or a file the host serves on 127.0.0.1) against a target
    /// size and keyword rules: "+kw" is required, "-kw" disallowed, anything else is the image's own.
    /// </summary>
    [Verb("media-check", "<file-or-url> [<width> <height>] [+required|-disallowed|keyword ...]")]
    static int MediaCheck(string[] args)
    {
      int width = 0, height = 0;
      var rest = args.Skip(1).ToArray();
      if (rest.Length >= 2 && int.TryParse(rest[0], out width) && int.TryParse(rest[1], out height))
        rest = rest.Skip(2).ToArray();
      var restrictions = new Restrictions
      {
        DestWidth = width,
        DestHeight = height,
        RequiredKeywords = new Strings(rest.Where(k => k.StartsWith("+")).Select(k => k.Substring(1)).ToArray()),
        DisallowedKeywords = new Strings(rest.Where(k => k.StartsWith("-")).Select(k => k.Substring(1)).ToArray())
      };
      var keywords = new Strings(rest.Where(k => !k.StartsWith("+") && !k.StartsWith("-")).ToArray());

      using (var server = File.Exists(args[0]) ? new HttpListener() : null)
      {
        var uri = args[0];
        if (server != null)
          uri = Serve(server, File.ReadAllBytes(args[0]), Path.GetFileName(args[0]));
        var media = new Media { MediaUri = uri, Keywords = keywords };
        var processor = new MediaProcessorInterop();
        Console.WriteLine("keywords valid: {0}", processor.HasValidKeywords(restrictions, media));
        var result = processor.VerifyAndProcess(restrictions, media);
        Console.WriteLine(result == null ? "rejected" : "accepted: " + result.MediaUri);
      }
      return 0;
    }

    /// <summary>Serves the bytes at a free loopback port, as the host's media server would.</summary>
    private static string Serve(HttpListener listener, byte[] bytes, string name)
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      listener.Start();
      new Thread(() =>
      {
        try
        {
          while (listener.IsListening)
          {
            var context = listener.GetContext();
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
          }
        }
        catch (Exception) { }
      }) { IsBackground = true }.Start();
      return "http://127.0.0.1:" + port + "/" + Uri.EscapeDataString(name);
    }
  }
}
