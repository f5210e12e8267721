/*
 * Runs the importer end to end in each import mode against a freshly created pair of databases: a
 * source with a few rows and a GH store. Each test calls Init and then StartImport. It checks the
 * status events, log lines and progress events raised, and the store contents, sequences, lock and
 * import history left behind. Init returns an error code; StartImport returns 0 on success and -1
 * in the failing cases here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selroto.GH.Importer.Library;
using Xunit;
using Mode = Selroto.GH.Importer.Library.ImporterSettings.ImportMode;
using Status = Selroto.GH.Importer.Library.ImporterEvents.StatusEvent;

namespace Selroto.Tests.GHImporter
{
  /// <summary>
  /// Joins the non-parallel collection because the importer keeps static state shared across tests.
  /// </summary>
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
        // Collects table names in the order their copying first reports progress, each name once.
        importer.ProgressDumper.UpdateProgressInfo += (s, e) =>
        {
          if (e.GetProgressEvent() == ImporterEvents.ProgressEvent.ProgressCopyingTables && !copied.Contains(e.GetProgressData().name))
          {
            copied.Add(e.GetProgressData().name);
          }
        };
        Assert.Equal(Importer.EImportTestError.NoError, importer.Init(stores.Settings(Mode.CopyTables), false));
        Assert.Equal(0, importer.StartImport());

        // CopyTables cleans the store, syncs sequences and then copies, in that order.
        Assert.Equal(new[] { Status.CleaningTables, Status.TablesCleaned, Status.SynchronizingSequences, Status.SequencesSynched,
          Status.CopyingTables, Status.TablesCopied, Status.ImportFinished }, importer.Statuses.ToArray());
        Assert.Equal(new[] { "konsept", "control_scenes", "tag" }, copied.Take(3));
        // Only concept 1 is in concepts afterwards, although the source holds concepts 0 and 1.
        Assert.Equal("1", stores.GhScalar("select string_agg(concept_id::text, ',') from concepts"));
        // Binary columns copy byte for byte: controls stored as \x0102 read back as hex 0102.
        Assert.Equal("info:0102:PHQvPg==", stores.GhScalar("select info || ':' || encode(controls, 'hex') || ':' || template_xml from templates"));
        Assert.Equal("0a0b:U0VUIHg=", stores.GhScalar("select encode(form_data, 'hex') || ':' || viz_commands from elements where element_id = 1"));
        Assert.Equal("Default:1", stores.GhScalar("select variant_name || ':' || category_id from variants"));
        // Of the three source parameters, only custom_param is in vcp_parameters afterwards.
        Assert.Equal("custom_param", stores.GhScalar("select string_agg(name, ',') from vcp_parameters"));
        // Each store sequence gets the source value plus one: seq_concept at 5 gives 6 and
        // seq_gen_template_id at 10001 gives 10002, while seq_mse_playlist_id stays 0.
        Assert.Equal("6,10002,0", stores.GhScalar("select (select value from seq_concept_id) || ',' || (select value from seq_template_id) || ',' || (select value from seq_mse_playlist_id)"));
        // A finished run is recorded with status 1.
        Assert.Equal(1, stores.GhScalar("select status from sys_import_history"));
        // After the run, plt_lock is empty and notifications reads running.
        Assert.Equal("notifications=running,plt_lock=", stores.GhScalar("select string_agg(key || '=' || coalesce(value, ''), ',' order by key) from gh_server where key <> 'version'"));
      }
    }
  
    [Fact]
    public void CopyTables_CanceledAfterTheFirstTable_RollsBackAndRecordsCanceled()
    {
      using (var stores = new GhStores())
      {
        var importer = new LoggingImporter();
        importer.ProgressDumper.UpdateProgressInfo += (s, e) =>
        {
          // Cancelling when control_scenes starts lets konsept finish copying first.
          if (e.GetProgressEvent() == ImporterEvents.ProgressEvent.ProgressCopyingTables && e.GetProgressData().name == "control_scenes")
          {
            importer.Cancel();
          }
        };
        var copiedConcepts = -1L;
        // Keeps only the first concepts count reported; it is 1, so the concept was copied before
        // the cancel took effect.
        importer.TargetInfoUpdated += (s, e) => copiedConcepts = copiedConcepts < 0 ? e["concepts"] : copiedConcepts;
        importer.Init(stores.Settings(Mode.CopyTables), false);
        Assert.Equal(-1, importer.StartImport());
        Assert.Equal(1L, copiedConcepts);
        // After the cancel the importer rolls back by cleaning tables and resetting sequences.
        // This leaves concepts empty and seq_concept_id at 0, and the run is recorded as status 2.
        Assert.Equal(new[] { Status.ImportCanceled, Status.Rollback, Status.CleaningTables, Status.TablesCleaned,
          Status.ResettingSequences, Status.SequencesReset }, importer.Statuses.SkipWhile(x => x != Status.ImportCanceled).ToArray());
        Assert.Equal(0L, stores.GhScalar("select count(*) from concepts"));
        Assert.Equal(0L, stores.GhScalar("select value from seq_concept_id"));
        Assert.Equal(2, stores.GhScalar("select status from sys_import_history"));
      }
    }

    [Fact]
    public void CopyTables_FailingInsert_RollsBackAndRecordsTheError()
    {
      using (var stores = new GhStores())
      {
        // Making variant_name an integer column makes copying the text variant name Default fail
        // partway through the run.
        stores.GhExec("alter table variants alter column variant_name type integer using null");
        var importer = new LoggingImporter();
        importer.Init(stores.Settings(Mode.CopyTables), false);
        Assert.Equal(-1, importer.StartImport());
        Assert.Contains(Status.Rollback, importer.Statuses);
        // The logged error carries the database error code 42804.
        Assert.Contains(importer.Lines, l => l.StartsWith("Error while copying tables!") && l.Contains("42804"));
        // Tables filled before the failure are emptied again, and the run is recorded as status 3.
        Assert.Equal(0L, stores.GhScalar("select count(*) from concepts"));
        Assert.Equal(0L, stores.GhScalar("select count(*) from templates"));
        Assert.Equal(3, stores.GhScalar("select status from sys_import_history"));
      }
    }

    [Fact]
    public void CleanSchema_KeepsTheDefaultRowsResetsDefaultParametersAndSequences()
    {
      using (var stores = new GhStores())
      {
        // Seeds non-default state: concept 1, a changed default parameter, an extra parameter and
        // moved sequences.
        stores.GhExec(@"insert into concepts (concept_id, gh_row_id) values (0, 'CC8E3A1B-2974-40C5-A89879E9AB11A0D7'), (1, default);
          insert into vcp_parameters (name, value, description, xsdtype, gh_row_id) values
            ('ax_disable_dragdrop', 'y', 'changed', 'string', 'A6671103-40F2-41A6-B8B6-6B1009F179EE'), ('custom', 'x', 'c', 'string', default);
          update seq_template_id set value = 12345; update seq_variant_id set value = 7;");
        var importer = new LoggingImporter();
        var concepts = 0;
        importer.ProgressDumper.UpdateProgressInfo += (s, e) => concepts += e.GetProgressData().name == "concepts" ? 1 : 0;
        importer.Init(stores.Settings(Mode.CleanSchema), false);
        Assert.Equal(0, importer.StartImport());
        Assert.Equal(new[] { Status.CleaningTables, Status.TablesCleaned, Status.ResettingSequences, Status.SequencesReset,
          Status.ImportFinished }, importer.Statuses.ToArray());
        // Only concept 0 stays; ax_disable_dragdrop gets back value n and type boolean, and custom
        // is removed.
        Assert.Equal("0", stores.GhScalar("select string_agg(concept_id::text, ',') from concepts"));
        Assert.Equal("ax_disable_dragdrop:n:boolean", stores.GhScalar("select string_agg(name || ':' || value || ':' || xsdtype, ',') from vcp_parameters"));
        // seq_template_id goes from 12345 back to 10000 and seq_variant_id from 7 to 1.
        Assert.Equal("10000,1", stores.GhScalar("select (select value from seq_template_id) || ',' || (select value from seq_variant_id)"));
        Assert.Single(importer.Lines, "Cleaning table concepts");
        // One event when the table starts and one for each of its two rows.
        Assert.Equal(3, concepts);
      }
    }

    [Fact]
    public void SyncSequences_SetsTheStoreSequencesToTheNextSourceValues()
    {
      using (var stores = new GhStores())
      {
        var importer = new LoggingImporter();
        importer.Init(stores.Settings(Mode.SyncSequences), false);
        Assert.Equal(0, importer.StartImport());
        Assert.Equal(new[] { Status.SynchronizingSequences, Status.SequencesSynched, Status.ImportFinished }, importer.Statuses.ToArray());
        // Each sequence is set one past the source value: concept 5 gives 6, plakat_data 2 gives 3
        // and variant 2 gives 3. seq_mse_playlist_id has no source sequence, so it stays 0 and a
        // log line says so.
        Assert.Equal("6,3,3,0", stores.GhScalar("select (select value from seq_concept_id) || ',' || (select value from seq_element_id) || ','"
          + " || (select value from seq_variant_id) || ',' || (select value from seq_mse_playlist_id)"));
        Assert.Contains("Can not synchronize value of sequence seq_mse_playlist_id! It does not exist in source database", importer.Lines);
      }
    }

    [Fact]
    public void Init_RefusesWithoutSettingsOnALockedOrOldStoreAndWhileAnotherImportRuns()
    {
      using (var stores = new GhStores())
      {
        // Without settings Init refuses, and StartImport after a failed Init returns -1.
        Assert.Equal(Importer.EImportTestError.NoImporterSettings, new LoggingImporter().Init(null, false));
        Assert.Equal(-1, new LoggingImporter().StartImport());
        // A plt_lock held by another run makes Init return TablesAreLocked.
        stores.GhExec("update gh_server set value = 'other' where key = 'plt_lock'");
        Assert.Equal(Importer.EImportTestError.TablesAreLocked, new LoggingImporter().Init(stores.Settings(Mode.CleanSchema), false));
        stores.GhExec("update gh_server set value = null where key = 'plt_lock'; update gh_server set value = '3.1.0' where key = 'version'");
        // Version 3.1.0 is refused here, and 3.8.0 is accepted below.
        Assert.Equal(Importer.EImportTestError.WrongGraphicHubVersion, new LoggingImporter().Init(stores.Settings(Mode.CleanSchema), false));
        stores.GhExec("update gh_server set value = '3.8.0' where key = 'version';"
          + " insert into sys_import_history (status, updated) values (0, localtimestamp)");
        // With a running import updated just now, Init returns CanBeOverruled even with the
        // overrule flag set.
        Assert.Equal(Importer.EImportTestError.CanBeOverruled, new LoggingImporter().Init(stores.Settings(Mode.CleanSchema), true));
        stores.GhExec("update sys_import_history set updated = localtimestamp - interval '1 minute'");
        // Once that row is a minute old, Init returns CanBeOverruled without the flag but NoError
        // with it, and the history then reads status 4.
        Assert.Equal(Importer.EImportTestError.CanBeOverruled, new LoggingImporter().Init(stores.Settings(Mode.CleanSchema), false));
        Assert.Equal(Importer.EImportTestError.NoError, new LoggingImporter().Init(stores.Settings(Mode.CleanSchema), true));
        Assert.Equal(4, stores.GhScalar("select status from sys_import_history"));
      }
    }

    [Fact]
    public void StartImport_WhileAnotherImportRuns_LeavesItsLockInPlace()
    {
      using (var stores = new GhStores())
      {
        var importer = new LoggingImporter();
        Assert.Equal(Importer.EImportTestError.NoError, importer.Init(stores.Settings(Mode.CleanSchema), false));
        // The conflicting run starts between Init and StartImport.
        stores.GhExec("insert into sys_import_history (status, updated) values (0, localtimestamp); update gh_server set value = 'other' where key = 'plt_lock'");
        Assert.Equal(-1, importer.StartImport());
        // The refused run leaves the other run's lock in place.
        Assert.Equal("other", stores.GhScalar("select value from gh_server where key = 'plt_lock'"));
      }
    }

    [Fact]
    public void Init_CreatesALogFolderThatDoesNotExistYet()
    {
      using (var stores = new GhStores())
      {
        // A unique folder name makes sure the log folder does not exist before Init.
        var folder = Path.Combine(Path.GetTempPath(), "importer-log-" + Guid.NewGuid().ToString("N"));
        var settings = stores.Settings(Mode.CleanSchema);
        settings.LogPath = folder + "/";
        try
        {
          Assert.Equal(Importer.EImportTestError.NoError, new LoggingImporter().Init(settings, false));
          Assert.True(Directory.Exists(folder));
        }
        finally
        {
          // The folder is removed even when an assertion fails.
          if (Directory.Exists(folder))
          {
            Directory.Delete(folder, true);
          }
        }
      }
    }
  }
}
