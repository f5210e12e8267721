/*
 * Collects the database-specific steps of a table copy behind overridable members. The defaults
 * target an information_schema catalog and @-prefixed parameters. DataTableWriter and
 * DatabaseReader call these hooks for catalog lookup, insert text, transactions and row checks,
 * and DataMigration lets CopyOneDataTable decide how a whole table is copied. An instance also
 * carries optional per-table WHERE filters and the current table and columns set by the writer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Selroto.Data.Management
{
   public class DatabaseQuirks
   {
      protected Dictionary<string, List<string>> WheresDictionary
      {
         get { return wheresDictionary; }
         set { wheresDictionary = value; }
      }

      public static DatabaseQuirks GetOracleQuirks(Dictionary<string, List<string>> wheres = null)
      {
         return new OracleQuirks(wheres);
      }


      /// <summary>
      /// The writer sets these at each table start; the base members shown do not read them.
      /// </summary>
      public string[] ColumnNames { get; set; }

      public string TableName { get; set; }

      /// <summary>
      /// Joins a table's filters with AND after a leading WHERE, or returns empty when there are
      /// none. For a key orders holding id &gt; 5 and state = 1, Wheres("Orders") gives " WHERE id
      /// &gt; 5 AND state = 1". The lookup lowercases its argument, so keys match only if they are
      /// stored in lower case or the dictionary's comparer ignores case.
      /// </summary>
      public string Wheres(string table)
      {
         return
            WheresDictionary == null ||
            WheresDictionary.Count == 0 ||
            !WheresDictionary.ContainsKey(table.ToLowerInvariant())
               ? string.Empty
               : " WHERE " + String.Join(" AND ", WheresDictionary[table.ToLowerInvariant()].ToArray());
      }

      public virtual IDbTransaction BeginTransaction(IDbConnection connection)
      {
         return connection.BeginTransaction();
      }

      public virtual void CheckRowsAffectedBySingleRowInsert(int affected)
      {
         if (affected != 1)
         {
            throw new Exception("Expected to insert one row.");
         }
      }

      /// <summary>
      /// The base leaves the values untouched; overrides can replace the array through the ref.
      /// </summary>
      public virtual void CheckAndModifyRowsToBase64(ref object[] values)
      {
      }

      public virtual List<string> GetTargetColumnMapping(IList<string> columnNames)
      {
         return new List<string>(columnNames);
      }

      /// <summary>
      /// Returning true makes the insert run for this row; overrides can also swap the command.
      /// </summary>
      public virtual bool HandleDefaultValues(object[] values, ref IDbCommand insertCmd)
      {
         return true;
      }

      public virtual void CommitTransaction(IDbTransaction dbTransaction)
      {
         dbTransaction.Commit();
      }

      public virtual void DisposeTransaction(IDbTransaction dbTransaction)
      {
         dbTransaction.Dispose();
      }

      /// <summary>
      /// The base ignores the extra columns and lists only the common ones, comma-separated.
      /// </summary>
      public virtual ColumnList GetColumnListForInsertStatement(string[] commonColumns, string[] extraColumns)
      {
         var csvColumnNames = new StringBuilder();
         csvColumnNames.Append(String.Join(", ", commonColumns));
         return new ColumnList(commonColumns.ToList(), csvColumnNames.ToString());
      }

      public virtual ISet<string> GetColumnNameSet(string tableName, IDbConnection connection)
      {
         // Ignoring case lets source names match catalog names that differ only in case.
         return new HashSet<string>(GetColumnNames(connection, tableName), StringComparer.OrdinalIgnoreCase);
      }

      public virtual string GetInsertCommandText(string paramList, string tableName, string columnStringList)
      {
         return
            "insert into " + tableName
            + "(" + columnStringList + ")"
            + " values (" + paramList + ")";
      }

      public virtual bool CheckColumnNames(string[] colNames)
      {
         if (!colNames.Any())
         {
            return false;
         }
         return true;
      }

      public virtual void CopyOneDataTable(TabularDataReader reader, IProgress<DataMigration.TableRowProgress> progress, TabularDataWriter writer)
      {
         // The default per-table copy defers to DataMigration; an override changes how
         // CopyAllDataTables copies each table.
         DataMigration.CopyOneDataTable(reader, progress, writer);
      }

      public virtual IEnumerable<string> GetColumnNames(IDbConnection conn, string tableName)
      {
         var cmd = conn.CreateCommand();
         var query = GetColumnNameSelectCommandText(tableName);
         cmd.CommandText = query;

         var tableArg = cmd.CreateParameter();
         // The parameter name has no prefix; the query text refers to it as @tableName or
         // :tableName.
         tableArg.ParameterName = "tableName";
         tableArg.Value = tableName;
         cmd.Parameters.Add(tableArg);
         using (var reader = cmd.ExecuteReader())
         {
            // The names are read into a list before the using block closes the reader, so the
            // result stays valid after return.
            return ReadColumnNamesFromColumnNameSelect(reader);
         }
      }

      protected virtual string GetColumnNameSelectCommandText(string tableName)
      {
         // The given name is lowercased, so only catalog entries stored in lower case match.
         return "select column_name from information_schema.columns where table_name=LOWER(@tableName)";
      }

      protected virtual List<string> ReadColumnNamesFromColumnNameSelect(IDataReader reader)
      {
         var rowData = new List<string>();
         while (reader.Read())
         {
            rowData.Add(reader.GetString(0));
         }
         return rowData;
      }

      /// <summary>
      /// Starts empty for the base class; OracleQuirks replaces it with whatever it is given, null
      /// included.
      /// </summary>
      private Dictionary<string, List<string>> wheresDictionary =
         new Dictionary<string, List<string>>();
   }
}
