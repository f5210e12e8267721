/*
 * Writes rows into one database table at a time through a parameterized insert, leaving
 * database-specific choices to DatabaseQuirks. Calls are expected in this order: WriteStartTable,
 * WriteRow for each row, WriteEndTable, and finally Close. The start builds the command and opens
 * a transaction, the end commits it, and Close disposes the command and the transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Selroto.Data.Management
{
   class DataTableWriter : TabularDataWriter
   {
      private readonly IDbConnection connection;
      private readonly DatabaseQuirks databaseQuirks;
      private IDbCommand insertCmd;
      private List<IDbDataParameter> parameters;
      private IDbTransaction transaction;

      public DataTableWriter(IDbConnection connection, DatabaseQuirks databaseQuirks)
      {
         this.databaseQuirks = databaseQuirks;
         this.connection = connection;
      }

      public override void Close()
      {
         // There is nothing to release when no table was started.
         if (insertCmd == null)
         {
            return;
         }
         insertCmd.Dispose();
         databaseQuirks.DisposeTransaction(transaction);
      }

      public override void WriteEndTable()
      {
         databaseQuirks.CommitTransaction(transaction);
      }

      public override void WriteRow(object[] values)
      {
         // Quirks may replace the row array. They may also swap the command and say whether to run
         // it for this row.
         databaseQuirks.CheckAndModifyRowsToBase64(ref values);

         bool insertCmdExecutable = databaseQuirks.HandleDefaultValues(values, ref insertCmd);

         // Values are bound by position, in the column order returned by WriteStartTable, so a row
         // must not have more values than there are parameters.
         for (var i = 0; i < values.Length; ++i)
         {
            parameters[i].Value = values[i];
         }

         if (insertCmdExecutable)
         {
            var affected = insertCmd.ExecuteNonQuery();
            // The base check throws unless exactly one row was inserted.
            databaseQuirks.CheckRowsAffectedBySingleRowInsert(affected);
         }
      }

      public override IList<string> WriteStartTable(string tableName, IEnumerable<string> availableColumns)
      {
         var columnNames = databaseQuirks.GetColumnNameSet(tableName, connection);

         databaseQuirks.TableName = tableName;
         databaseQuirks.ColumnNames = availableColumns.ToArray();

         // Common columns keep the source order; the default name set ignores case when matching.
         var commonColumns = availableColumns.Where(columnNames.Contains).ToArray();
         var extraColumns = availableColumns.Except(columnNames).ToArray();
         if (!databaseQuirks.CheckColumnNames(commonColumns))
         {
            throw new InvalidOperationException("Can't copy data between tables with no common columns.");
         }

         var columnListHelper = databaseQuirks.GetColumnListForInsertStatement(commonColumns, extraColumns);

         // Parameters are numbered from 1. With columns id and name this gives @a1, @a2 and, by
         // default, insert into orders(id, name) values (@a1, @a2).
         var parameterNames = Enumerable.Range(1, columnListHelper.ColumnNames.Count).Select(num => "@a" + num).ToArray();
         var paramList = string.Join(", ", parameterNames);

         var insertCommandText = databaseQuirks.GetInsertCommandText(paramList, tableName, columnListHelper.ColumnListString);

         insertCmd = connection.CreateCommand();
         insertCmd.CommandText = insertCommandText;

         parameters = new List<IDbDataParameter>();
         foreach (var parName in parameterNames)
         {
            var parameter = insertCmd.CreateParameter();
            parameter.ParameterName = parName;
            insertCmd.Parameters.Add(parameter);
            parameters.Add(parameter);
         }

         //Transaction for insert operations
         transaction = databaseQuirks.BeginTransaction(connection);

         // The returned list tells the reader which columns to select and in what order.
         return databaseQuirks.GetTargetColumnMapping(columnListHelper.ColumnNames);
      }
   }
}
