/*
 * Reads rows from a fixed list of tables on one connection, one table at a time, taking column
 * lookup and row filters from DatabaseQuirks. The expected order is MoveToTable, then
 * GetColumnNames or GetRowCount, then MoveToFirstRow, then ReadRow until it returns null.
 * tableIndex starts at -1, so TableName fails until the first MoveToTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Selroto.Data.Management
{
   class DatabaseReader : TabularDataReader
   {
      private readonly IDbConnection connection;
      private readonly DatabaseQuirks quirks;
      private readonly string[] tableNames;

      private IDataReader reader;
      private IDbCommand selectCmd;
      private int tableIndex = -1;

      internal DatabaseReader(IDbConnection conn, IEnumerable<string> tableNames, DatabaseQuirks quirks)
      {
         connection = conn;
         this.quirks = quirks;
         this.tableNames = tableNames.ToArray();
      }

      public override string TableName
      {
         get { return tableNames[tableIndex]; }
      }

      public override void Close()
      {
         ResetRows();
      }

      public override IEnumerable<string> GetColumnNames()
      {
         return quirks.GetColumnNames(connection, TableName);
      }

      public override int GetRowCount()
      {
         var getRowCntCmd = connection.CreateCommand();
         // Applies the same filter as the row select, so the count matches the rows read.
         getRowCntCmd.CommandText = "select count(*) from " + TableName + this.quirks.Wheres(TableName);
         return Convert.ToInt32(getRowCntCmd.ExecuteScalar());
      }

      public override void MoveToFirstRow(IList<string> columnNames)
      {
         ResetRows();
         selectCmd = connection.CreateCommand();
         var columnsString = String.Join(", ", columnNames);
         // A query that can return no rows shows how many columns the select yields without
         // reading any data.
         selectCmd.CommandText = "select " + columnsString + " from " + TableName + " where 0 = 1";
         var firstRow = selectCmd.ExecuteReader();
         IList<string> dateConvertedColumnList = new List<string>();
         // The first FieldCount names are taken in order and are not changed.
         for (var i = 0; i < firstRow.FieldCount; i++ )
         {
            var columnName = columnNames[i];

            dateConvertedColumnList.Add(columnName);
         }
         firstRow.Close();
         var actualColumnsString = String.Join(", ", dateConvertedColumnList);
         // The real select adds the per-table filter, for example select id, name from orders
         // WHERE id > 5.
         selectCmd.CommandText = "select " + actualColumnsString + " from " + TableName + this.quirks.Wheres(TableName);
         reader = selectCmd.ExecuteReader();
      }
      
      public override bool MoveToTable()
      {
         // Returns false once the last table has been reached, and the index stays on that table.
         if (tableIndex + 1 >= tableNames.Length)
         {
            return false;
         }
         // The previous table's reader is closed before the next table is counted or read.
         ResetRows();
         ++tableIndex;
         return true;
      }

      public override object[] ReadRow()
      {
         // Returns null at the end of the rows; each row is a new array in select order.
         if (!reader.Read())
         {
            return null;
         }
         var values = new object[reader.FieldCount];
         for (var i = 0; i < reader.FieldCount; i++)
         {
            values[i] = reader[i];
         }
         return values;
      }

      private void ResetRows()
      {
         // Either may still be null before the first MoveToFirstRow.
         if (reader != null)
         {
            reader.Close();
         }
         if (selectCmd != null)
         {
            selectCmd.Dispose();
         }
      }
   }
}
