using System.Collections.Generic;
using System.Linq;
using Selroto.GH.Importer.Library;
using Xunit;
using Mode = Selroto.GH.Importer.Library.ImporterSettings.ImportMode;
using Status = Selroto.GH.Importer.Library.ImporterEvents.StatusEvent;

namespace Selroto.Tests.GHImporter
{
  [Collection("GH importer")]
  public class ImportTests
  {
    [Fact]
    public void CopyTables_CopiesThePilotTablesSyncsSequencesAndRecordsTheRun()
    {
      using (var stores = new GhStores())
      {
        var importer = new LoggingImporter();
        var copied = new List<string>();
        importer.ProgressDumper.UpdateProgressInfo += (s, e) =>
        {
          if (e.GetProgressEvent() == ImporterEvents.ProgressEvent.ProgressCopyingTables && !copied.Contains(e.GetProgressData().name))
          {
            copied.Add(e.GetProgressData().name);
          }
        };
        Assert.Equal(Importer.EImportTestError.NoError, importer.Init(stores.Settings(Mode.CopyTables), false));
        Assert.Equal(0, importer.StartImport());

        Assert.Equal(new[] { Status.CleaningTables, Status.TablesCleaned, Status.SynchronizingSequences, Status.SequencesSynched,
          Status.CopyingTables, Status.TablesCopied, Status.ImportFinished }, importer.Statuses.ToArray());
        Assert.Equal(new[] { "konsept", "control_scenes", "tag" }, copied.Take(3));
        Assert.Equal("1", stores.GhScalar("select string_agg(concept_id::text, ',') from concepts"));
        Assert.Equal("info:0102:PHQvPg==", stores.GhScalar("select info || ':' || encode(controls, 'hex') || ':' || template_xml from templates"));
        Assert.Equal("0a0b:U0VUIHg=", stores.GhScalar("select encode(form_data, 'hex') || ':' || viz_commands from elements where element_id = 1"));
        Assert.Equal("Default:1", stores.GhScalar("select variant_name || ':' || category_id from variants"));
        Assert.Equal("custom_param", stores.GhScalar("select string_agg(name, ',') from vcp_parameters"));
        Assert.Equal("6,10002,0", stores.GhScalar("select (select value from seq_concept_id) || ',' || (select value from seq_template_id) || ',' || (select value from seq_mse_playlist_id)"));
        Assert.Equal(1, stores.GhScalar("select status from sys_import_history"));
        Assert.Equal("notifications=running,plt_lock=", stores.GhScalar("select string_agg(key || '=' || coalesce(value, ''), ',' order by key) from gh_server where key <> 'version'"));
      }
    }
  }
}
