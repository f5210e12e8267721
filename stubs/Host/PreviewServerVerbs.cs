// Verbs of Selroto.FenleRio.PreviewServer.Client: fetch rendered previews of a Vdf payload.
using System;
using System.IO;
using Selroto.FenleRio.PreviewServer.Client;
using Selroto.Vdf;

namespace Host
{
  internal static class PreviewServerVerbs
  {
    /// <summary>
    /// Fetches the previews of the payload in a file and writes them out: the first to out-file, the
    /// others of an image set to out-file.N.
    /// </summary>
    [Verb("preview", "<server-url> <payload-file> <out-file>")]
    static int Preview(string[] args)
    {
      var client = new PreviewServerClient(new Uri(args[0]));
      var request = new PreviewRequest().WithPayload(Payload.Parse(File.ReadAllText(args[1])));
      Console.WriteLine(client.BuildRequestUrl(request));
      foreach (var preview in client.FetchSync(request))
      {
        using (preview)
        {
          var path = preview.ImageSetIndex == 0 ? args[2] : args[2] + "." + preview.ImageSetIndex;
          using (var file = File.Create(path)) preview.ImageStream.CopyTo(file);
          Console.WriteLine("#{0} {1} {2} bytes -> {3}", preview.ImageSetIndex, preview.MediaType, new FileInfo(path).Length, path);
        }
      }
      return 0;
    }
  }
}
