/*
 * Runs the importer's maintenance steps directly on the Graphic Hub target through GHSQL commands.
 * These steps reset sequence tables to default values, empty target tables while keeping default
 * rows, and log failed SQL with the lines around it. Each step reports through one
 * TableRowProgress object handed to the ProgressDumper. Each step also checks the importer's
 * isCanceled flag between tables or rows, so a cancel stops work after the current command.
 * Cleaning tells the importer how many rows were handled through UpdateTotalCount, leaving out
 * default rows that stay in the table.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.IO;
using Selroto.Data.Management;
using Selroto.GH.SQL;

namespace Selroto.GH.Importer.Library
{
  using System;

  internal class GhSqlWrapper
  {
    /// <summary>
    /// Owning importer, used for logging, the cancel flag, the TargetInfos row counts and
    /// total-count updates.
    /// </summary>
    private Importer importerRef;
    public GhSqlWrapper(Importer reference)
    {
      importerRef = reference;
    }

    /// <summary>
    /// Sends one UPDATE per entry of SequenceDefaultValueMap, setting the [value] column of that
    /// sequence table to its mapped default. Progress counts entries, not rows: with three entries
    /// the reports go 0 of 3 with no table name, then 1, 2 and 3, each naming the table being
    /// reset.
    /// </summary>
    internal void ResetSequences(GhsqlConnection connection, ProgressDumper progress)
    {
      var tableprogress = new DataMigration.TableRowProgress()
      { CurrentRowNumber=0, TableRowCount = ImporterDataDefinitions.SequenceDefaultValueMap.Count, TableName = "" };
      importerRef.Log("Resetting sequences to default values in Viz Graphic Hub", Importer.LogLevel.Info);
      progress.Report(tableprogress);
      foreach (string tableresetname in ImporterDataDefinitions.SequenceDefaultValueMap.Keys)
      {
        if (importerRef.isCanceled)
          break;

        tableprogress.CurrentRowNumber++;
        tableprogress.TableName = tableresetname;
        progress.Report(tableprogress);

        using (GhsqlCommand cmd = connection.CreateCommand())
        {
          // The statement is built from the map's key, bracketed as a table name, and its value
          // exactly as stored.
          cmd.CommandText = "UPDATE [" + tableresetname + "] SET [value] = " + ImporterDataDefinitions.SequenceDefaultValueMap[tableresetname];
          cmd.ExecuteNonQuery();
        }
      }
      importerRef.Log(ImporterDataDefinitions.SequenceDefaultValueMap.Count + " sequences reseted in Viz Graphic Hub.", Importer.LogLevel.Info);
    }

    /// <summary>
    /// Cleans every table in the map, whose key is the target table name and whose value is the id
    /// passed to HQL. When copyOnlyTable holds at least one name, only tables whose key it contains
    /// are cleaned; a null or empty filter means all tables. One command is created per table and
    /// reused for every statement CleanTable sends for it.
    /// </summary>
    internal void CleanTablesInVizGH(IDictionary<string, string> tables, GhsqlConnection connection, ProgressDumper progress, GraphicHubQuirks quirks, StringCollection copyOnlyTable = null)
    {
      importerRef.Log("Cleaning tables in Viz Graphic Hub", Importer.LogLevel.Info);

      foreach (var curTable in tables)
      {
        using (GhsqlCommand cmd = connection.CreateCommand())
        {
          // Checked before each table; breaking here leaves the using block, so the command is
          // still disposed.
          if (importerRef.isCanceled)
            break;

          var message = new StringWriter();
          message.WriteLine();
          if (copyOnlyTable != null && copyOnlyTable.Count > 0)
          {
            if (copyOnlyTable.Contains(curTable.Key))
            {
              CleanTable(curTable.Key, curTable.Value, cmd, progress);
            }
          }
          else
          {
            CleanTable(curTable.Key, curTable.Value, cmd, progress);
          }
        }
      }
    }

    /// <summary>
    /// Deletes the rows of one table by HQL row id, keeping ids listed in DefaultRowIdList. A table
    /// whose TargetInfos entry is zero returns after a single zero-row progress report, and the
    /// lookup expects every cleaned table to have an entry there.
    /// </summary>
    private void CleanTable(string table, string tableId, GhsqlCommand cmd, ProgressDumper progress)
    {
      List<Guid> rowsNotToDelete = ImporterDataDefinitions.DefaultRowIdList;
      long defaultRowCount = 0;
      var tableprogress = new DataMigration.TableRowProgress(){TableName = table, TableRowCount = 0, CurrentRowNumber = 0};
      progress.Report(tableprogress);

      if (importerRef.TargetInfos[table] == 0)
      {
        return;
      }

      // Fetches the row ids of the table named by tableId; their count becomes the progress total.
      cmd.CommandText = "HQL GET ALL TABLE ROW CHECKSUMS " + tableId;
      List<Guid> rowIdList = cmd.ExecuteGetRowIds();

      tableprogress.TableRowCount = rowIdList.Count;

      // vcp_parameters rows found in DefaultVCP are reset field by field instead of deleted, so
      // they remain with default values; other rows are deleted unless they are default rows.
      if (table == "vcp_parameters")
      {
        Dictionary<Guid, List<Tuple<string, string>>> defaultVcp = ImporterDataDefinitions.DefaultVCP;
        foreach (Guid rowId in rowIdList)
        {
          tableprogress.CurrentRowNumber++;
          progress.Report(tableprogress);

          if (importerRef.isCanceled)
            break;

          if (defaultVcp.ContainsKey(rowId))
          {
            foreach (Tuple<string, string> updateList in defaultVcp[rowId])
            {
              // Each tuple gives a field name and a value; the B format writes the row id in
              // braces, and ToUpper makes it upper case.
              cmd.CommandText = "HQL SET " + updateList.Item1 + "." + rowId.ToString("B").ToUpper() + " = " + updateList.Item2;
              cmd.ExecuteNonQuery();
            }
          }
          else if (!rowsNotToDelete.Contains(rowId))
          {
            // Here the id is placed in braces in Guid's default lower-case hyphenated form.
            cmd.CommandText = @"HQL DEL {" + rowId + "}";
            cmd.ExecuteNonQuery();
          }
        }
      }
      else
      {
        int deletedCount = 0;
        foreach (Guid rowId in rowIdList)
        {
          // The counter advances before the cancel check, so the row at which cancel is seen is
          // counted although no statement is sent for it.
          tableprogress.CurrentRowNumber++;
          progress.Report(tableprogress);

          if (importerRef.isCanceled)
            break;

          if (!rowsNotToDelete.Contains(rowId))
          {
            cmd.CommandText = @"HQL DEL {" + rowId + "}";
            cmd.ExecuteNonQuery();
            deletedCount++;
          }
        }
        // Only when at least one row was deleted is the number of defaults defined for the table
        // subtracted from the reported count: 10 row ids with 2 defaults reports 8. vcp_parameters
        // never subtracts anything.
        if (ImporterDataDefinitions.DefaultValuesDictionary.ContainsKey(table) && deletedCount > 0)
          defaultRowCount = ImporterDataDefinitions.DefaultValuesDictionary[table].Count;// Subtract the default rows that should no be deleted
      }

      importerRef.UpdateTotalCount(tableprogress.CurrentRowNumber - defaultRowCount); // Subtract the default rows that should no be deleted
    }

    /// <summary>
    /// Logs the database error together with the failing SQL line, the error position and the surrounding lines.
    /// </summary>
    /// <param name="pgError">The database error informations.</param>
    internal void DumpError(GhsqlError pgError)
    {
      // A missing or non-numeric Position becomes -1, which matches no index, so no caret is shown
      // and the whole SQL is printed.
      int actualPosition;
      if (!Int32.TryParse(pgError.Position, out actualPosition))
      {
        actualPosition = -1; // Default value for Position property
      }
      var allLines = new List<string>();
      int startOfLine = 0;
      var sql = pgError.ErrorSql;
      int lineStart = 0;
      int caretIndex = -1;
      for (int i = 0; i < sql.Length; ++i)
      {
        if (i == actualPosition)
        {
          lineStart = allLines.Count + 1;
          caretIndex = i - startOfLine - 1;
        }

        var c = sql[i];
        if (c == '\n')
        {
          allLines.Add(sql.Substring(startOfLine, i - startOfLine));
          startOfLine = i + 1;
        }
      }
      // Adds any text after the last newline as a final line; SQL ending in a newline adds nothing
      // here.
      if (startOfLine < sql.Length)
      {
        allLines.Add(sql.Substring(startOfLine, sql.Length - startOfLine));
      }

      if (lineStart > 0)
      {
        importerRef.Log("SQL:" + lineStart + ":" + caretIndex + ": ", Importer.LogLevel.Error);
      }
      else
      {
        importerRef.Log("SQL: ", Importer.LogLevel.Error);
      }


      importerRef.Log(pgError.Severity + " " + pgError.Code + ": " + pgError.Message, Importer.LogLevel.Error);

      var startIndex = 0;
      var endIndex = allLines.Count;
      if (lineStart > 0)
      {
        importerRef.Log(allLines[lineStart - 1], Importer.LogLevel.Error);//print the exact line
        importerRef.Log(new string(' ', caretIndex) + "^", Importer.LogLevel.Error);//print the exact position of the error
        startIndex = Math.Max(lineStart - 1 - 5, 0);
        endIndex = Math.Min(lineStart + 5, allLines.Count);
      }

      importerRef.Log(pgError.File + ":" + pgError.Line + ": " + pgError.Routine + " routine processing SQL:", Importer.LogLevel.Error);
      for (var i = startIndex; i < endIndex; ++i)
      {
        importerRef.Log("  " + (i + 1) + "\t" + allLines[i], Importer.LogLevel.Error);
      }
    }
  }

}
