/*
 * Runs the oracle_connect back end, class OracleSqlCon, against the seeded PilotDb. It checks that
 * reads return the seed rows and that writes read back. The connect string is a PostgreSQL one, so
 * every statement this back end sends must also run on PostgreSQL.
 */
using System.Linq;
using Selroto.Pilot.Database;
using Selroto.Pilot.Database.Entities;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class OracleTests
  {
    [Fact]
    public void OracleBackEnd_RunsItsPlainSqlReadsAndWrites()
    {
      using (var db = new PilotDb())
      using (var c = DatabaseBoundaryFactory.CreateConnection(new TestConfiguration { { "oracle_connect", db.ConnectString } }))
      {
        Assert.Equal("OracleSqlCon", c.GetType().Name);
        Assert.Equal(3, c.GetConcepts(true, false).Count);
        Assert.Equal("Lower third", c.GetTemplateList(1, false)[0].Identity.Text);
        Assert.Equal(500, c.GetVariantDetails(100, 1, 1).ExternalId);
        Assert.Equal("Sport", c.GetTags()[0].Name);
        Assert.Equal("A", c.GetChannelList()[0].Name);
        Assert.Equal("util", c.GetScriptUnits()[0].Name);
        Assert.Equal("1", c.GetConfigParameterByName("a").Value);
        Assert.Equal("First", c.LoadDataElement(1).Description);
        var list = c.GetDataList(100, 1, null, ElementFilter.OrderByDate, 0);
        // Ordering by date puts element 2, saved a day later, first.
        Assert.Equal(new[] { 2, 1 }, Enumerable.Range(0, list.Count).Select(i => list[i].DataNumber));
        c.AddCategory("Calm", -1);
        // The seed holds one category, Breaking, so the new one makes two.
        Assert.Equal(2, c.GetCategoryList().Count);
        c.UpsertConfigParameter("a", "2");
        Assert.Equal("2", c.GetConfigParameterByName("a").Value);
        c.InsertScript("more", PilotDb.Blob("1"), PilotDb.Blob("2"));
        Assert.Equal("1", System.Text.Encoding.ASCII.GetString(c.GetScripts("more")[0].Content.Bytes));
        // The seed sets seq_concept to 2 and seq_tag_id to 1, so the new concept gets 3 and the
        // new tag 2.
        Assert.Equal(3, c.SaveConcept("Weather", 1, -1, "-1", "Sky"));
        Assert.Equal(2, c.SaveTag("Rain"));
        var playlist = c.SavePlaylist("Evening", "<p/>");
        Assert.Equal("<p/>", c.LoadPlaylist(playlist).Content);
        // SaveElement returns the new data number, which is used to load the element back.
        var dnr = c.SaveElement(new DataElement { TemplateIdentifier = { Identifier = 100 }, ConceptIdentifier = 1, VariantIdentifier = 1, Description = "Fresh", VizCommands = "CMD" });
        Assert.Equal("Fresh/CMD", c.LoadDataElement(dnr).Description + "/" + c.LoadDataElement(dnr).VizCommands);
        c.DeleteDataElement(2);
        // A deleted element still loads, but with DataNumber -1 instead of null.
        Assert.Equal(-1, c.GetDataElement(2).DataNumber);
      }
    }
  }
}
