/*
 * Checks that GHSqlResult.op_Assign makes a copy whose rows, typed field values and column info
 * survive disposal of the source's fields.
 */
using System;
using Selroto.GH.Connection;
using Selroto.GH.SQL;
using Selroto.Tests.GHImporter;
using Xunit;

namespace Selroto.Tests.GHConnection
{
  public class GhSqlResultTests
  {
    [Fact]
    public void Assign_CopiesRowsFieldsAndColumnsThatOutliveTheSource()
    {
      using (var stores = new GhStores())
      {
        stores.GhExec("insert into elements (element_id, modified, gh_row_id) values (42, '1970-01-02', 'CC8E3A1B-2974-40C5-A89879E9AB11A0D7')");
        GHSqlResult source;
        using (var gh = new GhsqlConnection(stores.Gh, "test"))
        {
          gh.Open();
          var cmd = gh.CreateCommand();
          cmd.CommandText = "SELECT [elements].[element_id], [elements].[modified], [elements].[description] FROM [elements]";
          source = cmd.ExecuteGetResult();
        }

        // Every field of the source's first row is disposed after copying, which shows that the
        // copy holds its own values.
        var copy = new GHSqlResult().op_Assign(source);
        foreach (var field in source[0])
        {
          field.Dispose();
        }

        Assert.Equal(GHSqlFieldType.kGHSqlFieldBigint, copy[0][0].m_type);
        Assert.Equal(42L, (long)copy[0][0].GetBigint());
        // The date-only modified value reads back as midnight UTC.
        Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), (DateTime)copy[0][1].GetTime());
        Assert.True(copy[0][2].IsNull());
        // Field 0 returns the row id inserted into gh_row_id, and the column info keeps the table,
        // the name and a non-empty column id.
        Assert.Equal(new Guid("CC8E3A1B297440C5A89879E9AB11A0D7"), copy[0][0].GetRowID());
        Assert.Equal("elements.description", copy.GetInfo()[2].m_table + "." + copy.GetInfo()[2].m_name);
        Assert.NotEqual(Guid.Empty, copy.GetInfo()[2].m_columnId);
      }
    }
  }
}
