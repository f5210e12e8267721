/*
 * Tests archive import against a mock engine. The engine answers the importability query with the
 * archive's contents. The importer then sends ARCHIVE IMPORT_FORCE commands for the objects it
 * found or was given, in batches that report progress and stop on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selroto.FenleRio;
using Selroto.VizProtocol;
using Xunit;

namespace Selroto.Tests.FenleRio
{
  /// <summary>Archive import over Selroto.VizProtocol's VizClient, against VizMock on 127.0.0.1.</summary>
  public class VizArchiveImporterTests
  {
    /// <summary>
    /// Records each reported object count and lets a test act on it through OnReport, which is how
    /// cancellation is triggered partway through an import.
    /// </summary>
    sealed class Progress : IProgress<VizArchiveImporter.ImportProgressArgs>
    {
      public readonly List<int> Counts = new List<int>();
      public Action<int> OnReport = count => { };
      public void Report(VizArchiveImporter.ImportProgressArgs value)
      {
        Counts.Add(value.ImportedObjectCount);
        OnReport(value.ImportedObjectCount);
      }
    }

    static VizCommanderTests.Engine Engine()
    {
      var engine = new VizCommanderTests.Engine();
      engine.Mock.RespondExact("MAIN IS_IMPORTABLE C:/a.via", "C:/x/a.viz_data{Style projects {SceneA}} BASE_FONT{Anton}");
      // The mock is started here because VizClient connects straight to its port.
      engine.Mock.Start().Wait();
      return engine;
    }

    static string[] Imports(VizCommanderTests.Engine engine)
    {
      // Keeps only import commands and drops the word before the first space, so assertions
      // compare the command text alone.
      return engine.Received().Where(c => c.Contains(" ARCHIVE IMPORT_FORCE ")).Select(c => c.Substring(c.IndexOf(' ') + 1)).ToArray();
    }

    [Fact]
    public async Task ArchiveObjectsAreImported()
    {
      var engine = Engine();
      using (var client = VizClient.Connect("127.0.0.1", engine.Mock.Port))
      {
        await new VizArchiveImporter(client).ImportArchiveAsync("C:/a.via", CancellationToken.None);
      }
      // With no object list given, the import names SceneA, taken from the IS_IMPORTABLE reply,
      // and quotes the archive path.
      Assert.Equal(new[] { "ARCHIVE IMPORT_FORCE \"C:/a.via\" SceneA" }, Imports(engine));
    }

    [Fact]
    public async Task BatchesOfTenReportProgressAndStopWhenCancelled()
    {
      var objects = Enumerable.Range(1, 23).Select(i => "SCENE*s" + i).ToList();
      var engine = Engine();
      var progress = new Progress();
      using (var client = VizClient.Connect("127.0.0.1", engine.Mock.Port))
      {
        await new VizArchiveImporter(client).ImportArchiveAsync("C:/a.via", CancellationToken.None, progress, objects);
        // Progress is reported at 0 and after each batch, so 23 objects give 0, 10, 20 and 23.
        Assert.Equal(new[] { 0, 10, 20, 23 }, progress.Counts);
        // Subtracting the three words ARCHIVE, IMPORT_FORCE and the path leaves the object count
        // per command: 10, 10 and 3.
        Assert.Equal(new[] { 10, 10, 3 }, Imports(engine).Select(c => c.Split(' ').Length - 3));
        Assert.EndsWith(" SCENE*s21 SCENE*s22 SCENE*s23", Imports(engine)[2]);

        var cancel = new CancellationTokenSource();
        // Cancelling when the count reaches 10 stops the second run after its first batch, so only
        // one command joins the three earlier ones.
        progress.OnReport = count => { if (count == 10) cancel.Cancel(); };
        await Assert.ThrowsAsync<OperationCanceledException>(() => new VizArchiveImporter(client).ImportArchiveAsync("C:/a.via", cancel.Token, progress, objects));
        Assert.Equal(4, Imports(engine).Length);
      }
    }
  }
}
