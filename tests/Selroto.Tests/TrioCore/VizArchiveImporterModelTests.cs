/*
 * Runs VizArchiveImporterModel against a VizMock engine on loopback. The engine has canned
 * IS_IMPORTABLE replies for /a.via and /b.via and an error reply for importing /bad.via. Run
 * bundles the engine, client and model, and records the model's events and the engine's ARCHIVE
 * IMPORT_FORCE commands in order. Tests install InlineContext through OnContext so that posted
 * work runs at once and the expected sequences are fixed. With no context, the template re-import
 * is expected to fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Selroto.FenleRio.Mock;
using Selroto.Trio.Core;
using Selroto.VizProtocol;
using Xunit;

namespace Selroto.Tests.TrioCore
{
  /// <summary>The archive import model against Selroto.FenleRio's VizMock engine on 127.0.0.1.</summary>
  public class VizArchiveImporterModelTests
  {
    /// <summary>Runs posted work at once, so progress and re-import commands come in a fixed order.</summary>
    sealed class InlineContext : SynchronizationContext
    {
      /// <summary>
      /// Runs the callback synchronously on the posting thread instead of queueing it.
      /// </summary>
      public override void Post(SendOrPostCallback d, object state) { d(state); }
    }

    /// <summary>An engine, a client and the model, with the model's events and the engine's commands written down.</summary>
    sealed class Run : IDisposable
    {
      public readonly VizMock Engine = new VizMock { Address = IPAddress.Loopback };
      public readonly List<string> Events = new List<string>();
      /// <summary>
      /// Locked because Imports reads the list while the engine's event may still be adding to it.
      /// </summary>
      readonly List<string> received = new List<string>();
      public readonly VizClient Client;
      public readonly VizArchiveImporterModel Model;

      public Run(params string[] archives)
      {
        // Everything up to the first space is dropped, so stored entries begin with the command
        // word, as in the expected strings.
        Engine.ReceivedCommand += c => { lock (received) received.Add(c.Substring(c.IndexOf(' ') + 1)); };
        // a.via lists 11 objects (SCENE*x and GEOM*g1 to g10), and b.via lists 2, which gives the
        // total of 13 in the progress events.
        Engine.RespondExact("MAIN IS_IMPORTABLE /a.via", "C:/x/a.viz_data{Archive {SCENE*x " + string.Join(" ", Enumerable.Range(1, 10).Select(i => "GEOM*g" + i)) + "}}");
        // Only the names inside the Archive braces are expected as objects. The test reads b.via
        // as SCENE*x and FONT*f.
        Engine.RespondExact("MAIN IS_IMPORTABLE /b.via", "C:/x/b.viz_data{Archive {SCENE*x FONT*f}} BASE_FONT{Arial}");
        Engine.RespondRegex("IMPORT_FORCE \"/bad.via\"", "ERROR archive not found");
        // Waits for the engine to listen before the client connects to its port.
        Engine.Start().Wait();
        Client = VizClient.Connect("127.0.0.1", Engine.Port);
        Model = new VizArchiveImporterModel(Client);
        Model.ImportStarted += (s, e) => Events.Add(e.Message);
        Model.ImportFinished += (s, e) => Events.Add(e.Status + " " + e.Message);
        Model.ImportProgress += (s, e) => Events.Add(e.ImportedObjectCount + "/" + e.TotalObjectCount);
      }

      public string[] Imports
      {
        get { lock (received) return received.Where(c => c.StartsWith("ARCHIVE IMPORT_FORCE")).ToArray(); }
      }

      public void Dispose()
      {
        Client.Dispose();
        Engine.Disconnect();
      }
    }

    /// <summary>
    /// The previous context is restored in finally, so a failing body does not leave InlineContext
    /// or null on the test thread.
    /// </summary>
    static void OnContext(SynchronizationContext context, Action body)
    {
      var old = SynchronizationContext.Current;
      SynchronizationContext.SetSynchronizationContext(context);
      try
      {
        body();
      }
      finally
      {
        SynchronizationContext.SetSynchronizationContext(old);
      }
    }

    [Fact]
    public void ArchivesAreListedCheckedForConflictsAndImportedInBatches()
    {
      using (var run = new Run())
      {
        var objects = run.Model.FetchArchiveObjects(new[] { "/a.via", "/b.via" }).Result;
        Assert.Equal(new[] { "SCENE*x", "FONT*f" }, objects["/b.via"]);
        var message = run.Model.GetMessageOnPotentialConflictWithinArchives(objects);
        // Both archives hold SCENE*x, so the message reports one shared scene. FONT*f exists only
        // in b.via and is not reported.
        Assert.Contains("1 Scene(s) available in a.via, b.via", message);
        Assert.DoesNotContain("Font(s)", message);

        // The expected commands show batches of at most 10: a.via's 11 objects go out as 10 and
        // then 1, and b.via fits in one batch. Progress runs 0, 10 and 11 out of 13, repeats 11/13
        // when b.via starts and reaches 13/13. Only one Success event follows, for the last
        // archive.
        OnContext(new InlineContext(), () => run.Model.ImportAsync(objects, CancellationToken.None).Wait(5000));

        Assert.Equal(new[]
        {
          "ARCHIVE IMPORT_FORCE \"/a.via\" SCENE*x GEOM*g1 GEOM*g2 GEOM*g3 GEOM*g4 GEOM*g5 GEOM*g6 GEOM*g7 GEOM*g8 GEOM*g9",
          "ARCHIVE IMPORT_FORCE \"/a.via\" GEOM*g10",
          "ARCHIVE IMPORT_FORCE \"/b.via\" SCENE*x FONT*f"
        }, run.Imports);
        Assert.Equal(new[]
        {
          "Importing archive a.via", "0/13", "10/13", "11/13", "Importing archive b.via", "11/13", "13/13", "Success Imported archive b.via"
        }, run.Events);
      }
    }

    [Fact]
    public void OneArchiveDuplicatesEngineErrorsAndCancellation()
    {
      using (var run = new Run())
      {
        // A single archive cannot conflict with another, so the message is null.
        Assert.Null(run.Model.GetMessageOnPotentialConflictWithinArchives(run.Model.FetchArchiveObjects(new[] { "/b.via" }).Result));
        // The same path listed twice is expected to fail with ArgumentException, which Wait wraps
        // in an AggregateException.
        var duplicate = Assert.Throws<AggregateException>(() => run.Model.FetchArchiveObjects(new[] { "/b.via", "/b.via" }).Wait());
        Assert.IsType<ArgumentException>(duplicate.InnerException);

        var list = new Dictionary<string, List<string>> { { "/bad.via", new List<string> { "SCENE*x" } } };
        OnContext(new InlineContext(), () =>
        {
          run.Model.ImportAsync(list, CancellationToken.None).Wait(5000);
          // A token that is already cancelled gives the Warning event and sends no IMPORT_FORCE,
          // which is why only one import is recorded.
          run.Model.ImportAsync(list, new CancellationToken(true)).Wait(5000);
        });

        Assert.Equal(new[] { "Failure Failed to import archive bad.via", "Warning Aborted import of archive bad.via" },
          run.Events.Where(e => e.StartsWith("Failure") || e.StartsWith("Warning")));
        Assert.Single(run.Imports);
      }
    }

    [Fact]
    public void AffectedTemplatesAreReimportedThroughTheHost()
    {
      using (var run = new Run())
      {
        var macros = new List<string>();
        // Stands in for the host. The first call answers "Imported 11", the second "Skipped 12",
        // and the third throws VizException.
        run.Model.CommandExecutionRequested += (s, e) =>
        {
          macros.Add(e.TrioMacroCommand);
          if (macros.Count == 3) throw new VizException("engine gone");
          e.Result = macros.Count == 1 ? "Imported 11" : "Skipped 12";
        };
        // The key with a space is expected to be quoted in its macro, while the other keys go in
        // bare.
        var templates = new Dictionary<string, string> { { "/s/a b", "a b" }, { "/s/c", "c" }, { "/s/d", "d" } };

        OnContext(new InlineContext(), () => run.Model.ReImportAffectedMasterTemplatesAsync(templates, CancellationToken.None, null).Wait(5000));

        Assert.Equal(new[] { "show:import_one \"SCENE*/s/a b\" false", "show:import_one SCENE*/s/c false", "show:import_one SCENE*/s/d false" }, macros);
        // The exception on the third template gives a Failure event for d, then the 3/3 progress,
        // then a closing Failure with an empty message.
        Assert.Equal(new[]
        {
          "Reimporting template a b", "1/3", "Reimporting template c", "2/3", "Reimporting template d", "Failure Reimported template d", "3/3", "Failure "
        }, run.Events);

        OnContext(null, () =>
        {
          // With no SynchronizationContext, the re-import is expected to fault with
          // InvalidOperationException.
          var noUi = Assert.Throws<AggregateException>(() => run.Model.ReImportAffectedMasterTemplatesAsync(templates, CancellationToken.None, null).Wait(5000));
          Assert.IsType<InvalidOperationException>(noUi.InnerException);
        });
      }
    }
  }
}
