// Stand-in for Oracle.ManagedDataAccess.Client (ODP.NET): connection, command, parameters and
// change notification. The work is handed on to Npgsql: the connect string is an Npgsql one, the
// command text runs on PostgreSQL with ":name" bind variables turned into "@name", output
// parameters are filled from the first row of the result (Npgsql does this by name), and numbers
// come back in them as OracleDecimal. OracleDependency listens on the PostgreSQL channel
// "changelog_updated" that the schema's changelog trigger notifies.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Blob,
        Clob,
        Int32,
        Int64,
        TimeStamp,
        Varchar2
    }

    public sealed partial class OracleConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(connectionString);
        }

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public override string Database
        {
            get { return Inner.Database; }
        }

        public override string DataSource
        {
            get { return Inner.DataSource; }
        }

        public override string ServerVersion
        {
            get { return Inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return Inner.State; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public override void Close()
        {
            Inner.Close();
        }

        public override void Open()
        {
            Inner.Open();
            CreateDictionaryViews();
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // Returns the NpgsqlTransaction itself, where ODP.NET returns an OracleTransaction.
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Change notification settings of a command.
    /// </summary>
    public sealed class OracleNotificationRequest
    {
        /// <summary>
        /// Never read: the dependency goes on raising OnChange after the first notification,
        /// whereas ODP.NET drops the registration after one notification when this is true.
        /// </summary>
        public bool IsNotifiedOnce { get; set; }
    }

    public sealed partial class OracleCommand : DbCommand
    {
        private static readonly Regex BindVariable = new Regex(@"(?<![:\w]):(\w+)");
        private readonly OracleParameterCollection parameters = new OracleParameterCollection();
        private OracleConnection connection;

        public OracleCommand()
        {
            Notification = new OracleNotificationRequest();
            CommandType = CommandType.Text;
        }

        /// <summary>
        /// Never read: parameters are always bound by name, since ToNpgsql hands names to Npgsql,
        /// whereas ODP.NET binds by position while this is false, its default.
        /// </summary>
        public bool BindByName { get; set; }
        public OracleNotificationRequest Notification { get; private set; }
        internal OracleDependency Dependency { get; set; }

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored only and never handed to the Npgsql command, so it sets no time limit here,
        /// unlike ODP.NET.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OracleParameterCollection Parameters
        {
            get { return parameters; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (OracleConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing, where ODP.NET tries to cancel the running command.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Not wrapped in Run, so PostgreSQL errors come out as PostgresException rather than the
        /// OracleException that ODP.NET throws.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            using (var cmd = ToNpgsql())
            {
                var hasOutput = parameters.Items.Any(p => p.Direction != ParameterDirection.Input);
                int result;
                if (hasOutput)
                {
                    // Npgsql fills output parameters from the first row; ExecuteNonQuery does too.
                    result = cmd.ExecuteNonQuery();
                    CopyOutputs(cmd);
                }
                else
                {
                    result = cmd.ExecuteNonQuery();
                }
                if (Dependency != null)
                {
                    Dependency.Register(connection.ConnectionString);
                }
                return result;
            }
        }

        public override object ExecuteScalar()
        {
            using (var cmd = ToNpgsql())
            {
                return Run(() => ToOracleNumber(cmd.ExecuteScalar()));
            }
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        /// <summary>
        /// Through the base ExecuteReader this gives an NpgsqlDataReader rather than an
        /// OracleDataReader, and its errors are not turned into OracleException.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The Npgsql command is left to the reader's lifetime: closing the reader frees the
            // connection.
            return ToNpgsql().ExecuteReader(behavior);
        }

        private NpgsqlCommand ToNpgsql()
        {
            var cmd = new NpgsqlCommand(BindVariable.Replace(NextVal.Replace(ToPostgresDialect(CommandText), "nextval('$1')"), "@$1"), connection.Inner);
            foreach (var p in parameters.Items)
            {
                var np = new NpgsqlParameter(p.ParameterName.TrimStart(':', '@'), p.Value ?? DBNull.Value) { Direction = p.Direction };
                cmd.Parameters.Add(np);
            }
            return cmd;
        }

        private void CopyOutputs(NpgsqlCommand cmd)
        {
            foreach (var p in parameters.Items.Where(p => p.Direction != ParameterDirection.Input))
            {
                var value = cmd.Parameters[p.ParameterName.TrimStart(':', '@')].Value;
                // Other types come back as plain .NET values, where ODP.NET by default gives its
                // own types such as OracleString.
                p.Value = p.OracleDbType == OracleDbType.Int32 || p.OracleDbType == OracleDbType.Int64
                    ? (value == null || value == DBNull.Value ? OracleDecimal.Null : new OracleDecimal(Convert.ToDecimal(value)))
                    : value;
            }
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter()
        {
            Direction = ParameterDirection.Input;
            SourceColumn = string.Empty;
        }

        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction) : this()
        {
            ParameterName = parameterName;
            OracleDbType = type;
            Direction = direction;
        }

        public OracleDbType OracleDbType { get; set; }
        /// <summary>
        /// Kept apart from OracleDbType, whereas ODP.NET derives each from the other when one is
        /// set.
        /// </summary>
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        internal readonly System.Collections.Generic.List<OracleParameter> Items = new System.Collections.Generic.List<OracleParameter>();

        public override int Count
        {
            get { return Items.Count; }
        }

        public override object SyncRoot
        {
            get { return Items; }
        }

        public OracleParameter Add(OracleParameter parameter)
        {
            Items.Add(parameter);
            return parameter;
        }

        public override int Add(object value)
        {
            Items.Add((OracleParameter)value);
            return Items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var v in values)
            {
                Add(v);
            }
        }

        public override void Clear()
        {
            Items.Clear();
        }

        public override bool Contains(object value)
        {
            return Items.Contains(value as OracleParameter);
        }

        public override bool Contains(string value)
        {
            return IndexOf(value) >= 0;
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)Items).CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public override int IndexOf(object value)
        {
            return Items.IndexOf(value as OracleParameter);
        }

        public override int IndexOf(string parameterName)
        {
            return Items.FindIndex(p => p.ParameterName.TrimStart(':', '@') == parameterName.TrimStart(':', '@'));
        }

        public override void Insert(int index, object value)
        {
            Items.Insert(index, (OracleParameter)value);
        }

        public override void Remove(object value)
        {
            Items.Remove(value as OracleParameter);
        }

        public override void RemoveAt(int index)
        {
            Items.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName)
        {
            RemoveAt(IndexOf(parameterName));
        }

        protected override DbParameter GetParameter(int index)
        {
            return Items[index];
        }

        protected override DbParameter GetParameter(string parameterName)
        {
            return Items[IndexOf(parameterName)];
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            Items[index] = (OracleParameter)value;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            Items[IndexOf(parameterName)] = (OracleParameter)value;
        }
    }

    public sealed class OracleNotificationEventArgs : EventArgs
    {
    }

    public delegate void OnChangeEventHandler(object sender, OracleNotificationEventArgs eventArgs);

    /// <summary>
    /// Registered when its command runs; from then on every notification on the PostgreSQL
    /// channel "changelog_updated" raises OnChange, from a listening thread of its own.
    /// </summary>
    public sealed class OracleDependency
    {
        private Thread listener;

        public OracleDependency(OracleCommand command)
        {
            command.Dependency = this;
        }

        public event OnChangeEventHandler OnChange;

        internal void Register(string connectionString)
        {
            if (listener != null)
            {
                return;
            }
            listener = new Thread(() =>
            {
                using (var conn = new NpgsqlConnection(connectionString))
                {
                    conn.Open();
                    // Any notification on the channel raises OnChange, not only a change to the
                    // command's result as with an ODP.NET registration.
                    conn.Notification += (s, e) =>
                    {
                        var handler = OnChange;
                        if (handler != null)
                        {
                            handler(this, new OracleNotificationEventArgs());
                        }
                    };
                    using (var cmd = new NpgsqlCommand("LISTEN changelog_updated", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    while (true)
                    {
                        conn.Wait();
                    }
                }
            }) { IsBackground = true, Name = "OracleDependency" };
            listener.Start();
        }
    }
}
