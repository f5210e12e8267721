/*
 * An abstract base for writing table rows. Its factory returns a DataTableWriter, passing the
 * connection and quirks in the reverse order from its own parameters.
 */
using System.Collections.Generic;
using System.Data;

namespace Selroto.Data.Management
{
    public abstract class TabularDataWriter
    {
        public abstract void Close();
        public abstract void WriteEndTable();
        public abstract void WriteRow(object[] values);
        public abstract IList<string> WriteStartTable(string tableName, IEnumerable<string> availableColumns);

        public static TabularDataWriter CreateDatabaseWriter(DatabaseQuirks quirks, IDbConnection connection)
        {
            return new DataTableWriter(connection, quirks);
        }
    }
}
