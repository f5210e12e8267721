/*
 * Reads the seeded PilotDb rows back through the factory's PostgreSQL connection. It covers
 * concept filtering, generated templates chosen by a concept marker, paging, id lookup, and the
 * XML built by GetDataElementXml and GetMasterTemplate. Some tests change rows with Exec between
 * calls to reach other branches of the same method. Entry digs named entries out of that XML, and
 * Names compares concept lists regardless of order.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Selroto.Pilot.Database.Entities;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class ReadTests
  {
    [Fact]
    public void Reads_ReturnTheSeededRows()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        Assert.Equal(new[] { "News", "Old", "Scenes and images" }, Names(c.GetConcepts(true, false)));
        var templates = c.GetTemplateList(1, false);
        Assert.Equal(1, templates.Count);
        Assert.Equal("Lower third", templates[0].Identity.Text);
        // The seeded thumbnail is the three bytes of 'png'.
        Assert.Equal(3, templates[0].Thumbnail.Length);
        // Concept -1 returns both templates, including 200, which has no variant.
        Assert.Equal(2, c.GetTemplateList(-1, false).Count);
        var variant = c.GetVariantDetails(100, 1, 1);
        Assert.Equal("Default", variant.Identity.Text);
        Assert.Equal("SCENE*Shows/", variant.ScenePath);
        Assert.Equal(500, variant.ExternalId);
        // The seed gives the variant no custom id, which reads back as -9999.
        Assert.Equal(-9999, variant.CustomId);
        var list = c.GetDataList(100, 1, null, ElementFilter.OrderByDate, 0);
        Assert.Equal(new[] { 2, 1 }, Enumerable.Range(0, list.Count).Select(i => list[i].DataNumber));
        // Of the two elements, with status 0 and 1, one counts as not finished.
        Assert.Equal(1, c.CountDataElements(100, 1, null, ElementFilter.OnlyNotFinished, 0));
        Assert.Equal("Sport", c.GetTags()[0].Name);
        Assert.Equal(1, c.GetTags()[0].TemplatesCount);
        Assert.Equal("Breaking", c.GetCategoryList()[0].CategoryIdentity.Text);
        Assert.Equal("A", c.GetChannelList()[0].Name);
        Assert.Equal("Morning", c.GetPlaylists()[0].Description);
        Assert.Equal("util", c.GetScriptUnits()[0].Name);
        Assert.Equal("x", System.Text.Encoding.ASCII.GetString(c.GetScripts(null)[0].Content.Bytes));
        Assert.Equal("1", c.GetConfigParameterByName("a").Value);
        // Parameter b exists with a null value, so HasValue is true; c does not exist.
        Assert.True(c.GetConfigParameterByName("b").HasValue);
        Assert.False(c.GetConfigParameterByName("c").HasValue);
        Assert.Equal(2, c.GetConfigParameters().Count);
        Assert.True(c.GetSearchProviders()[0].Active);
        // The channel is found through variant 1's category, Breaking, on channel 1.
        Assert.Equal("A", c.GetChannelName(100, 1, 1));
        Assert.Equal(1, c.CountTemplatesForConcept(1, true));
        Assert.Equal(1, c.CountTemplatesForAllConcepts(true));
        // The enumerator starts before the first row, so MoveNext must be called before Current.
        // It is disposed by hand because it is not in a using block.
        var withTags = c.GetTemplatesAndTagsForConcept(1, false);
        Assert.True(withTags.MoveNext());
        Assert.Equal("Sport/3", withTags.Current.Tag.Text + "/" + withTags.Current.Thumbnail.Length);
        withTags.Dispose();
        Assert.Equal("<TAGS><TAG>Sport</TAG></TAGS>", c.GetTemplatesWithXmlTags(1)[0].TagsXml);
        int variantId;
        // The out argument returns the variant of the scene, 1.
        Assert.Equal("Shows/Intro", c.GetScenesForTLTemplateConcept(1, 100, out variantId)[0].SceneName);
        Assert.Equal(1, variantId);
        var tables = c.GetTableInfoList();
        Assert.Contains("konsept", Enumerable.Range(0, tables.Count).Select(i => tables[i].Name));
        var info = c.GetAdditionalElementInfo(1);
        // One element's info joins its concept, variant, category, channel and template.
        Assert.Equal("News/Default/Breaking/A/Lower third", string.Join("/", info.ConceptName, info.VariantName, info.CategoryName, info.ChannelName, info.TemplateName));
      }
    }

    [Fact]
    public void GetConcepts_KeepsConceptZeroOnlyWithScenesAndImagesAndUnusedOnlyWhenAsked()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        Assert.Equal(new[] { "News", "Old", "Scenes and images" }, Names(c.GetConcepts(true, false)));
        // The first flag keeps concept 0 and the second drops unused concepts. With (true, true),
        // Old goes and Scenes and images stays.
        Assert.Equal(new[] { "News", "Scenes and images" }, Names(c.GetConcepts(true, true)));
        Assert.Equal(new[] { "News", "Old" }, Names(c.GetConcepts(false, false)));
        Assert.Equal(new[] { "News" }, Names(c.GetConcepts(false, true)));
        // An unknown concept comes back with Id -1, not null.
        Assert.Equal(-1, c.GetConcept(42).Id);
      }
    }

    [Fact]
    public void GetGeneratedTemplates_SelectsByConceptMarker()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        // Template 300 gets no concept link.
        db.Exec("insert into generated_templates (gid, navn) values (300, 'Loose')");
        // -1 selects all generated templates and -2 only those without a concept. A concept id
        // selects that concept's templates, so Old, concept 2, has none.
        Assert.Equal(2, c.GetGeneratedTemplates(-1, false).Count);
        Assert.Equal("Loose", c.GetGeneratedTemplates(-2, false)[0].TemplateName);
        var inNews = c.GetGeneratedTemplates(1, true);
        Assert.Equal(1, inNews.Count);
        Assert.Equal("G-100", inNews[0].GUID);
        Assert.Equal(3, inNews[0].Thumbnail.Length);
        Assert.Equal(0, c.GetGeneratedTemplates(2, false).Count);
      }
    }

    [Fact]
    public void GetDataElementsPaged_FlagsMorePagesOnlyWhenARowFollows()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        bool more;
        // One element per page: the call starting at 0 finds a row after it, so more is true. The
        // call starting at 1 returns the last one, newest first.
        var first = c.GetDataElementsPaged(1, 100, DateTime.MinValue, DateTime.MaxValue, 0, 1, out more);
        Assert.True(more);
        Assert.Equal("Second", first[0].Description);
        var second = c.GetDataElementsPaged(1, 100, DateTime.MinValue, DateTime.MaxValue, 1, 1, out more);
        Assert.False(more);
        Assert.Equal("First", second[0].Description);
      }
    }

    [Fact]
    public void GetConceptAndVariantId_ReadsTheIdsAsLongs()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        long conceptId, variantId;
        Assert.True(c.GetConceptAndVariantId(100, "News", "Default", out conceptId, out variantId));
        Assert.Equal(1L, conceptId);
        Assert.Equal(1L, variantId);
        Assert.False(c.GetConceptAndVariantId(100, "News", "Other", out conceptId, out variantId));
        // On failure the out ids are set to -1.
        Assert.Equal(-1L, variantId);
      }
    }

    [Fact]
    public void GetDataElementXml_BuildsTheElementForTheMse()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        var element = XElement.Parse(c.GetDataElementXml(1));
        Assert.Equal("First", (string)element.Attribute("description"));
        Assert.Equal("Breaking", (string)element.Attribute("subcategory"));
        Assert.Equal("A", (string)element.Attribute("viz_program"));
        // The reference path ends in the element's template id, 100.
        Assert.Equal("/external/pilotdb/master_templates/100", element.Element("ref").Value);
        // CUSTOM_STOPS -1 falls back to the variant's STOP_POINTS.
        Assert.Equal("2", Entry(element, "pilot", "continue_count"));
        Assert.NotNull(element.Elements("entry").SingleOrDefault(e => (string)e.Attribute("name") == "data"));
        // Without template content the viz commands become the pilot_command_string.
        var second = XElement.Parse(c.GetDataElementXml(2));
        // Element 2 has CUSTOM_STOPS 3, which is used as it is.
        Assert.Equal("3", Entry(second, "pilot", "continue_count"));
        Assert.Equal("RENDERER SET", second.Elements("entry").Single(e => (string)e.Attribute("name") == "pilot_command_string").Value);
        // An unknown data number gives an empty string, whereas GetMSETemplateByExtId gives null.
        Assert.Equal(string.Empty, c.GetDataElementXml(99));
        db.Exec("update variant set category_id = null");
        // With no category, the subcategory attribute is left out rather than written empty.
        Assert.Null(XElement.Parse(c.GetDataElementXml(1)).Attribute("subcategory"));
        // default_alternatives is parsed as XML, so text that isn't XML makes the whole build
        // throw.
        db.Exec("update plakat_data set default_alternatives = 'broken' where dnr = 1");
        Assert.ThrowsAny<System.Xml.XmlException>(() => c.GetDataElementXml(1));
      }
    }

    [Fact]
    public void GetMasterTemplate_BuildsByLoadMethod()
    {
      using (var db = new PilotDb())
      using (var c = db.Connect())
      {
        // "scene": one ref per variant to the control scene at scene path + scene, plus the custom logic.
        var scene = XElement.Parse(c.GetMasterTemplate(100));
        Assert.Equal("100", (string)scene.Attribute("name"));
        var reference = scene.Descendants("ref").Single();
        // Scene path SCENE*Shows/ and scene Intro lead to control scene 7, named Shows/Intro.
        Assert.Equal("/external/pilotdb/templates/7", reference.Value);
        Assert.Equal("News", (string)reference.Attribute("concept"));
        Assert.Equal("logic", (string)scene.Elements("entry").Last().Attribute("name"));
        // "object": one_of per layer from the variant control scenes.
        db.Exec("update template_controls set template_xml = '<element><entry name=\"viz\"><entry name=\"load\">object</entry></entry></element>'");
        var objectBased = XElement.Parse(c.GetMasterTemplate(100));
        // The layer name and layer value of control scene 7 become the one_of layer and the
        // attribute on its ref.
        Assert.Equal("main", (string)objectBased.Descendants("one_of").Single().Attribute("layer_alternative"));
        Assert.Equal("100", (string)objectBased.Descendants("ref").Single().Attribute("main"));
        db.Exec("delete from variant_control_scenes");
        // An object-loaded template with no variant control scenes throws a plain Exception.
        Assert.Throws<Exception>(() => c.GetMasterTemplate(100));
        // The MSE template of an external id refers to the control scene found by its scene path.
        Assert.Equal("/external/pilotdb/templates/7", XElement.Parse(c.GetMSETemplateByExtId(500)).Element("ref").Value);
        db.Exec("update plakat_variants set scene_path = 'Shows'");
        // A scene path of bare Shows still finds control scene 7.
        Assert.Equal("/external/pilotdb/templates/7", XElement.Parse(c.GetMSETemplateByExtId(500)).Element("ref").Value);
        Assert.Null(c.GetMSETemplateByExtId(501));
      }
    }

    private static string Entry(XElement element, string group, string name)
    {
      // Single throws when the group or entry is missing or appears twice.
      return element.Elements("entry").Single(e => (string)e.Attribute("name") == group)
        .Elements("entry").Single(e => (string)e.Attribute("name") == name).Value;
    }

    private static string[] Names(IConceptList list)
    {
      // Sorted so the test does not depend on the order the query returns.
      return Enumerable.Range(0, list.Count).Select(i => list[i].Name).OrderBy(n => n).ToArray();
    }
  }
}
