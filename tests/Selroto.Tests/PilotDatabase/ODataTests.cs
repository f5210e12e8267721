/*
 * Tests the Pilot database boundary on its OData back end, alone and inside a verifying connection
 * that also runs each call against PostgreSQL. ODataConfig gives a configuration whose
 * odata_connect key makes DatabaseBoundaryFactory return an OData connection, and Root gives each
 * test a new service path, so no rows carry over between tests. Store writes one fixed set of rows
 * through any connection, and later assertions rely on the ids a fresh service hands out: concept
 * 1, template 10000, variant 2 for Red and data element 1. Some tests also write rows directly
 * with the OData client to set up collisions, missing rows or earlier creation details before
 * calling the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Selroto.Pilot.Database;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;
using Selroto.Tests.StompClient;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class ODataTests
  {
    /// <summary>
    /// The DATABASE keys of the OData service at root (a root of its own is a fresh service).
    /// </summary>
    public static TestConfiguration ODataConfig(string root)
    {
      // The User ID is what the back end records as the writing user, upper-cased, so rows show
      // TESTER.
      return new TestConfiguration { { "odata_connect", "Data Source=" + root + ";User ID=tester" } };
    }

    /// <summary>
    /// Stores, through the connection, a concept News, channel A, category Breaking, tag Sport,
    /// a scene-based template using script unit util (returned) with its Default variant and a variant
    /// Red (external id 500), and one data element First.
    /// </summary>
    public static int Store(IDatabaseConnection c)
    {
      // On a fresh service this first concept gets id 1, which the calls below pass as the
      // concept.
      var concept = c.SaveConcept("News", 1, -1, "-1", "Sky");
      c.AddCustomChannel("A");
      c.AddCategory("Breaking", 1);
      var tag = c.SaveTag("Sport");
      var scenes = ListTypes.Create<IControlSceneInfoList>();
      // The scene's XML gives element name 100 and layer main.
      scenes.Add(new ControlSceneInfo { SceneName = "Shows/Intro", TemplateXml = "<element name=\"100\"><entry name=\"viz\"><entry name=\"layer\">main</entry></entry></element>", BackgroundScene = "Bg" });
      var scripts = ListTypes.Create<IScriptUnitList>();
      scripts.Add(new ScriptUnit { Name = "util" });
      var actions = ListTypes.Create<IUpdateActionList>();
      actions.Add(new UpdateAction { Command = "take", Timeout = 5 });
      var template = new GeneratedTemplate
      {
        TemplateName = "Lower third", Project = "SCENE*Shows/", SceneName = "Intro", GUID = "G-1", Controls = PilotDb.Blob("abc"), Thumbnail = PilotDb.Blob("png"),
        TemplateXml = "<element><entry name=\"viz\"><entry name=\"load\">scene</entry></entry></element>", CustomLogic = "<entry name=\"logic\"/>"
      };
      // Returns the new template's id, 10000 on a fresh service.
      var id = c.SaveTemplateDesign(true, template, concept, scenes, scripts, new UpdateInfo { ScriptCode = "run()", RunMode = 2, Actions = actions }, tag);
      // The template already has its Default variant as 1, so Red gets index 2, which tests later
      // read with GetVariantDetails(id, 1, 2).
      var red = c.GetUniqueVariantIndex();
      // -9999 is the custom id value that Variants_StoreTheMarkersAsNull reads back unchanged.
      c.SaveNewVariant(new VariantInfo { Identity = { Identifier = red, Text = "Red" }, TemplateId = id, ConceptId = concept, Used = 1, SceneName = "Intro", ExternalId = 500, StopPoints = 2, CustomId = -9999, CategoryId = 1 });
      // The first element stored on a fresh service gets data number 1, which tests then load,
      // overwrite and delete.
      c.SaveElement(new DataElement
      {
        TemplateIdentifier = { Identifier = id }, ConceptIdentifier = concept, VariantIdentifier = red, Description = "First", VizCommands = "CMD", FormData = PilotDb.Blob("frm"), SavedDate = new DateTime(1899, 12, 30),
        Content = new OptionalString { HasValue = true, Value = "<element><entry name=\"data\"><entry name=\"text\">Hello</entry></entry></element>" }
      });
      return id;
    }

    [Fact]
    public void ODataBackEnd_ReadsWhatItsWritesStored()
    {
      using (var c = DatabaseBoundaryFactory.CreateConnection(ODataConfig(Root())))
      {
        // With only odata_connect set, the factory returns the OData connection itself.
        Assert.Equal("ODataConnection", c.GetType().Name);
        c.TestConnection();
        // Stores the script unit util that Store's template uses; its content x is read back
        // below.
        c.InsertScript("util", PilotDb.Blob("x"), PilotDb.Blob("h"));
        var id = Store(c);
        Assert.Equal(10000, id);
        Assert.Equal("News", c.GetConcepts(true, false)[0].Name);
        // "news" finds News, so the lookup ignores case.
        Assert.True(c.ConceptExists("news"));
        Assert.True(c.UpsertControlScene("<element><entry name=\"viz\"><entry name=\"layer\">main</entry></entry></element>", "Shows/Plain", "Bg") > 0);
        var templates = c.GetTemplateList(1, false);
        // The thumbnail blob holds 3 bytes, giving "Lower third/3".
        Assert.Equal("Lower third/3", templates[0].Identity.Text + "/" + templates[0].Thumbnail.Length);
        Assert.Equal("G-1", c.GetGeneratedTemplates(1, true)[0].GUID);
        // Reads back both the Default variant the template got and Red.
        Assert.Equal(new[] { "Default", "Red" }, PilotDb.All<VariantInfo>(c.GetVariantDetailsForTemplate(id, 1)).Select(v => v.Identity.Text).OrderBy(n => n));
        Assert.Equal(500, c.GetVariantDetails(id, 1, 2).ExternalId);
        Assert.Equal("First", c.GetDataList(id, 1, null, ElementFilter.OrderByDate, 0)[0].Description);
        bool more;
        // Page 0 with size 1 holds the one element, and more is false because nothing follows it.
        Assert.Equal(1, c.GetDataElementsPaged(1, id, DateTime.MinValue, DateTime.MaxValue, 0, 1, out more).Count);
        Assert.False(more);
        // TemplatesCount is 1 because the template was saved with tag Sport.
        Assert.Equal("Sport/1", c.GetTags()[0].Name + "/" + c.GetTags()[0].TemplatesCount);
        Assert.Equal("Breaking/1", c.GetCategoryList()[0].CategoryIdentity.Text + "/" + c.GetCategoryList()[0].ChannelIdentifier);
        Assert.Equal("A", c.GetChannelList()[0].Name);
        Assert.Equal("x", Encoding.ASCII.GetString(c.GetScripts("util")[0].Content.Bytes));
        Assert.Equal("run()", c.GetTemplateUpdateScriptInfo(id).ScriptCode);
        Assert.Equal("take", c.GetTemplateUpdateScriptCommands(id)[0].Command);
        var master = XElement.Parse(c.GetMasterTemplate(id));
        // Every ref in the master template points at one and the same path, and its last entry is
        // the custom logic.
        Assert.Equal(new[] { "/external/pilotdb/templates/1" }, master.Descendants("ref").Select(r => r.Value).Distinct());
        Assert.Equal("logic", (string)master.Elements("entry").Last().Attribute("name"));
        var element = XElement.Parse(c.GetDataElementXml(1));
        // The element's XML names its category as subcategory and its channel as viz_program.
        Assert.Equal("Breaking/A", (string)element.Attribute("subcategory") + "/" + (string)element.Attribute("viz_program"));

        var loaded = c.LoadDataElement(1);
        Assert.Equal("CMD", loaded.VizCommands);
        loaded.Description = "Changed";
        c.OverwriteElement(loaded);
        // With true, "CHANGED" finds the element described as "Changed", so the match ignores
        // case.
        Assert.Equal(1, c.FindDataElement("CHANGED", true).DataNumber);
        var playlist = c.SavePlaylist("Evening", "<p/>");
        c.OverwritePlaylist(playlist, "Night", "<q/>");
        Assert.Equal("Night <q/>", c.LoadPlaylist(playlist).Description + " " + c.LoadPlaylist(playlist).Content);
        c.AddSearchProvider("http://127.0.0.1/x", "Video", "mam", false);
        Assert.True(c.HasAssetSearchConfigFromSource("mam"));
        c.UpsertConfigParameter("a", "1");
        // The second upsert replaces the first value instead of adding a row.
        c.UpsertConfigParameter("a", "2");
        Assert.Equal("2", c.GetConfigParameterByName("a").Value);
        c.DeleteDataElement(1);
        // A data number of -1 marks an element that was not found.
        Assert.Equal(-1, c.LoadDataElement(1).DataNumber);
        Assert.Null(c.GetVizCommands(1));
        c.DeleteTag(1);
        // An identifier of -1 marks a template without a tag.
        Assert.Equal(-1, c.GetTagForTemplate(id).Identifier);
      }
    }

    [Fact]
    public void SaveTemplateDesign_RollsBackWhatItWroteWhenASaveFails()
    {
      var root = Root();
      // Writes a generated template with gid 10000 straight through the OData client, taking the
      // id the connection's first save would use.
      var service = new ODataServerLib.Views.Container(new Uri(root));
      service.AddToGeneratedTemplates(new ODataServerLib.Views.GeneratedTemplates { generated_templates = new ODataServerLib.Tables.GeneratedTemplates { gid = 10000, navn = "Taken" } });
      service.SaveChanges();
      using (var c = DatabaseBoundaryFactory.CreateConnection(ODataConfig(root)))
      {
        var template = new GeneratedTemplate { TemplateName = "Crawl", GUID = "G-2", Controls = PilotDb.Blob("ctl"), TemplateXml = "<element/>" };
        // The save runs into the taken id, throws with "rolled back" in its message, and undoes
        // its earlier writes.
        Assert.Contains("rolled back", Assert.Throws<Exception>(() => c.SaveTemplateDesign(true, template, 1, null, null, new UpdateInfo(), -1)).Message);
        // The row written earlier is left untouched, and no template name or control XML for 10000
        // remains from the failed save.
        Assert.Equal("Taken", c.GetGeneratedTemplate(10000).TemplateName);
        Assert.Null(c.GetTemplateNameById(10000));
        Assert.False(c.GetTemplateControlXml(10000).HasValue);
        // The next save skips the taken id and gets 10001.
        Assert.Equal(10001, c.SaveTemplateDesign(true, template, 1, null, null, new UpdateInfo(), -1));
      }
    }

    [Fact]
    public void SaveTemplateDesign_OverwriteKeepsTheCreationDateAndCreator()
    {
      var root = Root();
      using (var c = DatabaseBoundaryFactory.CreateConnection(ODataConfig(root)))
      {
        c.InsertScript("util", PilotDb.Blob("x"), PilotDb.Blob("h"));
        var id = Store(c);
        var service = new ODataServerLib.Views.Container(new Uri(root));
        var row = service.GeneratedTemplates.Where(q => q.generated_templates.gid == id).Single();
        // Back-dates the creation and sets a creator directly in the row, so the overwrite below
        // must keep them.
        row.generated_templates.created = new DateTime(2001, 2, 3);
        row.generated_templates.created_by = "ALICE";
        service.UpdateObject(row);
        service.SaveChanges();
        var template = c.GetGeneratedTemplate(id);
        template.Controls = PilotDb.Blob("ctl");
        // false overwrites the template read back, keeping its id.
        c.SaveTemplateDesign(false, template, 1, null, null, new UpdateInfo(), -1);
        var saved = c.GetGeneratedTemplate(id);
        // Created and CreatedBy keep the values set directly, while ModifiedBy is the connection's
        // upper-cased User ID.
        Assert.Equal("2001-02-03 ALICE TESTER", saved.Created.ToString("yyyy-MM-dd") + " " + saved.CreatedBy + " " + saved.ModifiedBy);
      }
    }

    [Fact]
    public void SaveTemplateUpdateScriptCommands_KeepsTheOldCommandsWhenAnInsertFails()
    {
      using (var c = DatabaseBoundaryFactory.CreateConnection(ODataConfig(Root())))
      {
        var actions = ListTypes.Create<IUpdateActionList>();
        actions.Add(new UpdateAction { Command = "take", Timeout = 5 });
        c.SaveTemplateUpdateScriptCommands(10000, actions);
        // FailingActions throws on its second item after the first insert, so the save is rolled
        // back.
        Assert.Contains("rolled back", Assert.Throws<Exception>(() => c.SaveTemplateUpdateScriptCommands(10000, new FailingActions())).Message);
        // Only the command saved before the failed call remains.
        Assert.Equal(new[] { "take" }, PilotDb.All<UpdateAction>(c.GetTemplateUpdateScriptCommands(10000)).Select(a => a.Command));
      }
    }

    /// <summary>Two commands whose second cannot be read, as a save that fails after its first insert.</summary>
    private sealed class FailingActions : IUpdateActionList
    {
      /// <summary>
      /// Says it holds two items, but reading index 1 throws, so a save stops after handling item
      /// 0.
      /// </summary>
      public int Count { get { return 2; } }
      public UpdateAction this[int index] { get { if (index > 0) throw new InvalidOperationException(); return new UpdateAction { Command = "cue", Timeout = 1 }; } }
      public void Add(UpdateAction item) { }
    }

    [Fact]
    public void DeleteDataElement_DeletesAnElementThatHasNoStopRow()
    {
      var root = Root();
      using (var c = DatabaseBoundaryFactory.CreateConnection(ODataConfig(root)))
      {
        c.InsertScript("util", PilotDb.Blob("x"), PilotDb.Blob("h"));
        Store(c);
        var service = new ODataServerLib.Views.Container(new Uri(root));
        // Deletes element 1's stop row directly, so the connection has to delete an element that
        // has none.
        service.DeleteObject(service.PlakatStops.Where(q => q.plakat_stops.dnr == 1).Single());
        service.SaveChanges();
        c.DeleteDataElement(1);
        Assert.Equal(-1, c.LoadDataElement(1).DataNumber);
      }
    }

    [Fact]
    public void Notifications_FollowTheBrokersChangelogMessagesAndItsDrop()
    {
      using (var broker = new StompBroker("Admin", "<password>"))
      {
        // Points odata_connect at the broker's port, which the listening connection uses for its
        // notifications.
        var listener = DatabaseBoundaryFactory.CreateListeningConnection(ODataConfig("http://127.0.0.1:" + broker.Port + "/pilot"));
        var events = new BlockingCollection<string>();
        listener.ChangeLogUpdated += (s, e) => events.Add("changelog");
        ((ODataConnection)listener).NotificationsDisconnected += (s, e) => events.Add("disconnected");
        listener.StartSubscribing();
        // Next returns each frame the client sent: a CONNECT, then a subscription to changelog.
        Assert.Equal("CONNECT", broker.Next());
        Assert.Equal("SUBSCRIBE changelog", broker.Next());
        // Only the message whose Changed header is changelog raises ChangeLogUpdated, so the first
        // event taken is changelog and the next one is the disconnect.
        broker.Send("MESSAGE", new Dictionary<string, string> { { "Changed", "template" } });
        broker.Send("MESSAGE", new Dictionary<string, string> { { "Changed", "changelog" } });
        string first, second;
        Assert.True(events.TryTake(out first, TimeSpan.FromSeconds(10)));
        // Dropping the broker's connection raises NotificationsDisconnected.
        broker.Drop();
        Assert.True(events.TryTake(out second, TimeSpan.FromSeconds(10)));
        Assert.Equal("changelog disconnected", first + " " + second);
      }
    }

    [Fact]
    public void GetSectionsAndSKeysForGroupsAndProgram_JoinsTheGrantsOnGroupAndProgram()
    {
      using (var c = DatabaseBoundaryFactory.CreateConnection(ODataConfig(Root())))
      {
        var groups = ListTypes.Create<IStringList>();
        groups.Add("PILOT_ADMINISTRATOR");
        // Each grant comes back as a section and key pair, joined here as section/key.
        var grants = PilotDb.All<StringPair>(c.GetSectionsAndSKeysForGroupsAndProgram(groups, "PilotNews")).Select(p => p.First + "/" + p.Second).ToList();
        Assert.Contains("MENU/FILE1", grants);
        // The administrators get no TOOLBAR section for PilotNews, and nothing at all for the
        // template wizard.
        Assert.DoesNotContain("TOOLBAR", grants.Select(g => g.Split('/')[0]));
        Assert.Equal(0, c.GetSectionsAndSKeysForGroupsAndProgram(groups, "PilotTemplateWizard").Count);
      }
    }

    [Fact]
    public void VerifyingConnection_OverPostgresqlAndODataAgrees()
    {
      using (var db = new PilotDb(false))
      {
        // Both back ends write the user as created_by: PostgreSQL its login, OData the User ID
        // upper-cased. One user TESTER makes the rows the same.
        db.Exec("do $$ begin if not exists (select from pg_roles where rolname = 'TESTER') then create role \"TESTER\" login superuser; end if; end $$");
        var config = ODataConfig(Root());
        // With both odata_connect and postgresql_connect set, the factory returns the
        // VerifyingConnection, logged in to PostgreSQL as TESTER.
        config.Add("postgresql_connect", new Npgsql.NpgsqlConnectionStringBuilder(db.ConnectString) { Username = "TESTER" }.ConnectionString);
        using (var c = DatabaseBoundaryFactory.CreateConnection(config))
        {
          Assert.Equal("VerifyingConnection", c.GetType().Name);
          // Each read and each write's read-back below compares the two back ends.
          var id = Store(c);
          c.GetConcepts(true, false);
          c.GetTemplateList(1, false);
          c.GetTemplateList(-1, false);
          c.GetGeneratedTemplates(1, true);
          c.GetGeneratedTemplates(-1, false);
          c.GetVariantDetailsForTemplate(id, 1);
          c.GetDataList(id, 1, null, ElementFilter.OrderByDate, 0);
          bool more;
          c.GetDataElementsPaged(1, id, DateTime.MinValue, DateTime.MaxValue, 0, 1, out more);
          c.GetTags();
          c.GetChannelList();
          c.GetScriptUnits();
          c.GetMasterTemplate(id);
          c.GetDataElementXml(1);
          int variantId;
          c.GetScenesForTLTemplateConcept(1, id, out variantId);
          c.GetAdditionalElementInfo(1);
          c.GetMSETemplateByExtId(500);
          var element = c.LoadDataElement(1);
          element.Description = "Changed";
          c.OverwriteElement(element);
          var red = c.GetVariantDetails(id, 1, 2);
          red.CustomId = 4;
          red.CategoryId = -1;
          c.SaveEditedVariant(red);
          c.UpdateCheckedVariant(id, 1, 2, false);
          c.GetVariantsForTemplateInConcept(id, 1, true);
          c.RenameTag(1, "Rain");
          c.AddCategory("Calm", -1);
          c.UpdateCategory(1, "Urgent", -2);
          c.AddCustomChannel("B");
          c.DeleteCustomChannel(2);
          var playlist = c.SavePlaylist("Evening", "<p/>");
          c.OverwritePlaylist(playlist, "Night", "<q/>");
          c.AddHostAuthentication("http://127.0.0.1/a", "u", null);
          c.UpdateHostAuthentication(1, "http://127.0.0.1/b", "v", "p");
          c.AddSearchProvider("http://127.0.0.1/x", "Video", "mam", true);
          c.UpdateSearchProviderFromSource("mam", "http://127.0.0.1/y");
          c.UpsertConfigParameter("a", "1");
          c.GetVcpParameters();
          c.SaveTemplate(id, 1, true, "SCENE*Shows/", "Bg2");
          c.CopyTemplateToConcept(id, 1, c.SaveConcept("Weather", 1, -1, "-1", "Sky"));
          c.DeletePlaylist(playlist);
          c.DeleteHostAuthentication(1);
          c.DeleteSearchProvider(1);
          c.DeleteConfigParameter("a");
          c.DeleteCategory(2);
          c.DeleteTag(1);
          c.DeleteVariant(id, 1, 2);
          c.DeleteDataElement(1);
          c.GetDataList(-1, -1, null, 0, 0);
          // Renaming the concept directly in PostgreSQL makes the two back ends disagree, so the
          // next read throws a VerifyingException.
          db.Exec("update konsept set navn = 'Nyheter' where kid = 1");
          Assert.Equal("VerifyingException", Assert.ThrowsAny<Exception>(() => c.GetConcepts(true, false)).GetType().Name);
        }
      }
    }

    private static string Root()
    {
      // A new GUID segment per call gives each test an empty service.
      return "http://127.0.0.1:9/pilot/" + Guid.NewGuid().ToString("N");
    }
  }
}
