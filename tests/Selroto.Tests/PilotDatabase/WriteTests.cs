/*
 * Checks the PostgreSQL connection's write methods by writing through the connection and reading
 * back either through it or with raw SQL on PilotDb. Each test opens a PilotDb and a connection on
 * it and relies on rows the database starts with, such as template 100 in concept 1 with variant
 * 1, tag 1 named Sport and category Breaking on channel 1. The assertions show how the connection
 * stores values with special meaning: a missing element, variant, tag or playlist reads back with
 * id -1, null content or form data is stored as NULL, and -1 or -2 for a channel or category
 * carries a special meaning.
 */
using System;
using System.Linq;
using System.Text;
using Selroto.Pilot.Database;
using Selroto.Pilot.Database.Entities;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class WriteTests
  {
    /// <summary>
    /// Holds a data entry and an active_layers line main=100, which are stored in different
    /// columns.
    /// </summary>
    private const string Content = "<element><entry name=\"data\"><entry name=\"text\">Hello</entry></entry>"
      + "<entry name=\"active_layers\">main=100\n</entry></element>";

    [Fact]
    public void SaveElement_ThenOverwrite_StoresContentCommandsAndNulls()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        var element = NewElement("Fresh");
        var dnr = c.SaveElement(element);
        var loaded = c.LoadDataElement(dnr);
        Assert.Equal("Fresh", loaded.Description);
        Assert.Equal("CMD", loaded.VizCommands);
        // content_data keeps only the data entry, indented and using Environment.NewLine for line
        // breaks.
        Assert.Equal("<entry name=\"data\">\n  <entry name=\"text\">Hello</entry>\n</entry>".Replace("\n", Environment.NewLine),
          db.Scalar("select content_data from plakat_data where dnr = " + dnr));
        // The active_layers line main=100 turns into an entry main holding 100 in
        // default_alternatives.
        Assert.Contains("<entry name=\"main\">100</entry>", (string)db.Scalar("select default_alternatives from plakat_data where dnr = " + dnr));
        // The form data blob "frm" is 3 bytes.
        Assert.Equal(3, c.LoadFormData(dnr).Length);
        // Null stops, content and form data are stored as NULL.
        element.DataNumber = dnr;
        element.Description = "Changed";
        // An OptionalString without a value stands for no content and is stored as NULL.
        element.Content = new OptionalString();
        element.FormData = null;
        c.OverwriteElement(element);
        Assert.Equal("Changed", c.GetDataElement(dnr).Description);
        Assert.False(c.GetDataElement(dnr).Content.HasValue);
        Assert.Null(c.LoadFormData(dnr));
        Assert.Equal(DBNull.Value, db.Scalar("select data from plakat_stops where dnr = " + dnr));
        // With true the lookup ignores case, and with false "changed" finds nothing.
        Assert.Equal(dnr, c.FindDataElement("CHANGED", true).DataNumber);
        Assert.Equal(-1, c.FindDataElement("changed", false).DataNumber);
        // ElementExists leaves out the element whose number is passed, so 0 finds it while its own
        // dnr does not.
        Assert.True(c.ElementExists("CHANGED", 0));
        Assert.False(c.ElementExists("CHANGED", dnr));
        c.DeleteDataElement(dnr);
        Assert.Equal(-1, c.GetDataElement(dnr).DataNumber);
        // count(*) comes back as a long, hence 0L; the element's command rows go with it.
        Assert.Equal(0L, db.Scalar("select count(*) from plakat_data_cmd where dnr = " + dnr));
      }
    }

    [Fact]
    public void SaveTemplateDesign_CreatesTheTemplateInTheConceptWithItsScenesScriptsAndTag()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        var template = new GeneratedTemplate { TemplateName = "Crawl", Project = "SCENE*Crawls", SceneName = "Crawl", GUID = "G-1", Controls = PilotDb.Blob("ctl"), TemplateXml = "<element/>" };
        var scenes = ListTypes.Create<IControlSceneInfoList>();
        scenes.Add(new ControlSceneInfo { SceneName = "Crawls/Crawl", TemplateXml = "<element name=\"5\"><entry name=\"viz\"><entry name=\"layer\">front</entry></entry></element>", BackgroundScene = "Bg" });
        var scripts = ListTypes.Create<IScriptUnitList>();
        scripts.Add(new ScriptUnit { Name = "util" });
        var actions = ListTypes.Create<IUpdateActionList>();
        actions.Add(new UpdateAction { Command = "take", Timeout = 5 });
        // Tag 1 is Sport, as GetTagForTemplate shows below.
        var id = c.SaveTemplateDesign(true, template, 1, scenes, scripts, new UpdateInfo { ScriptCode = "run()", RunMode = 2, Actions = actions }, 1);
        Assert.True(id >= 10000);
        Assert.Equal("Crawl", c.GetTemplateNameById(id));
        Assert.True(c.IsTemplateInConcept(id, 1));
        Assert.Equal("Default", c.GetVariantDetails(id, 1, 1).Identity.Text);
        // The layer front comes from the scene's XML.
        Assert.Equal("front", c.GetTemplateLayers(id)[0].Name);
        Assert.Equal("Crawls/Crawl", c.GetAllScenesUsedByTLTemplate(id)[0]);
        Assert.Contains("Crawl", PilotDb.All<TemplateInfo>(c.GetTemplatesUsingScriptUnit("util")).Select(t => t.Identity.Text));
        Assert.Equal("Sport", c.GetTagForTemplate(id).Text);
        Assert.Equal("run()", c.GetTemplateUpdateScriptInfo(id).ScriptCode);
        Assert.Equal("take", c.GetTemplateUpdateScriptCommands(id)[0].Command);
        Assert.True(c.GetTemplateWithXmlTags(id).HasUpdateScript);
        // An update script with neither code nor URI deletes the entry.
        c.UpsertTemplateUpdateScript(id, new UpdateInfo());
        // RunMode -1 marks that no update script entry exists.
        Assert.Equal(-1, c.GetTemplateUpdateScriptInfo(id).RunMode);
        // A template without a name is refused with an ArgumentException.
        Assert.Throws<ArgumentException>(() => c.SaveTemplateDesign(true, new GeneratedTemplate { Controls = PilotDb.Blob("x") }, 1, null, null, new UpdateInfo(), -1));
        template.Id = id;
        template.TemplateName = "Crawl 2";
        // Saving again with tag -1 removes the template's tag.
        c.SaveTemplateDesign(false, template, 1, null, null, new UpdateInfo(), -1);
        Assert.Equal("Crawl 2", c.GetGeneratedTemplate(id).TemplateName);
        Assert.Equal(-1, c.GetTagForTemplate(id).Identifier);
      }
    }

    [Fact]
    public void Variants_StoreTheMarkersAsNull()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        var id = c.GetUniqueVariantIndex();
        // ExternalId, StopPoints and CategoryId read back as -1 and CustomId as -9999, with
        // CategoryId -2 also reading back as -1.
        c.SaveNewVariant(new VariantInfo { Identity = { Identifier = id, Text = "Red" }, TemplateId = 100, ConceptId = 1, Used = 1, ExternalId = -1, StopPoints = -1, CustomId = -9999, CategoryId = -2 });
        var red = c.GetVariantDetails(100, 1, id);
        Assert.Equal(-1, red.ExternalId);
        Assert.Equal(-1, red.StopPoints);
        Assert.Equal(-1, red.CategoryId);
        Assert.Equal(-9999, red.CustomId);
        red.CustomId = 4;
        red.CategoryId = 1;
        red.StopPoints = 2;
        c.SaveEditedVariant(red);
        Assert.Equal(4, c.GetVariantDetails(100, 1, id).CustomId);
        Assert.Equal(1, c.GetVariantDetails(100, 1, id).CategoryId);
        // Variant identifier 0 is refused.
        Assert.Throws<InvalidOperationException>(() => c.SaveNewVariant(new VariantInfo { Identity = { Identifier = 0 } }));
        // Counts the checked variants of template 100 in concept 1, which are the existing one and
        // Red, until Red is unchecked.
        Assert.Equal(2, c.GetVariantsForTemplateInConcept(100, 1, true).Count);
        c.UpdateCheckedVariant(100, 1, id, false);
        Assert.Equal(1, c.GetVariantsForTemplateInConcept(100, 1, true).Count);
        c.DeleteVariant(100, 1, id);
        // A missing variant reads back with identifier -1.
        Assert.Equal(-1, c.GetVariantDetails(100, 1, id).Identity.Identifier);
      }
    }

    [Fact]
    public void SmallWrites_AddUpdateAndDelete()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        c.InsertScript("more", PilotDb.Blob("1"), PilotDb.Blob("2"));
        c.UpdateScript("more", PilotDb.Blob("3"), PilotDb.Blob("4"));
        Assert.Equal("3", Encoding.ASCII.GetString(c.GetScripts("more")[0].Content.Bytes));
        // Deleting the script unit util leaves no template using it.
        c.DeleteScriptUnit("util");
        Assert.Equal(0, c.GetTemplatesUsingScriptUnit("util").Count);

        var tagId = c.SaveTag("Weather");
        c.RenameTag(tagId, "Rain");
        Assert.Equal("Rain", c.GetTag(tagId.ToString()).Name);
        c.DeleteTag(1);
        // A tag that isn't found comes back with id "-1".
        Assert.Equal("-1", c.GetTag("1").Id);

        c.AddCustomChannel("B");
        var b = c.GetChannelList()[1];
        c.AddCategory("Calm", b.Id);
        c.AddCategory("Loose", -1);
        // Category channel -1 is stored as 0.
        Assert.Equal(new[] { "Breaking/1", "Calm/" + b.Id, "Loose/0" }, PilotDb.All<Category>(c.GetCategoryList()).Select(x => x.CategoryIdentity.Text + "/" + x.ChannelIdentifier));
        c.DeleteCustomChannel(b.Id);
        // Deleting channel B sets its categories' channel to 0.
        Assert.Equal(0, c.GetCategoryList()[1].ChannelIdentifier);
        // Channel -2 keeps the category's current channel, 1, while -1 clears it to 0.
        c.UpdateCategory(1, "Urgent", -2);
        Assert.Equal(1, PilotDb.All<Category>(c.GetCategoryList()).Single(x => x.CategoryIdentity.Text == "Urgent").ChannelIdentifier);
        c.UpdateCategory(1, "Urgent", -1);
        Assert.Equal(0, PilotDb.All<Category>(c.GetCategoryList()).Single(x => x.CategoryIdentity.Text == "Urgent").ChannelIdentifier);

        var playlist = c.SavePlaylist("Evening", "<p/>");
        c.OverwritePlaylist(playlist, "Night", "<q/>");
        Assert.Equal("<q/>", c.LoadPlaylist(playlist).Content);
        c.DeletePlaylist(playlist);
        Assert.Equal(-1, c.LoadPlaylist(playlist).Identifier);

        c.AddHostAuthentication("http://127.0.0.1/a", "u", null);
        var host = c.GetPreAuthenticatedHosts()[0];
        // A null password reads back as an empty string.
        Assert.Equal("", host.Password);
        c.UpdateHostAuthentication(host.Id, "http://127.0.0.1/b", "v", "p");
        Assert.Equal("p", c.GetHostAuthenticationList()[0].Password);
        c.DeleteHostAuthentication(host.Id);
        Assert.Equal(0, c.GetHostAuthenticationList().Count);

        c.AddSearchProvider("http://127.0.0.1/x", "Video", "mam", false);
        Assert.True(c.HasAssetSearchConfigFromSource("mam"));
        c.UpdateSearchProviderFromSource("mam", "http://127.0.0.1/y");
        // The provider added above is the second one; the update changed only its URI, and it
        // stays inactive because it was added with false.
        var video = c.GetSearchProviders()[1];
        Assert.Equal("http://127.0.0.1/y", video.Uri);
        Assert.False(video.Active);
        c.DeleteSearchProvider(video.Id);
        Assert.False(c.HasAssetSearchConfigFromSource("mam"));

        c.UpsertConfigParameter("a", "2");
        c.UpsertConfigParameterAndDescription("c", "3", "three", null);
        // A null type makes the parameter's XSDTYPE string.
        Assert.Equal("string", PilotDb.All<ConfigParameter>(c.GetVcpParameters()).Single(p => p.Name == "c").XSDTYPE);
        // Deleting b leaves a and c, with a holding the value from the upsert above.
        c.DeleteConfigParameter("b");
        Assert.Equal("a=2 c=3", string.Join(" ", PilotDb.All<StringPair>(c.GetConfigParameters()).Select(p => p.First + "=" + p.Second)));

        var concept = c.SaveConcept("Weather", 1, -1, "-1", "Sky");
        // Both spellings find the concept, so the lookup ignores case.
        Assert.True(c.ConceptExists("WEATHER"));
        Assert.True(c.ConceptExists("Weather"));
        Assert.True(c.UpsertControlScene("<element><entry name=\"viz\"><entry name=\"layer\">main</entry></entry></element>", "Shows/Plain", "Bg") > 0);
        Assert.Null(c.GetMaterialPath(concept));
        c.CopyTemplateToConcept(100, 1, concept);
        Assert.True(c.IsTemplateInConcept(100, concept));
        Assert.Throws<InvalidOperationException>(() => c.CopyTemplateToConcept(100, 2, concept));
        c.DeleteTemplateFromConcept(concept, 100);
        c.DeleteConcept(concept);
        Assert.False(c.ConceptExists("WEATHER"));

        // Template 100 has one element within the cut-off; deleting the elements up to it leaves
        // only Second.
        Assert.Equal(1, c.GetAffectedByDeleteCount(100, -1, new DateTime(2024, 1, 2)));
        c.DeleteDataElements(-1, 1, new DateTime(2024, 1, 2));
        Assert.Equal(new[] { "Second" }, PilotDb.All<DataElement>(c.GetDataList(-1, -1, null, 0, 0)).Select(e => e.Description));
      }
    }

    private static DataElement NewElement(string description)
    {
      return new DataElement
      {
        TemplateIdentifier = { Identifier = 100 },
        ConceptIdentifier = 1,
        VariantIdentifier = 1,
        Description = description,
        Content = new OptionalString { HasValue = true, Value = Content },
        VizCommands = "CMD",
        FormData = PilotDb.Blob("frm")
      };
    }
  }
}
