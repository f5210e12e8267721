// Stand-in for the parts of Oracle.ManagedDataAccess.Client that the GH importer (Selroto.GH.Importer.Library) reads with:
// OracleDataReader, OracleException, OracleConnectionStringBuilder, OracleCommand.ExecuteReader and
// InitialLOBFetchSize, and the Oracle objects it queries (DUAL, USER_TAB_COLUMNS,
// NLS_DATABASE_PARAMETERS), made as temporary views over PostgreSQL's catalogue when a connection
// opens. As Oracle does, the stand-in lets several readers stay open on one connection (each result
// is read in full first), returns integer results of ExecuteScalar as decimal (NUMBER), runs
// "seq.nextval" as nextval('seq') and reports a missing table as ORA-00942 and a missing sequence as
// ORA-02289.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed partial class OracleConnection
    {
        /// <summary>
        /// The views carry only three columns of USER_TAB_COLUMNS and the single NLS_CHARACTERSET
        /// row of NLS_DATABASE_PARAMETERS, far fewer than Oracle's dictionary views.
        /// </summary>
        private void CreateDictionaryViews()
        {
            using (var cmd = new NpgsqlCommand(
                "create temp view dual as select 'X'::varchar as dummy;" +
                "create temp view user_tab_columns as select upper(table_name) as table_name, upper(column_name) as column_name," +
                " ordinal_position as column_id from information_schema.columns where table_schema = current_schema();" +
                "create temp view nls_database_parameters as select 'NLS_CHARACTERSET'::varchar as parameter," +
                " case pg_encoding_to_char(encoding) when 'UTF8' then 'AL32UTF8' else pg_encoding_to_char(encoding) end::varchar as value" +
                " from pg_database where datname = current_database()", Inner))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }

    public sealed partial class OracleCommand
    {
        private static readonly Regex NextVal = new Regex(@"\b(\w+)\.nextval\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Never read: LOB columns are always fetched whole, whatever this is set to.
        /// </summary>
        public int InitialLOBFetchSize { get; set; }

        /// <summary>
        /// The result, read in full, so the connection is free for other commands while it is open.
        /// </summary>
        public new OracleDataReader ExecuteReader()
        {
            using (var cmd = ToNpgsql())
            {
                return Run(() =>
                {
                    var table = new DataTable();
                    using (var reader = cmd.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                    return new OracleDataReader(table.CreateDataReader());
                });
            }
        }

        private static object ToOracleNumber(object value)
        {
            return value is long || value is int || value is short ? (object)Convert.ToDecimal(value) : value;
        }

        private T Run<T>(Func<T> execute)
        {
            try
            {
                return execute();
            }
            catch (PostgresException e)
            {
                if (e.SqlState != "42P01")
                {
                    throw new OracleException(e.Message, e);
                }
                // Any missing relation in a text that contains ".nextval" is reported as
                // ORA-02289, even when the missing object is a table.
                throw new OracleException(CommandText.IndexOf(".nextval", StringComparison.OrdinalIgnoreCase) >= 0
                    ? "ORA-02289: sequence does not exist (" + e.MessageText + ")"
                    : "ORA-00942: table or view does not exist (" + e.MessageText + ")", e);
            }
        }
    }

    /// <summary>
    /// Has no Number property, unlike ODP.NET's OracleException; the ORA code, where there is one,
    /// appears only in the message.
    /// </summary>
    public sealed class OracleException : DbException
    {
        internal OracleException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The stand-in's connect strings are Npgsql ones; DataSource is host:port/database.
    /// </summary>
    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get
            {
                var npgsql = new NpgsqlConnectionStringBuilder(ConnectionString);
                return npgsql.Host + ":" + npgsql.Port + "/" + npgsql.Database;
            }
        }
    }

    /// <summary>
    /// A result read in full.
    /// </summary>
    public sealed class OracleDataReader : DbDataReader
    {
        private readonly DataTableReader inner;

        internal OracleDataReader(DataTableReader inner)
        {
            this.inner = inner;
        }

        public override object this[int ordinal] { get { return inner[ordinal]; } }
        public override object this[string name] { get { return inner[name]; } }
        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }

        public override void Close() { inner.Close(); }
        public override bool Read() { return inner.Read(); }
        public override bool NextResult() { return inner.NextResult(); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        /// <summary>
        /// Gives the .NET type name of the column from DataTableReader, not an Oracle type name as
        /// ODP.NET does.
        /// </summary>
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }
    }
}
