/*
 * Tests DataMigration.CopyAllDataTables between two PilotDb PostgreSQL databases: a seeded source
 * and an empty target. A database reader and a database writer share one DatabaseQuirks. Steps
 * records each progress report as table:step and can run an action on every report. The tests
 * check that only the named tables are copied and only shared columns filled, that a cancel set
 * after one table's commit stops the rest, and that the writer closes when no table was started.
 * CancelMigration is static, so each test clears it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Npgsql;
using Selroto.Data.Management;
using Selroto.Tests.PilotDatabase;
using Xunit;

namespace Selroto.Tests.DataManagement
{
  public class TableCopyTests
  {
    private sealed class Steps : IProgress<DataMigration.TableRowProgress>
    {
      public readonly List<string> Seen = new List<string>();
      /// <summary>
      /// OnReport runs after the step is recorded, so it can look at the latest entry.
      /// </summary>
      public Action OnReport = () => { };
      public void Report(DataMigration.TableRowProgress value)
      {
        Seen.Add(value.TableName + ":" + value.Step);
        OnReport();
      }
    }

    /// <summary>Runs a copy test between a seeded source database and an empty target, both open.</summary>
    private static void WithDatabases(Action<PilotDb, PilotDb, NpgsqlConnection, NpgsqlConnection> test)
    {
      // PilotDb() is the seeded source and PilotDb(false) the empty target. Both connections are
      // opened before the test runs and disposed in reverse order.
      using (var source = new PilotDb())
      using (var target = new PilotDb(false))
      using (var from = new NpgsqlConnection(source.ConnectString))
      using (var to = new NpgsqlConnection(target.ConnectString))
      {
        from.Open();
        to.Open();
        test(source, target, from, to);
      }
    }

    [Fact]
    public void CopyAllDataTables_CopiesTheCommonColumnsTableByTableBetweenPostgresqlDatabases()
    {
      WithDatabases((source, target, from, to) =>
      {
        // Each side gets a column the other lacks. Only shared columns are filled, so target_only
        // stays null in all three rows.
        source.Exec("alter table konsept add column source_only integer");
        target.Exec("alter table konsept add column target_only varchar(10)");
        var quirks = new DatabaseQuirks();
        var steps = new Steps();
        DataMigration.CancelMigration(false);
        DataMigration.CopyAllDataTables(
          TabularDataReader.CreateDatabaseReader(from, new[] { "konsept", "category", "output_channel" }, quirks),
          TabularDataWriter.CreateDatabaseWriter(quirks, to), steps, quirks, new StringCollection { "konsept", "output_channel" });
        Assert.Equal(3L, target.Scalar("select count(*) from konsept where target_only is null"));
        Assert.Equal("News", target.Scalar("select navn from konsept where kid = 1"));
        Assert.Equal(1L, target.Scalar("select count(*) from output_channel"));
        Assert.Equal(0L, target.Scalar("select count(*) from category"));
        // The first report is konsept's Other step. Reading and Writing follow, and the last
        // report is output_channel's Commit.
        Assert.Equal("konsept:Other", steps.Seen[0]);
        Assert.Contains("konsept:Reading", steps.Seen);
        Assert.Contains("konsept:Writing", steps.Seen);
        Assert.Equal("output_channel:Commit", steps.Seen[steps.Seen.Count - 1]);
      });
    }

    [Fact]
    public void CancelMigration_StopsBeforeTheNextTableAndKeepsWhatWasCommitted()
    {
      WithDatabases((source, target, from, to) =>
      {
        var quirks = new DatabaseQuirks();
        var steps = new Steps();
        steps.OnReport = () =>
        {
          // Cancels as soon as output_channel commits, before konsept starts.
          if (steps.Seen[steps.Seen.Count - 1] == "output_channel:Commit")
          {
            DataMigration.CancelMigration(true);
          }
        };
        DataMigration.CancelMigration(false);
        try
        {
          DataMigration.CopyAllDataTables(
            TabularDataReader.CreateDatabaseReader(from, new[] { "output_channel", "konsept" }, quirks),
            TabularDataWriter.CreateDatabaseWriter(quirks, to), steps, quirks);
        }
        finally
        {
          // Clears the static flag even if the copy throws, so later tests are not cancelled.
          DataMigration.CancelMigration(false);
        }
        Assert.Equal(1L, target.Scalar("select count(*) from output_channel"));
        Assert.Equal(0L, target.Scalar("select count(*) from konsept"));
      });
    }

    [Fact]
    public void WriterClose_AfterACopyThatStartedNoTable()
    {
      WithDatabases((source, target, from, to) =>
      {
        var quirks = new DatabaseQuirks();
        var writer = TabularDataWriter.CreateDatabaseWriter(quirks, to);
        DataMigration.CancelMigration(false);
        // The table list names only a table the reader does not have, so no table is copied.
        DataMigration.CopyAllDataTables(TabularDataReader.CreateDatabaseReader(from, new[] { "konsept" }, quirks), writer, new Steps(), quirks,
          new StringCollection { "no_such_table" });
        // Close is expected to succeed when no table was opened for writing.
        writer.Close();
        Assert.Equal(0L, target.Scalar("select count(*) from konsept"));
      });
    }
  }
}
