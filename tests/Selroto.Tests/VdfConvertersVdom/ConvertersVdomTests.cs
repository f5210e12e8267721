/*
 * Converts scene descriptions into models, concept and variant lists into choice models, and page
 * data into payloads and back, then checks the results. SceneXml supplies a load mode, layer,
 * scene path, directors, a field schema and default data. Relations gives four concept and variant
 * pairs that share one scene, and PageXml holds data entries, a two-row list and active layers.
 * The static UseOldVizMediaTypes switch is restored in a finally block, so later facts see its
 * usual value.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf;
using Selroto.Vdf.Converters.Vdom;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Xunit;

namespace Selroto.Tests.VdfConvertersVdom
{
  public class ConvertersVdomTests
  {
    /// <summary>
    /// A dotted name such as a.b describes a subfield, and the defaults sit in the data entries
    /// under group g.
    /// </summary>
    internal const string SceneXml =
      "<element name='L' templatedescription='d'><entry name='viz'><entry name='load'>object</entry><entry name='layer'>Lay</entry>" +
      "<entry name='front'><entry name='scene'>S/A</entry></entry><entry name='directors'>" +
      "<entry name='D'><entry name='keyframes'><entry name='k' time='1.5'/></entry></entry>" +
      "<entry name='namedkeyframes'><entry name='exists'><entry name='pilot1'>true</entry></entry></entry></entry></entry>" +
      "<schema><field name='a' type='text' charlimit='10' singleline='true' description='Head'/><field name='a.b' type='integer'/>" +
      "<field name='img' type='image'/><field name='d' type='duplet'/>" +
      "<field name='l' type='list'><schema><field name='col' type='text'/></schema></field></schema>" +
      "<entry name='data'><entry name='g'><entry name='img'>GFX/pic</entry><entry name='a'>hi</entry></entry></entry></element>";

    [Fact]
    public void SceneInfoReadsLoadLayerSceneDirectorsAndJumpTag()
    {
      var info = new SceneInfo(SceneXml);
      // A load mode of object counts as transition logic, while scene does not.
      Assert.True(info.IsTransitionLogic);
      Assert.Equal("Lay", info.LayerName);
      // LayerValue comes from the element's name attribute, and LayerName from the layer entry.
      Assert.Equal("L", info.LayerValue);
      Assert.Equal("d", info.Description);
      Assert.Equal("S/A", info.ScenePath);
      Assert.Equal("D", info.Directors.Single().Name);
      Assert.Equal(1.5, info.Directors[0].Keyframes.Single().Time);
      // The pilot1 entry under namedkeyframes/exists sets the jump tag.
      Assert.True(info.HasJumpToTag);
      Assert.False(new SceneInfo("<element><entry name='viz'><entry name='load'>scene</entry></entry></element>").IsTransitionLogic);
    }

    [Fact]
    public void SceneInfoBecomesAModel()
    {
      var model = ModelConverter.CreateModelFromSceneInfo(new SceneInfo(SceneXml));

      // a.b becomes a's subfield b, which leaves four top-level definitions.
      Assert.Equal(new[] { "a", "img", "d", "l" }, model.FieldDefinitions.Select(f => f.Name));
      var a = model.FieldDefinitions[0];
      // A single-line text field maps to normalizedString, its charlimit to MaxLength and its
      // description to the label.
      Assert.Equal(XsdConstants.XsdNormalizedStringType, a.TypeDef.XsdType);
      Assert.Equal(10, a.TypeDef.MaxLength);
      Assert.Equal("Head", a.DisplayAttributes.Label);
      // The default comes from the data entry a.
      Assert.Equal("hi", a.DefaultValue);
      Assert.Equal("b", a.SubFieldDefs.Single().Name);
      Assert.Equal(XsdConstants.XsdIntegerType, a.SubFieldDefs[0].TypeDef.XsdType);
      // An image field's default is wrapped as an Atom entry for an asset image.
      Assert.Equal("GFX/pic", model.FieldDefinitions[1].DefaultValue.ExtractAtomContentValue(MediaTypes.Image));
      Assert.Equal(MediaTypes.Duplet, model.FieldDefinitions[2].TypeDef.MediaType);
      Assert.Equal("col", model.FieldDefinitions[3].TypeDef.RowModel.FieldDefinitions.Single().Name);
      Assert.Equal("hi", model.CreatePayload().GetFieldValue("a"));

      // With the switch on, the image field gets the plain image media type and keeps the raw path
      // as its default.
      ModelConverter.UseOldVizMediaTypes = true;
      try
      {
        var old = ModelConverter.CreateModelFromSceneInfo(new SceneInfo(SceneXml));
        Assert.Equal(MediaTypes.Image, old.FieldDefinitions[1].TypeDef.MediaType);
        Assert.Equal("GFX/pic", old.FieldDefinitions[1].DefaultValue);
      }
      finally
      {
        ModelConverter.UseOldVizMediaTypes = false;
      }

      // A list field without a row schema is rejected.
      Assert.Throws<ArgumentException>(() => ModelConverter.CreateModelFromSceneInfo(
        new SceneInfo("<element><schema><field name='l' type='list'/></schema></element>")));
    }

    /// <summary>
    /// Builds four concept and variant pairs, each holding the same one-field scene.
    /// </summary>
    internal static ConceptVariantSiRelation[] Relations()
    {
      var scene = new SceneInfo("<element><schema><field name='t' type='text'/></schema></element>");
      var relations = new[] { "C1/V1", "C1/V2", "C2/V1", "C2/V2" }
        .Select(cv => new ConceptVariantSiRelation(cv.Split('/')[0], "c", cv.Split('/')[1], "v")).ToArray();
      foreach (var relation in relations) relation.Add(scene);
      return relations;
    }

    [Fact]
    public void ConceptVariantListBecomesAModel()
    {
      var model = ModelConverter.CreateModelFromConceptVariantList(Relations(), new[] { new Layer("X", "alt1") }, "C2", "V1");

      // The generated choice fields have names starting with a dash and come before the scene
      // fields.
      Assert.Equal(new[] { "-concept-variant-choice", "-vizlayer-X", "t" }, model.FieldDefinitions.Select(f => f.Name));
      var concepts = model.FieldDefinitions[0].TypeDef.Choice.Alternatives;
      Assert.Equal(new[] { "C1", "C2" }, concepts.Select(c => c.DisplayAttributes.Label));
      // Each concept has a sub-choice of variants; the second variant of C2 maps variant to V2.
      Assert.Equal("V2", concepts[1].SubChoice.Alternatives[1].FieldMap["variant"]);
      var layer = model.FieldDefinitions[1];
      // The layer choice offers an empty value plus each alternative, and it is published as
      // layer_alternative_X.
      Assert.Equal(new[] { "", "alt1" }, layer.TypeDef.Choice.Alternatives.Select(a => a.Value));
      Assert.Equal("layer_alternative_X", layer.PublishingVariables.Single());

      var payload = model.CreatePayload();
      var variables = payload.GetPublishingVariables();
      // The concept and variant passed in, C2 and V1, become the published defaults.
      Assert.Equal("C2", variables["alternative_concept"]);
      Assert.Equal("V1", variables["alternative_variant"]);
      Assert.True(payload.IsValid());
      // V3 is not a variant alternative, so the payload becomes invalid.
      payload.SetFieldValue("-concept-variant-choice/variant", "V3");
      Assert.False(payload.IsValid());

      // A default concept that is not in the list is rejected.
      Assert.Throws<ArgumentException>(() => ModelConverter.CreateModelFromConceptVariantList(Relations(), null, "C3", "V1"));
    }

    private const string PageXml =
      "<element><entry name='data'><entry name='a'>A</entry><entry name='a.b'>7</entry><entry name='img'>GFX/pic</entry>" +
      "<entry name='free'>F</entry><entry name='l'><xml><entry>" +
      "<element><entry name='data'><entry name='col'>1</entry></entry></element>" +
      "<element><entry name='data'><entry name='col'>2</entry></entry></element></entry></xml></entry></entry>" +
      "<entry name='internal_data'><entry name='active_layers'>X=alt1</entry></entry></element>";

    [Fact]
    public void PageDataBecomesAPayloadAndBack()
    {
      // The choice fields and the scene fields are merged into one model.
      var model = ModelConverter.CreateModelFromConceptVariantList(Relations(), new[] { new Layer("X", "alt1") }, "C1", "V1")
        .MergedWith(ModelConverter.CreateModelFromSceneInfo(new SceneInfo(SceneXml)));

      // Page data maps onto fields: a.b to a/b, the list rows to l, and the active layers to
      // -vizlayer-X. The concept and variant passed in go into the choice.
      var payload = PayloadConverter.TrioPageToPayload(model, XElement.Parse(PageXml), null, new Uri("http://127.0.0.1/m"), "C2", "V2");

      Assert.Equal("A", payload.GetFieldValue("a"));
      Assert.Equal("7", payload.GetFieldValue("a/b"));
      Assert.Equal("GFX/pic", payload.GetFieldValue("img").ExtractAtomContentValue(MediaTypes.Image));
      // free has no definition but is kept.
      Assert.Equal("F", payload.GetFieldValue("free"));
      Assert.Equal("2", payload.GetFieldValue("l/#1/col"));
      Assert.Equal("alt1", payload.GetFieldValue("-vizlayer-X"));
      Assert.Equal("C2", payload.GetFieldValue("-concept-variant-choice/concept"));
      // Without a model no payload is built.
      Assert.Null(PayloadConverter.TrioPageToPayload(null, XElement.Parse(PageXml), null, null, null, null));

      var data = PayloadConverter.PayloadToTrioPageData(payload);
      var again = PayloadConverter.TrioPageToPayload(model, data, null, null, "C2", "V2");
      foreach (var path in new[] { "a", "a/b", "img", "free", "l/#1/col", "-vizlayer-X" })
        Assert.Equal(payload.GetFieldValue(path), again.GetFieldValue(path));
      // The first entry written holds only the active layers, X=alt1. No field whose name starts
      // with a dash is written as an entry.
      Assert.Equal("X=alt1", data.Elements("entry").First().Value);
      Assert.DoesNotContain(data.Descendants("entry"), e => ((string)e.Attribute("name") ?? "").StartsWith("-"));

      var page = XElement.Parse("<element><entry name='data'><entry name='a'>old</entry><entry name='zz'>keep</entry></entry></element>");
      payload.SetFieldValue("a", "new");
      PayloadConverter.ApplyPayloadToTrioPage(payload, page);
      // Known values are replaced in place and unknown entries such as zz are kept. The active
      // layers are appended last.
      Assert.Equal(new[] { "new", "keep" }, page.Element("entry").Elements().Select(e => e.Value));
      Assert.Equal("X=alt1", page.Elements("entry").Last().Value);

      // A page whose list holds two rows is updated too.
      page = XElement.Parse(PageXml);
      // A full page whose list holds two rows.
      PayloadConverter.ApplyPayloadToTrioPage(payload, page);
      Assert.Equal("new", page.Element("entry").Element("entry").Value);
    }
  }
}
