using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Selroto.Data.Management
{
    /// <summary>
    /// Source side of a table copy: move to a table, read its column names, then read rows.
    /// </summary>
    public abstract class TabularDataReader
    {
        public abstract string TableName { get; }

        public abstract void Close();
        public abstract IEnumerable<string> GetColumnNames();

        public abstract int GetRowCount();

        /// <summary>
        /// Discard all rows from the current input stream until
        /// after the first row containting any of the columns given
        /// in columnNames.
        /// </summary>
        /// <param name="columnNames"></param>
        public abstract void MoveToFirstRow(IList<string> columnNames);
        /// <summary>
        /// Returns false when no tables remain.
        /// </summary>
        public abstract bool MoveToTable();
        public abstract object[] ReadRow();

        /// <summary>
        /// The connection is passed on to the reader, which uses it.
        /// </summary>
        public static TabularDataReader CreateDatabaseReader(IDbConnection connection, IEnumerable<string> tableNames, DatabaseQuirks quirks)
        {
            return new DatabaseReader(connection, tableNames, quirks);
        }
    }
}
