// Verbs of Selroto.FenleRio: archive import over Selroto.VizProtocol's VizClient, and a snapshot through VizCommander.
using System;
using System.Drawing.Imaging;
using System.Threading;
using Selroto.FenleRio;
using Selroto.FenleRio.Client;
using Selroto.FenleRio.Image;
using Selroto.FenleRio.Interfaces;

namespace Host
{
  internal static class FenleRioVerbs
  {
    /// <summary>Imports the objects of an archive on the engine, printing each batch's progress.</summary>
    [Verb("viz-import", "<host:port> <archive>")]
    static int VizImport(string[] args)
    {
      var colon = args[0].LastIndexOf(':');
      using (var client = Selroto.VizProtocol.VizClient.Connect(args[0].Substring(0, colon), int.Parse(args[0].Substring(colon + 1))))
      {
        var importer = new VizArchiveImporter(client);
        var objects = importer.GetObjectsFromArchive(args[1]).GetAwaiter().GetResult();
        Console.WriteLine("objects: " + string.Join(" ", objects));
        var progress = new Progress();
        importer.ImportArchiveAsync(args[1], CancellationToken.None, progress, objects).GetAwaiter().GetResult();
      }
      return 0;
    }

    sealed class Progress : IProgress<VizArchiveImporter.ImportProgressArgs>
    {
      public void Report(VizArchiveImporter.ImportProgressArgs value)
      {
        Console.WriteLine("imported {0}/{1}", value.ImportedObjectCount, value.TotalObjectCount);
      }
    }

    /// <summary>
    /// Puts a scene on the renderer and saves a RAW BGRA capture of it as PNG. No code of the project
    /// builds a capture command; this one is the stand-in's choice, laid out as Selroto.FenleRio's snapshot parser
    /// reads it (pixel format at token 4, capture format at token 7).
    /// </summary>
    [Verb("viz-snapshot", "<host:port> <scene> <out.png>")]
    static int VizSnapshot(string[] args)
    {
      var colon = args[0].LastIndexOf(':');
      var commander = new VizCommander();
      commander.ConnectBlocking(args[0].Substring(0, colon), int.Parse(args[0].Substring(colon + 1)));
      commander.Renderer.SetObject("SCENE*" + args[1]).Wait();
      var capture = new VizRequest { ResponseType = QueryType.Capture, Request = commander.Renderer.RendererId + " SNAPSHOT 0 0 BGRA 8 ALL RAW" };
      var response = (VizResponse<Selroto.FenleRio.Image.VizSnapshot>)commander.Client.Query(capture).Result;
      if (response == null || response.Failed)
      {
        Console.WriteLine("capture failed: " + (response == null ? "no reply" : response.ErrorMessage));
        return 1;
      }
      using (var bitmap = response.PayLoad.ToBitmap())
      {
        bitmap.Bitmap.Save(args[2], ImageFormat.Png);
        Console.WriteLine("{0}x{1} {2} -> {3} ({4})", bitmap.Bitmap.Width, bitmap.Bitmap.Height, response.PayLoad.CaptureFormat, args[2],
          bitmap.Metadata.Count == 0 ? "key present" : string.Join(", ", bitmap.Metadata.Keys));
      }
      commander.Client.Dispose();
      return 0;
    }
  }
}
