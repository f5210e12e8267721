/*
 * Exercises the GH importer's maintenance tasks against stores set up by GhStores. Each test seeds
 * tables with SQL through GhExec and calls Init with an ImportMode before running the task. It
 * then checks the outcome with GhScalar queries and with the Statuses and Lines that
 * LoggingImporter records. The tests cover how orphan rows are reported, deleted and logged, how
 * age and the library flag choose which elements are deleted, and how a failing statement is
 * dumped with a caret and a numbered listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.GH.Importer.Library;
using Selroto.GH.SQL;
using Xunit;
using Mode = Selroto.GH.Importer.Library.ImporterSettings.ImportMode;
using Status = Selroto.GH.Importer.Library.ImporterEvents.StatusEvent;

namespace Selroto.Tests.GHImporter
{
  /// <summary>
  /// xUnit runs the tests of one named collection one after another rather than in parallel.
  /// </summary>
  [Collection("GH importer")]
  public class TaskTests
  {
    [Fact]
    public void IntegrityCheckAndCleanup_ReportAndDeleteOrphansAndClearDanglingReferences()
    {
      using (var stores = new GhStores())
      {
        // Variant 3 points to template 999, which does not exist, and thumbnail 7 hangs on that
        // same template; variant 4 names category 77 and category 2 names channel 9, neither of
        // which exists. The changelog sequence is set to 41, so the logged deletion gets id 42.
        stores.GhExec(@"insert into templates (template_id) values (10001); insert into concepts (concept_id) values (1);
          insert into template_concepts (template_id, concept_id) values (10001, 1); insert into output_channels (channel_id) values (1);
          insert into categories (category_id, channel_id) values (1, 1), (2, 9);
          insert into variants (template_id, concept_id, variant_id, variant_name, scene_name, category_id, external_id) values
            (10001, 1, 2, 'Default', 'S', 1, null), (10001, 1, 4, 'Lost category', 'S', 77, null), (999, 1, 3, 'Orphan', 'Gone', 1, 55);
          insert into element_thumbnails (element_id, template_id, concept_id, variant_id, thumbnail) values (7, 999, 1, 3, '\x0102');
          update seq_changelog_id set value = 41;");
        var importer = new LoggingImporter();
        importer.Init(stores.Settings(Mode.PilotIntegrityWork), false);
        // Each report row lists the table, then the row's descriptive columns, then the missing
        // parent as table/column: value; the thumbnail row has no name, so it shows '-', and its
        // size is given in bytes.
        var report = importer.CheckPilotDataIntegrity();
        Assert.Contains(report, r => r.SequenceEqual(new[] { "variants", "VARIANT_NAME:Orphan", "SCENE_NAME:Gone,MODIFIED:", "templates/template_id: 999" }));
        Assert.Contains(report, r => r.SequenceEqual(new[] { "element_thumbnails", "-", "SIZE:2 Bytes", "templates/template_id: 999" }));
        // Cleanup returns 0 here: the orphan variant and its thumbnail are deleted, while rows
        // that only point at a missing category or channel stay, with that reference set to null.
        Assert.Equal(0, importer.StartIntegrityCleanup());
        Assert.Equal("2:1,4:", stores.GhScalar("select string_agg(variant_id || ':' || coalesce(category_id::text, ''), ',' order by variant_id) from variants"));
        Assert.Equal("1:1,2:", stores.GhScalar("select string_agg(category_id || ':' || coalesce(channel_id::text, ''), ',' order by category_id) from categories"));
        // The deleted variant is logged once, under the next sequence value 42, with its
        // external_id 55 as the resource, type x, change d, by the database user postgres.
        Assert.Equal("42:55:x:d:postgres", stores.GhScalar("select changelog_id || ':' || resource_id || ':' || resource_type || ':' || change_type || ':' || changed_by from changelog"));
        Assert.Equal(new[] { Status.IntegrityCheck, Status.IntegrityCheckFinished, Status.IntegrityCleanup, Status.IntegrityCleanupFinished }, importer.Statuses.ToArray());
        Assert.Equal(1, stores.GhScalar("select status from sys_import_history"));
      }
    }

    [Fact]
    public void DeleteDataElementsAndChangelog_DeleteWhatIsOlderAndLogTheDeletedElements()
    {
      using (var stores = new GhStores())
      {
        // Elements 1 and 2 are both older than April, but element 2 is a library template
        // (lib_template 1); element 3 is newer. Changelog row 1 is older than February and row 2
        // is not.
        stores.GhExec(@"insert into elements (element_id, lib_template, modified) values (1, 0, '2024-01-01'), (2, 1, '2024-03-01'), (3, 0, '2024-06-01');
          insert into element_thumbnails (element_id) values (1), (3);
          insert into changelog (changelog_id, resource_id, resource_type, change_type, changed) values (1, 9, 't', 'u', '2024-01-05'), (2, 9, 't', 'u', '2025-01-01');
          update seq_changelog_id set value = 2;");
        var importer = new LoggingImporter();
        importer.Init(stores.Settings(Mode.PilotCleanupTask), false);
        var april = new DateTime(2024, 4, 1);
        // Counting before April finds elements 1 and 2; passing true leaves out the library
        // template, giving 1.
        Assert.Equal(2L, importer.GetDataElementCountBeforeTime(april, false));
        Assert.Equal(1L, importer.GetDataElementCountBeforeTime(april, true));
        // With true, only element 1 is deleted, along with its thumbnail, and the deletion is
        // logged as changelog row 3 with resource 1, type e and change d.
        Assert.True(importer.DeleteDataElementsBeforeTime(april, true));
        Assert.Equal("2,3", stores.GhScalar("select string_agg(element_id::text, ',' order by element_id) from elements"));
        Assert.Equal(3L, stores.GhScalar("select element_id from element_thumbnails"));
        Assert.Equal("3:1:e:d", stores.GhScalar("select changelog_id || ':' || resource_id || ':' || resource_type || ':' || change_type from changelog where changelog_id = 3"));
        // Only row 1 predates February, so row 2 and the row 3 just written by the deletion both
        // remain.
        Assert.True(importer.DeleteChangelog(new DateTime(2024, 2, 1)));
        Assert.Equal("2,3", stores.GhScalar("select string_agg(changelog_id::text, ',' order by changelog_id) from changelog"));
        // Each delete call reports its own start and finish status.
        Assert.Equal(new[] { Status.DeleteTask, Status.DeleteTaskFinished, Status.DeleteTask, Status.DeleteTaskFinished }, importer.Statuses.ToArray());
      }
    }

    [Fact]
    public void GetImporterHistory_ListsTheHistoryRowsUnderTheHeader()
    {
      using (var stores = new GhStores())
      {
        stores.GhExec(@"insert into sys_import_history (status, doneby, updated, started, sourcedbconnection, sourcedbschemaversion, currentversion)
          values (1, 'tool', '2024-01-01 10:00', '2024-01-01 09:00', 'pilot@db:1521/P', '6.1.0', '3.8.0')");
        var importer = new LoggingImporter();
        // Before Init the history holds only the header row.
        Assert.Single(importer.GetImporterHistory());
        importer.Init(stores.Settings(Mode.CleanSchema), false);
        var history = importer.GetImporterHistory();
        Assert.Equal(new[] { "Status", "DoneBy", "Updated", "Started", "Oracle database", "Oracle schema version", "GH version" }, history[0]);
        Assert.Equal(new[] { "1", "tool", "01/01/2024 10:00:00", "01/01/2024 09:00:00", "pilot@db:1521/P", "6.1.0", "3.8.0" }, history[1]);
        Assert.Equal(2, history.Count);
      }
    }

    [Fact]
    public void StartImport_StoreError_IsDumpedWithTheStatementAndACaretUnderThePosition()
    {
      using (var stores = new GhStores())
      {
        var importer = new LoggingImporter();
        importer.Init(stores.Settings(Mode.CleanSchema), false);
        // Renaming the table after Init makes the import's next statement on it fail in the store.
        stores.GhExec("alter table sys_import_history rename to sys_import_history_old");
        Assert.Equal(-1, importer.StartImport());
        // The dump starts with a SQL:line:column header, followed by the error, the statement
        // line, a caret line, one more line and then the numbered listing.
        var at = importer.Lines.FindIndex(l => l.StartsWith("SQL:1:"));
        var sql = importer.Lines[at + 2];
        Assert.StartsWith("ERROR 42P01: relation \"sys_import_history\" does not exist", importer.Lines[at + 1]);
        // The store's position is one-based, so the caret lands five characters after the start of
        // FROM, under the opening quote of the relation name.
        Assert.Equal(sql.IndexOf("FROM \"sys_import_history\"") + 5, importer.Lines[at + 3].IndexOf('^'));
        Assert.Equal("  1\t" + sql, importer.Lines[at + 5]);
        Assert.Contains(Status.Error, importer.Statuses);
      }
    }

    [Fact]
    public void DumpError_ShowsFiveLinesAroundTheErrorLineOrTheWholeTextWithoutAPosition()
    {
      var importer = new LoggingImporter();
      // Twelve lines, line1 to line12, joined with newlines.
      var sql = string.Join("\n", Enumerable.Range(1, 12).Select(i => "line" + i));
      var error = new GhsqlError { Severity = "ERROR", Code = "42601", Message = "syntax error", ErrorSql = sql, File = "scan.l", Line = "1", Routine = "yyerror" };
      error.Position = (sql.IndexOf("line8") + 2).ToString();
      new GhSqlWrapper(importer).DumpError(error);
      Assert.Equal(new[] { "SQL:8:1: ", "ERROR 42601: syntax error", "line8", " ^", "scan.l:1: yyerror routine processing SQL:" }, importer.Lines.Take(5));
      Assert.Equal(Enumerable.Range(3, 10).Select(i => "  " + i + "\tline" + i), importer.Lines.Skip(5));
      importer.Lines.Clear();
      error.Position = "";
      new GhSqlWrapper(importer).DumpError(error);
      Assert.Equal("SQL: ", importer.Lines[0]);
      Assert.Equal(Enumerable.Range(1, 12).Select(i => "  " + i + "\tline" + i), importer.Lines.Skip(3));
    }
  }
}
