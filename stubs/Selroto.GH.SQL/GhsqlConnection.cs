// Stand-in for the GH server's provider connection (Selroto.GH.SQL.GhsqlConnection): a session on
// the GH store, which the stand-in keeps in the PostgreSQL database that the connect string names
// (Host, Port, Database, UserName, Password). Opening an empty database sets the store up
// (GhStore.sql: the Pilot tables, the catalogue of GH ids, the server state); the catalogue is read
// on every Open.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Npgsql;

namespace Selroto.GH.SQL
{
  public class GhsqlConnection : DbConnection
  {
    internal readonly NpgsqlConnection Inner;
    internal readonly string SessionName;
    /// <summary>
    /// GH id -> { table } or { table, column }.
    /// </summary>
    internal readonly Dictionary<Guid, string[]> Catalog = new Dictionary<Guid, string[]>();
    /// <summary>
    /// "table" or "table.column" -> GH id.
    /// </summary>
    internal readonly Dictionary<string, Guid> Ids = new Dictionary<string, Guid>();
    private string connectionString;

    public GhsqlConnection(string connectionString, string sessionName)
    {
      this.connectionString = connectionString;
      SessionName = sessionName;
      var gh = new GhsqlConnectionStringBuilder(connectionString);
      Inner = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
      {
        Host = gh.Host, Port = gh.Port, Database = gh.Database, Username = gh.UserName, Password = gh.Password
      }.ConnectionString);
    }

    public override string ConnectionString
    {
      get { return connectionString; }
      set { connectionString = value; }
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
      get { return GetServerVersion().ToString(); }
    }

    public override ConnectionState State
    {
      get { return Inner.State; }
    }

    public override void ChangeDatabase(string databaseName)
    {
      Inner.ChangeDatabase(databaseName);
    }

    public override void Open()
    {
      Inner.Open();
      using (var cmd = new NpgsqlCommand("select to_regclass('gh_catalog') is null", Inner))
      {
        if ((bool)cmd.ExecuteScalar())
        {
          using (var script = new StreamReader(typeof(GhsqlConnection).Assembly.GetManifestResourceStream("Selroto.GH.SQL.GhStore.sql")))
          {
            cmd.CommandText = script.ReadToEnd();
          }
          cmd.ExecuteNonQuery();
        }
        cmd.CommandText = "select id, table_name, column_name from gh_catalog";
        Catalog.Clear();
        Ids.Clear();
        using (var reader = cmd.ExecuteReader())
        {
          while (reader.Read())
          {
            var entry = reader.IsDBNull(2) ? new[] { reader.GetString(1) } : new[] { reader.GetString(1), reader.GetString(2) };
            Catalog[reader.GetGuid(0)] = entry;
            Ids[string.Join(".", entry)] = reader.GetGuid(0);
          }
        }
      }
    }

    public override void Close()
    {
      Inner.Close();
    }

    public new GhsqlCommand CreateCommand()
    {
      return new GhsqlCommand { Connection = this };
    }

    /// <summary>
    /// The version of the GH server (the store's server state).
    /// </summary>
    public Version GetServerVersion()
    {
      using (var cmd = new NpgsqlCommand("select value from gh_server where key = 'version'", Inner))
      {
        return new Version((string)cmd.ExecuteScalar());
      }
    }

    /// <summary>
    /// GH ids come as {8-4-4-4-12}, {8-4-4-16} or bare, in either case.
    /// </summary>
    internal static Guid ParseId(string text)
    {
      return new Guid(text.Replace("{", "").Replace("}", "").Replace("-", "").Trim());
    }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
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
}
