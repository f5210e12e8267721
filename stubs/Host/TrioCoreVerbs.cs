// Verbs of Selroto.Trio.Core: Trio's start-up arguments, and the Viz archive import as the
// archive-import view does it (list, conflict check, import with progress).
using System;
using System.Linq;
using System.Threading;
using Selroto.Trio.Core;

namespace Host
{
  internal static class TrioCoreVerbs
  {
    /// <summary>Parses Trio's command line and prints what it sets.</summary>
    [Verb("trio-args", "<args...>")]
    static int TrioArgs(string[] args)
    {
      var a = StartupArgumentsParser.Parse(args);
      foreach (var p in typeof(StartupArguments).GetProperties().OrderBy(p => p.Name))
        Console.WriteLine("{0} = {1}", p.Name, p.GetValue(a));
      return 0;
    }

    /// <summary>
    /// Lists the objects of each archive, prints the conflict warning the user would be asked to
    /// confirm, then imports them all, printing the model's events.
    /// </summary>
    [Verb("viz-archive", "<host:port> <archive...>")]
    static int VizArchive(string[] args)
    {
      var colon = args[0].LastIndexOf(':');
      using (var client = Selroto.VizProtocol.VizClient.Connect(args[0].Substring(0, colon), int.Parse(args[0].Substring(colon + 1))))
      {
        var model = new VizArchiveImporterModel(client);
        var failed = false;
        model.ImportStarted += (s, e) => Console.WriteLine(e.Message);
        model.ImportProgress += (s, e) => Console.WriteLine("imported {0}/{1}", e.ImportedObjectCount, e.TotalObjectCount);
        model.ImportFinished += (s, e) => { failed = e.Status == ImportStatus.Failure; Console.WriteLine("{0}: {1}", e.Status, e.Message); };

        var objects = model.FetchArchiveObjects(args.Skip(1).ToArray()).GetAwaiter().GetResult();
        foreach (var archive in objects)
          Console.WriteLine("{0}: {1}", archive.Key, string.Join(" ", archive.Value));
        var conflicts = model.GetMessageOnPotentialConflictWithinArchives(objects);
        if (conflicts != null)
          Console.WriteLine(conflicts);

        // Progress is posted to the caller's context; running it inline keeps the output in order.
        SynchronizationContext.SetSynchronizationContext(new InlineContext());
        model.ImportAsync(objects, CancellationToken.None).GetAwaiter().GetResult();
        return failed ? 1 : 0;
      }
    }

    sealed class InlineContext : SynchronizationContext
    {
      public override void Post(SendOrPostCallback d, object state) { d(state); }
    }
  }
}
