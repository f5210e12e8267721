// Stand-in for the GH provider's data reader (Selroto.GH.SQL.GhsqlReader): a result read in full,
// row by row, plus a cursor over its column descriptions (GetNextColumn, GetInfoName).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Selroto.GH.SQL
{
  public class GhsqlReader : DbDataReader
  {
    private readonly GhsqlCommand.StoreResult result;
    private int row = -1;
    private int column = -1;
    private bool closed;

    internal GhsqlReader(GhsqlCommand.StoreResult result)
    {
      this.result = result;
    }

    /// <summary>
    /// Moves to the next column description; false after the last.
    /// </summary>
    public bool GetNextColumn()
    {
      return ++column < result.Names.Count;
    }

    /// <summary>
    /// The name of the current column description.
    /// </summary>
    public string GetInfoName()
    {
      return result.Names[column];
    }

    public override object this[int ordinal] { get { return GetValue(ordinal); } }
    public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
    public override int Depth { get { return 0; } }
    public override int FieldCount { get { return result.Names.Count; } }
    public override bool HasRows { get { return result.Rows.Count > 0; } }
    public override bool IsClosed { get { return closed; } }
    public override int RecordsAffected { get { return -1; } }

    public override void Close() { closed = true; }
    public override bool Read() { return ++row < result.Rows.Count; }
    public override bool NextResult() { return false; }
    public override DataTable GetSchemaTable() { throw new NotSupportedException(); }
    public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    public override string GetName(int ordinal) { return result.Names[ordinal]; }
    public override int GetOrdinal(string name) { return result.Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)); }
    public override Type GetFieldType(int ordinal) { return result.Types[ordinal]; }
    public override string GetDataTypeName(int ordinal) { return result.Types[ordinal].Name; }
    public override object GetValue(int ordinal) { return result.Rows[row][ordinal]; }
    public override bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
    public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
    public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
    public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
    public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
    public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
    public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
    public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
    public override Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
    public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
    public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
    public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
    public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }

    public override int GetValues(object[] values)
    {
      var count = Math.Min(values.Length, FieldCount);
      Array.Copy(result.Rows[row], values, count);
      return count;
    }

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
    {
      return Copy((byte[])GetValue(ordinal), dataOffset, buffer, bufferOffset, length);
    }

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
    {
      return Copy(GetString(ordinal).ToCharArray(), dataOffset, buffer, bufferOffset, length);
    }

    private static long Copy<T>(T[] data, long dataOffset, T[] buffer, int bufferOffset, int length)
    {
      if (buffer == null)
      {
        return data.Length;
      }
      var count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
      Array.Copy(data, dataOffset, buffer, bufferOffset, count);
      return count;
    }
  }
}
