// Stand-in for the GH provider's command (Selroto.GH.SQL.GhsqlCommand). The GH SQL (bracketed
// identifiers, INSERT [cols] INTO [t], COUNT (select), #yyyyMMddHHmmss#, SYSDATETIME, [seq].NEXTVAL,
// HQL_DATALEN) is translated for PostgreSQL and run on the store; the HQL commands (row ids of a
// table, GET/SET of a field of a row, DEL, REP, HQL_BULK, notifications) and the PLT lock commands
// act on the store's rows, its catalogue and its server state. Results are read in full and handed
// over as GH rows (Selroto.GH.Connection's GHSqlRow of GHSqlField, made from native fields) or as text. A PostgreSQL
// error becomes a GhsqlException holding the text that was sent.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using Selroto.GH.Connection;
using Selroto.GH.Connection.Native;

namespace Selroto.GH.SQL
{
  public class GhsqlCommand : DbCommand
  {
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1);
    private readonly NpgsqlCommand parameterHolder = new NpgsqlCommand();
    private GhsqlConnection connection;

    public override string CommandText { get; set; }
    public override int CommandTimeout { get; set; }
    public override CommandType CommandType { get; set; }
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }

    protected override DbConnection DbConnection
    {
      get { return connection; }
      set { connection = (GhsqlConnection)value; }
    }

    protected override DbParameterCollection DbParameterCollection
    {
      get { return parameterHolder.Parameters; }
    }

    protected override DbTransaction DbTransaction { get; set; }

    public override void Cancel()
    {
    }

    /// <summary>
    /// The store prepares each statement when it runs.
    /// </summary>
    public override void Prepare()
    {
    }

    public override int ExecuteNonQuery()
    {
      var text = CommandText.Trim();
      if (!text.StartsWith("HQL_BULK ", StringComparison.OrdinalIgnoreCase))
      {
        return Run(text);
      }
      // The commands of a bulk run in one transaction.
      using (var transaction = connection.Inner.BeginTransaction())
      {
        var count = Regex.Split(text.Substring(9), @"\s+HQL_BULK_NEXT\s+").Sum(part => Run(part));
        transaction.Commit();
        return count;
      }
    }

    /// <summary>
    /// The first row of the result as a GHSqlRow, or null.
    /// </summary>
    public override object ExecuteScalar()
    {
      var result = Query(CommandText);
      return result.Rows.Count == 0 ? null : ToRow(result, 0);
    }

    /// <summary>
    /// The GH row ids of the result rows (of the first table after FROM).
    /// </summary>
    public List<Guid> ExecuteGetRowIds()
    {
      return Query(CommandText).RowIds;
    }

    public unsafe GHSqlResult ExecuteGetResult()
    {
      var result = Query(CommandText);
      var ghResult = new GHSqlResult();
      for (var i = 0; i < result.Rows.Count; i++)
      {
        ghResult.Add(ToRow(result, i));
      }
      for (var i = 0; i < result.Names.Count; i++)
      {
        var column = NativeFunctions.NewColumnInfo(ColumnId(result, i), Id(result.Tables[i]), (int)FieldType(result.Types[i]), result.Tables[i], result.Names[i]);
        try
        {
          ghResult.GetInfo().Add(new GHSqlColumnInfo(column));
        }
        finally
        {
          NativeFunctions.FreeColumnInfo(column);
        }
      }
      ghResult.GetInfo().m_valid = true;
      return ghResult;
    }

    /// <summary>
    /// Each row as (row id, column id) -> the value as text.
    /// </summary>
    public List<List<KeyValuePair<Tuple<Guid, Guid>, string>>> ExecuteWithRowId()
    {
      var result = Query(CommandText);
      return result.Rows.Select((values, row) => values.Select((value, i) => new KeyValuePair<Tuple<Guid, Guid>, string>(
        Tuple.Create(result.RowIds[row], ColumnId(result, i)), Text(value))).ToList()).ToList();
    }

    /// <summary>
    /// Each row as the values as text.
    /// </summary>
    public List<List<string>> Execute()
    {
      return Query(CommandText).Rows.Select(values => values.Select(Text).ToList()).ToList();
    }

    protected override DbParameter CreateDbParameter()
    {
      return new NpgsqlParameter();
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      return new GhsqlReader(Query(CommandText));
    }

    /// <summary>
    /// GH SQL -> PostgreSQL. withRowId adds the GH row id of the first table after FROM to a SELECT
    /// as its last column (DISTINCT becomes DISTINCT ON the selected columns, so it still holds).
    /// </summary>
    internal static string Translate(string gh, bool withRowId)
    {
      var literals = new List<string>();
      var sql = Regex.Replace(gh.Trim(), @"'(?:[^']|'')*'", m =>
      {
        literals.Add(m.Value);
        return "\u0001" + (literals.Count - 1) + "\u0001";
      });
      sql = Regex.Replace(sql, @"\[([^\]]*)\]", m => "\"" + m.Groups[1].Value.Trim().ToLowerInvariant() + "\"");
      sql = Regex.Replace(sql, @"#(\d{14})#", m => "TIMESTAMP '" + DateTime.ParseExact(m.Groups[1].Value, "yyyyMMddHHmmss",
        CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'");
      sql = Regex.Replace(sql, @"""([^""]+)""\.NEXTVAL\b", "gh_nextval('$1')", Options);
      sql = Regex.Replace(sql, @"\b(SYSDATETIME|CURRENT_TIMESTAMP)\b", "LOCALTIMESTAMP", Options);
      sql = Regex.Replace(sql, @"\bHQL_DATALEN\b", "octet_length", Options);
      sql = Regex.Replace(sql, @"^INSERT\s+(?!INTO\b)(.*?)\s+INTO\s+(""[^""]+"")", "INSERT INTO $2 ($1)", Options);
      var count = Regex.Match(sql, @"^COUNT\s*\((.*)\)\s*;?$", Options);
      if (count.Success)
      {
        sql = "SELECT count(*) FROM (" + count.Groups[1].Value + ") gh_count";
      }
      else if (withRowId)
      {
        sql = Regex.Replace(sql, @"^SELECT\s+(DISTINCT\s+)?(.*?)\s+FROM\s+(""[^""]+"")", m => "SELECT "
          + (m.Groups[1].Success ? "DISTINCT ON (" + m.Groups[2].Value + ") " : "") + m.Groups[2].Value
          + ", " + m.Groups[3].Value + ".gh_row_id FROM " + m.Groups[3].Value, Options);
      }
      return Regex.Replace(sql, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
    }

    private int Run(string text)
    {
      Match m;
      if ((m = Hql(text, @"^HQL\s+DEL\s+(\S+)$")).Success)
      {
        return Execute("select gh_del(@p0)", cmd => Convert.ToInt32(cmd.ExecuteScalar()), GhsqlConnection.ParseId(m.Groups[1].Value));
      }
      if ((m = Hql(text, @"^HQL\s+SET\s+(\S+?)\.(\{[^}]*\})\s*=\s*(.*)$")).Success)
      {
        var column = Entry(m.Groups[1].Value);
        return Execute("update \"" + column[0] + "\" set \"" + column[1] + "\" = " + Translate(m.Groups[3].Value, false)
          + " where gh_row_id = @p0", cmd => cmd.ExecuteNonQuery(), GhsqlConnection.ParseId(m.Groups[2].Value));
      }
      if ((m = Hql(text, @"^HQL\s+REP\s+.*?,\s*(\{[^}]*\})\s*\$\s*(.*)$")).Success)
      {
        // Inserts the row, then gives it the row id asked for.
        var insert = Translate(m.Groups[2].Value, false).TrimEnd(';', ' ');
        var table = Regex.Match(insert, @"^INSERT\s+INTO\s+(""[^""]+"")", Options).Groups[1].Value;
        var newId = Execute(insert + " returning gh_row_id", cmd => cmd.ExecuteScalar());
        return Execute("update " + table + " set gh_row_id = @p0 where gh_row_id = @p1", cmd => cmd.ExecuteNonQuery(),
          GhsqlConnection.ParseId(m.Groups[1].Value), newId);
      }
      if ((m = Hql(text, @"^HQL\s+(STOP|RUN)\s+ALL\s+MY\s+NOTIFICATIONS$")).Success)
      {
        return SetServerState("notifications", m.Groups[1].Value.ToUpperInvariant() == "RUN" ? "running" : "stopped");
      }
      if ((m = Hql(text, @"^(UN)?LOCK\s+PLT\s+DATABASE$")).Success)
      {
        return SetServerState("plt_lock", m.Groups[1].Success ? null : connection.SessionName);
      }
      if (Hql(text, @"^GET\s+PLT\s+DATABASE\s+LOCK$").Success)
      {
        var owner = Execute("select value from gh_server where key = 'plt_lock'", cmd => cmd.ExecuteScalar());
        if (owner != DBNull.Value)
        {
          throw new GhsqlException("The pilot database is locked by session '" + owner + "' [0,30106]", null);
        }
        return 0;
      }
      if (text.StartsWith("HQL ", StringComparison.OrdinalIgnoreCase))
      {
        return Query(text).Rows.Count;
      }
      return Execute(Translate(text, false), cmd => cmd.ExecuteNonQuery());
    }

    private StoreResult Query(string text)
    {
      Match m;
      if ((m = Hql(text.Trim(), @"^HQL\s+GET\s+ALL\s+TABLE\s+ROW\s+CHECKSUMS\s+(.+)$")).Success)
      {
        return Execute("select gh_row_id from \"" + Entry(m.Groups[1].Value)[0] + "\"", Read);
      }
      if ((m = Hql(text.Trim(), @"^HQL\s+GET\s+(\S+?)\.(\{[^}]*\})$")).Success)
      {
        var column = Entry(m.Groups[1].Value);
        return Execute("select \"" + column[1] + "\", gh_row_id from \"" + column[0] + "\" where gh_row_id = @p0", Read,
          GhsqlConnection.ParseId(m.Groups[2].Value));
      }
      return Execute(Translate(text, true), Read);
    }

    private static Match Hql(string text, string pattern)
    {
      return Regex.Match(text.Trim().TrimEnd(';').Trim(), pattern, Options);
    }

    private string[] Entry(string id)
    {
      string[] entry;
      if (!connection.Catalog.TryGetValue(GhsqlConnection.ParseId(id), out entry))
      {
        throw new GhsqlException("Unknown GH id " + id, null);
      }
      return entry;
    }

    private int SetServerState(string key, string value)
    {
      return Execute("update gh_server set value = @p0 where key = @p1", cmd => cmd.ExecuteNonQuery(), (object)value ?? DBNull.Value, key);
    }

    /// <summary>
    /// Runs sql on the store. Its @name parameters (this command's, and @p0, @p1 ... for values)
    /// are sent as $1, $2 ..., so the text sent is the text a server error position refers to.
    /// </summary>
    private T Execute<T>(string sql, Func<NpgsqlCommand, T> run, params object[] values)
    {
      using (var cmd = new NpgsqlCommand { Connection = connection.Inner })
      {
        cmd.CommandText = Regex.Replace(sql, @"@(\w+)", m =>
        {
          var name = m.Groups[1].Value;
          var own = parameterHolder.Parameters.Cast<NpgsqlParameter>().FirstOrDefault(p => p.ParameterName.TrimStart('@') == name);
          var index = name.StartsWith("p") ? name.Substring(1) : "";
          if (own == null && !(index.Length > 0 && index.All(char.IsDigit) && int.Parse(index) < values.Length))
          {
            return m.Value;
          }
          cmd.Parameters.Add(new NpgsqlParameter { Value = own != null ? own.Value ?? DBNull.Value : values[int.Parse(index)] });
          return "$" + cmd.Parameters.Count;
        });
        try
        {
          return run(cmd);
        }
        catch (PostgresException e)
        {
          throw new GhsqlException(e.Message, new GhsqlError
          {
            Severity = e.Severity, Code = e.SqlState, Message = e.MessageText,
            Position = e.Position > 0 ? e.Position.ToString(CultureInfo.InvariantCulture) : "",
            ErrorSql = cmd.CommandText, File = e.File, Line = e.Line, Routine = e.Routine
          });
        }
      }
    }

    /// <summary>
    /// Reads the result in full. Columns named gh_row_id are hidden; the last of them gives the
    /// row ids.
    /// </summary>
    private static StoreResult Read(NpgsqlCommand cmd)
    {
      var result = new StoreResult();
      var select = Regex.Match(cmd.CommandText, @"^SELECT\s+(.*?)\s+FROM\s+""([^""]+)""", Options);
      using (var reader = cmd.ExecuteReader())
      {
        var rowIdColumn = -1;
        var columns = new List<int>();
        for (var i = 0; i < reader.FieldCount; i++)
        {
          if (reader.GetName(i) == "gh_row_id")
          {
            rowIdColumn = i;
            continue;
          }
          columns.Add(i);
          result.Names.Add(reader.GetName(i));
          result.Types.Add(reader.GetFieldType(i));
          var qualified = Regex.Match(select.Groups[1].Value, @"""([^""]+)""\.""" + Regex.Escape(reader.GetName(i)) + @"""");
          result.Tables.Add(qualified.Success ? qualified.Groups[1].Value : select.Groups[2].Value);
        }
        while (reader.Read())
        {
          var values = new object[reader.FieldCount];
          reader.GetValues(values);
          result.Rows.Add(columns.Select(i => values[i]).ToArray());
          result.RowIds.Add(rowIdColumn < 0 || values[rowIdColumn] is DBNull ? Guid.Empty : (Guid)values[rowIdColumn]);
        }
      }
      return result;
    }

    private unsafe GHSqlRow ToRow(StoreResult result, int index)
    {
      var row = new GHSqlRow();
      foreach (var value in result.Rows[index])
      {
        var field = NativeFunctions.NewField((int)(value is DBNull ? GHSqlFieldType.GH_SQL_VOID : FieldType(value.GetType())),
          FieldValue(value), result.RowIds[index]);
        try
        {
          row.Add(new GHSqlField(field));
        }
        finally
        {
          NativeFunctions.FreeField(field);
        }
      }
      return row;
    }

    private Guid Id(string name)
    {
      Guid id;
      return connection.Ids.TryGetValue(name, out id) ? id : Guid.Empty;
    }

    private Guid ColumnId(StoreResult result, int column)
    {
      return Id(result.Tables[column] + "." + result.Names[column]);
    }

    private static GHSqlFieldType FieldType(Type type)
    {
      if (type == typeof(long)) return GHSqlFieldType.GH_SQL_BIGINT;
      if (type == typeof(int)) return GHSqlFieldType.GH_SQL_LONG;
      if (type == typeof(short) || type == typeof(bool)) return GHSqlFieldType.GH_SQL_SHORT;
      if (type == typeof(DateTime)) return GHSqlFieldType.GH_SQL_TIME;
      if (type == typeof(Guid)) return GHSqlFieldType.GH_SQL_UUID;
      if (type == typeof(float)) return GHSqlFieldType.GH_SQL_FLOAT;
      if (type == typeof(double) || type == typeof(decimal)) return GHSqlFieldType.GH_SQL_DOUBLE;
      if (type == typeof(byte[])) return GHSqlFieldType.GH_SQL_FILE;
      return GHSqlFieldType.GH_SQL_TEXT;
    }

    /// <summary>
    /// The native form of a value: times as 32-bit seconds since 1970, text as NUL-terminated UTF-8.
    /// </summary>
    private static byte[] FieldValue(object value)
    {
      if (value is DBNull) return null;
      if (value is long) return BitConverter.GetBytes((long)value);
      if (value is int) return BitConverter.GetBytes((int)value);
      if (value is short) return BitConverter.GetBytes((short)value);
      if (value is bool) return BitConverter.GetBytes((short)((bool)value ? 1 : 0));
      if (value is DateTime) return BitConverter.GetBytes((int)((DateTime)value - Epoch).TotalSeconds);
      if (value is Guid) return ((Guid)value).ToByteArray();
      if (value is float) return BitConverter.GetBytes((float)value);
      if (value is double || value is decimal) return BitConverter.GetBytes(Convert.ToDouble(value));
      if (value is byte[]) return (byte[])value;
      return Encoding.UTF8.GetBytes(Text(value) + "\0");
    }

    private static string Text(object value)
    {
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A result read in full: the visible columns, their values and the GH row id of each row.
    /// </summary>
    internal sealed class StoreResult
    {
      public readonly List<string> Names = new List<string>();
      public readonly List<Type> Types = new List<Type>();
      public readonly List<string> Tables = new List<string>();
      public readonly List<object[]> Rows = new List<object[]>();
      public readonly List<Guid> RowIds = new List<Guid>();
    }
  }
}
