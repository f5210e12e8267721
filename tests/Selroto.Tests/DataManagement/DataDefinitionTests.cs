/*
 * Feeds SQL schema text into a DataDefinition through LoadDefinitions and checks the model it
 * builds: tables with their columns and constraints, sequences with their start and increment, and
 * constraints that arrive in a quoted ALTER TABLE statement. Each test builds a fresh
 * DataDefinition, loads one script and reads back Tables, TableNames, Sequences or Constraints.
 */
using System.Linq;
using Selroto.Data.Management;
using Xunit;

namespace Selroto.Tests.DataManagement
{
  public class DataDefinitionTests
  {
    [Fact]
    public void LoadDefinitionsTurnsTablesAndSequencesIntoTheModel()
    {
      // One script covers each clause the reader handles: a leading comment line, column defaults,
      // an inline named primary key, an unnamed foreign key, and a lowercase sequence ended by a
      // slash line.
      var definition = new DataDefinition();
      definition.LoadDefinitions(
        "-- Pilot schema\n" +
        "CREATE TABLE konsept (\n" +
        "  kid NUMBER(10) DEFAULT 0 NOT NULL,\n" +
        "  navn VARCHAR2(200) DEFAULT 'none',\n" +
        "  parent NUMBER(10),\n" +
        "  CONSTRAINT pk_konsept PRIMARY KEY (kid),\n" +
        "  FOREIGN KEY (parent) REFERENCES konsept (kid) ON DELETE CASCADE\n" +
        ");\n" +
        "create sequence seq_concept start with 5 increment by 2\n/\n");

      var table = Assert.Single(definition.Tables);
      Assert.Equal(new[] { "konsept" }, definition.TableNames);
      var columns = table.Columns.ToList();
      Assert.Equal(new[] { "kid", "navn", "parent" }, columns.Select(c => c.Name.Value));
      Assert.Equal(new[] { "NUMBER(10)", "VARCHAR2(200)", "NUMBER(10)" }, columns.Select(c => c.Type.Value));
      // Defaults keep their source text with quotes included, and a column without DEFAULT reads
      // as null.
      Assert.Equal(new[] { "0", "'none'", null }, columns.Select(c => c.DefaultExpression.Value));
      Assert.Equal(new[] { true, false, false }, columns.Select(c => c.NotNullConstraint.Value));
      // Only an explicit NOT NULL carries a TextSpan origin into the script, so the origin tells a
      // written value from a defaulted false.
      Assert.IsType<TextSpan>(columns[0].NotNullConstraint.Origin);
      Assert.IsNotType<TextSpan>(columns[1].NotNullConstraint.Origin);

      var keys = table.Constraints.ToList();
      // Constraints keep script order: the named primary key first, then the unnamed foreign key.
      Assert.Equal("pk_konsept", keys[0].KeyName);
      Assert.Equal("PRIMARY KEY", keys[0].KeyType.Trim());
      Assert.Equal(new[] { "kid" }, keys[0].KeyColumn);
      Assert.Equal("FOREIGN KEY", keys[1].KeyType.Trim());
      Assert.Equal(new[] { "parent" }, keys[1].KeyColumn);
      Assert.Equal("konsept", keys[1].ReferenceTable);
      Assert.Equal(new[] { "kid" }, keys[1].RefTableColumns);

      var sequence = Assert.Single(definition.Sequences);
      Assert.Equal("seq_concept", sequence.Name.Value);
      Assert.Equal(5, sequence.Start.Value);
      Assert.Equal(2, sequence.Increment.Value);
      // The parsed number keeps an origin whose text is the digits as written in the script.
      Assert.Equal("5", sequence.Start.Origin.ToString());
    }

    [Fact]
    public void SequenceOptionsAreReadInUpperCase()
    {
      var definition = new DataDefinition();
      // Upper-case keywords and names must give the same numbers as the lowercase script above.
      definition.LoadDefinitions("CREATE SEQUENCE SEQ_VARIANT START WITH 100 INCREMENT BY 10\n/\n");
      var sequence = Assert.Single(definition.Sequences);
      Assert.Equal(100, sequence.Start.Value);
      Assert.Equal(10, sequence.Increment.Value);
    }

    [Fact]
    public void OneLetterNamesAreRead()
    {
      var definition = new DataDefinition();
      // Single-letter table, column and sequence names must still be read, and so must a sequence
      // without INCREMENT BY.
      definition.LoadDefinitions("CREATE TABLE t (a NUMBER(10) NOT NULL, b VARCHAR2(20));\ncreate sequence s start with 3\n/\n");
      Assert.Equal(new[] { "t" }, definition.TableNames);
      Assert.Equal(new[] { "a", "b" }, Assert.Single(definition.Tables).Columns.Select(c => c.Name.Value));
      Assert.Equal("s", Assert.Single(definition.Sequences).Name.Value);
    }

    [Fact]
    public void QuotedAlterTableGivesConstraintsOfItsTable()
    {
      var definition = new DataDefinition();
      // The script holds only the quoted statement, so the constraint is filed under the altered
      // table's name and no table entry is made for it.
      definition.LoadDefinitions(
        "EXECUTE IMMEDIATE 'ALTER TABLE variant ADD CONSTRAINT fk_variant FOREIGN KEY (kid) REFERENCES konsept (kid)';\n");
      var constraint = Assert.Single(definition.Constraints);
      Assert.Equal("variant", constraint.TableName);
      Assert.Equal("fk_variant", constraint.KeyName);
      Assert.Equal("konsept", constraint.ReferenceTable);
      Assert.Empty(definition.Tables);
    }

    [Fact]
    public void CreateStatementsBeforeAQuotedAlterTableAreKept()
    {
      var definition = new DataDefinition();
      // A quoted ALTER TABLE after ordinary CREATE statements must not drop the table and sequence
      // read before it.
      definition.LoadDefinitions(
        "CREATE TABLE konsept (kid NUMBER(10));\n" +
        "CREATE SEQUENCE seq_concept START WITH 1 INCREMENT BY 1\n/\n" +
        "EXECUTE IMMEDIATE 'ALTER TABLE variant ADD CONSTRAINT fk_variant FOREIGN KEY (kid) REFERENCES konsept (kid)';\n");
      Assert.Equal(new[] { "konsept" }, definition.TableNames);
      Assert.Single(definition.Sequences);
      Assert.Equal("variant", Assert.Single(definition.Constraints).TableName);
    }
  }
}
