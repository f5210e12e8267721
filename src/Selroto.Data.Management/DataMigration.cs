/*
 * Drives a table-by-table copy from a TabularDataReader into a TabularDataWriter and reports each
 * step through IProgress. CopyAllDataTables moves the reader from table to table and lets
 * DatabaseQuirks copy each one; its default routes back to CopyOneDataTable. The static timers and
 * cancel flag are shared by every migration in the process. Timings add up across calls and are
 * never reset, and a cancel stays in force until CancelMigration(false).
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace Selroto.Data.Management
{
   public static class DataMigration
   {
      private static TimeSpan readerSpent;
      private static TimeSpan writerSpent;
      private static bool isCanceled;

      public enum CopyStep
      {
         Reading,
         Writing,
         Commit,
         Other
      }

      /// <summary>
      /// Being a struct, each Report call receives a copy of the values at that moment.
      /// </summary>
      public struct TableRowProgress
      {
         public int CurrentRowNumber;

         /// <summary>
         /// Set to 0 while a row is being written and null otherwise.
         /// </summary>
         public int? RowCopyEffort;

         public CopyStep Step;

         public string TableName;

         public int TableRowCount;
      }

      public static TimeSpan ReaderSpent
      {
         get
         {
            return readerSpent;
         }
      }

      public static TimeSpan WriterSpent
      {
         get
         {
            return writerSpent;
         }
      }


      public static void CopyAllDataTables(TabularDataReader reader, TabularDataWriter writer,
                                           IProgress<TableRowProgress> progress,
                                           DatabaseQuirks quirks,
                                           StringCollection copyOnlyTable = null)
      {
         // The cancel flag is checked before each table; the reader is closed both at the normal
         // end and after a cancel.
         while (!isCanceled)
         {
            if (!reader.MoveToTable())
            {
               break;
            }
            // A null or empty filter copies every table; otherwise the table name must be in the
            // collection with its exact case.
            if (copyOnlyTable != null && copyOnlyTable.Count > 0)
            {
               if (copyOnlyTable.Contains(reader.TableName))
               {
                  quirks.CopyOneDataTable(reader, progress, writer);
               }
            }
            else
            {
               quirks.CopyOneDataTable(reader, progress, writer);
            }
         }
         reader.Close();
      }

      public static void CopyOneDataTable(TabularDataReader reader, IProgress<TableRowProgress> progress, TabularDataWriter writer)
      {
         var progressVal = new TableRowProgress { TableName = reader.TableName, CurrentRowNumber = 0 };
         var sourceColumnNames = reader.GetColumnNames();
         progressVal.Step = CopyStep.Other;
         progress.Report(progressVal);
         var columnNames = sourceColumnNames as string[] ?? sourceColumnNames.ToArray();
        // The writer decides the target columns, and the reader selects in that order, so each
        // row's values line up with the insert parameters.
        var targetColumnNames = writer.WriteStartTable(reader.TableName, columnNames);
         progressVal.TableRowCount = reader.GetRowCount();
         reader.MoveToFirstRow(targetColumnNames.ToArray());
         // Each turn reports Reading, then Writing, then Other. The row number counts finished
         // rows, so it is 2 while the third row is being read.
         while (!isCanceled)
         {
            progressVal.Step = CopyStep.Reading;
            progress.Report(progressVal);
            DateTime startTime = DateTime.Now;
            var row = reader.ReadRow();
            readerSpent += (DateTime.Now - startTime);
            if (row == null)
            {
               break;
            }
            var effort = 0;
            progressVal.RowCopyEffort = effort;
            progressVal.Step = CopyStep.Writing;
            progress.Report(progressVal);
            startTime = DateTime.Now;
            writer.WriteRow(row);
            writerSpent += (DateTime.Now - startTime);
            progressVal.Step = CopyStep.Other;
            progressVal.RowCopyEffort = null;
            progress.Report(progressVal);
            ++progressVal.CurrentRowNumber;
         }
         // A cancel inside a table still falls through to here, so the rows written so far are
         // committed.
         progressVal.Step = CopyStep.Commit;
         progress.Report(progressVal);
         writer.WriteEndTable();
      }


      public static void CancelMigration(bool cancel)
      {
         isCanceled = cancel;
      }
   }
}
