/*
 * Walks a fixed list of Oracle tables one at a time and streams their rows as object arrays
 * through the TabularDataReader interface. A caller calls MoveToTable, then MoveToFirstRow with
 * the wanted columns, then ReadRow until it returns null. TableName, GetColumnNames and
 * GetRowCount all read the current table index, so MoveToTable must succeed before any of them.
 * The DatabaseQuirks object supplies the column names and the row filter appended to each query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Selroto.Data.Management;

namespace Selroto.GH.Importer.Library
{
    class OracleReader : TabularDataReader
    {
        readonly OracleConnection connection;
        readonly DatabaseQuirks quirks;
        readonly string[] tableNames;
        OracleDataReader reader;
        OracleCommand selectCmd;
        /// <summary>
        /// -1 means no table is selected yet, so TableName throws an index error until MoveToTable
        /// first returns true.
        /// </summary>
        int tableIndex = -1;
        Importer importerRef;

        internal OracleReader(OracleConnection conn, IEnumerable<string> tableNames, DatabaseQuirks quirks, Importer refer)
        {
            this.connection = conn;
            this.quirks = quirks;
            this.tableNames = tableNames.ToArray();
            importerRef = refer;            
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
            var cmd = connection.CreateCommand();
            cmd.CommandText = "select count(*) from " + TableName + quirks.Wheres(TableName);
            var res = cmd.ExecuteScalar();
            // Oracle returns count(*) as a decimal, so it is unboxed before narrowing; counts
            // above int.MaxValue throw OverflowException.
            return Convert.ToInt32((Decimal)res);
        }

        public override void MoveToFirstRow(System.Collections.Generic.IList<string> columnNames)
        {
            ResetRows();

            selectCmd = connection.CreateCommand();
            var colNames = String.Join(", ", columnNames);
            // The always-false predicate returns no rows but still lets the reader report how many
            // columns the query yields.
            selectCmd.CommandText = "select " + colNames + " from " + this.TableName + " where 0 = 1";

            var schemaReader = selectCmd.ExecuteReader();
            IList<string> columns = new List<string>();
            // Rebuilds the column list from the first FieldCount requested names, keeping their
            // order.
            for (var i = 0; i < schemaReader.FieldCount; i++)
            {
                var column = columnNames[i];
                columns.Add(column);
            }
            colNames = String.Join(", ", columns);
            selectCmd.CommandText = "select " + colNames + " from " + this.TableName + quirks.Wheres(TableName);
            selectCmd.InitialLOBFetchSize = 1024000;

            reader = selectCmd.ExecuteReader();
        }

        public override bool MoveToTable()
        {
            if (tableIndex + 1 >= tableNames.Length)
            {
                return false;
            }
            tableIndex += 1;

            return true;
        }

        public override object[] ReadRow()
        {
            // A null return marks the end of the current table's rows.
            var rowAvail = reader.Read();
            if (!rowAvail) return null;

            var rv = new object[reader.FieldCount];
            for (var i = 0; i < reader.FieldCount; i++)
            {
                rv[i] = reader[i];
            }

            return rv;
        }

        private void ResetRows()
        {
            // Both fields are null before the first MoveToFirstRow, so Close does nothing then.
            if (reader != null) reader.Close();
            if (selectCmd != null) selectCmd.Dispose();
        }
    }
}
