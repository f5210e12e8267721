/*
 * Tests for payload, layer, concept-variant and data-element handling, plus sound-channel
 * detection on syndication items. Each test builds its XML inline in one shared namespace, hands
 * it to the type under test, and checks what the type reads back or writes into its own document.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;
using Selroto.Data.Models;
using Selroto.Data.Vdf;
using Selroto.Data.Vme;
using Selroto.Vdf.Modeling;
using Xunit;

namespace Selroto.Tests.Data
{
  public class DataTests
  {
    private const string Ns = "http://www.selroto.com/types";
    /// <summary>
    /// This is the same namespace as Ns, held as an XNamespace so the tests can look up elements
    /// that the types write.
    /// </summary>
    private static readonly XNamespace Vdf = Ns;

    [Fact]
    public void PayloadDocumentReadsAndEditsFields()
    {
      var document = new PayloadDocument("<payload xmlns='" + Ns + "' model='http://127.0.0.1/m'>" +
        "<field name='a'><value>A</value><origin href='http://127.0.0.1/o'/><field name='b'><value>B</value></field></field><field name='c'/></payload>");

      Assert.Equal("http://127.0.0.1/m", document.ModelURI);
      // Fields lists only top-level field elements. Field "b" is nested inside "a", so it is
      // reached through FieldAt(0), and the list is just "a" and "c".
      Assert.Equal(new[] { "a", "c" }, document.Fields.Select(f => f.Name));
      var a = document.Fields[0];
      Assert.Equal("A", a.Value);
      Assert.Equal("http://127.0.0.1/o", a.Origin);
      Assert.Equal("B", a.FieldAt(0).Value);
      var wrapper = new PayloadScriptWrapper(document.Fields);
      Assert.Equal(2, wrapper.Count);
      // The wrapper indexes by name and returns the same field object, not a copy.
      Assert.Same(a, wrapper["a"]);

      // Assigning an empty string leaves the earlier value "A" in place.
      a.Value = "";
      Assert.Equal("A", a.Value);
      var c = document.Fields[1];
      // Field "c" starts with no value and no origin. Setting both adds a value element and an
      // origin href to the last field element.
      c.Value = "C";
      c.Origin = "http://127.0.0.1/c";
      var written = document.Document.Root.Elements(Vdf + "field").Last();
      Assert.Equal("C", written.Element(Vdf + "value").Value);
      Assert.Equal("http://127.0.0.1/c", written.Element(Vdf + "origin").Attribute("href").Value);

      // A root that is neither a payload nor in the namespace is rejected with XmlException.
      Assert.Throws<XmlException>(() => new PayloadDocument("<foo/>"));
    }

    [Fact]
    public void LayerFieldSelectsTheMatchingOrEmptyAlternative()
    {
      var layer = new LayerField(XElement.Parse("<fielddef xmlns='" + Ns + "' name='-vizlayer-X'><choice scope='limit'>" +
        "<alternative label='ignore'><value></value></alternative><alternative label='One'><value>one</value></alternative></choice></fielddef>"));
      // The "ignore" alternative has an empty value. The next assertions depend on that.
      Assert.Equal(new[] { "ignore", "One" }, layer.Alternatives.Select(a => a.Name));

      layer.ApplyPayload(XElement.Parse("<field xmlns='" + Ns + "' name='-vizlayer-X'><value>one</value></field>"));
      Assert.Equal("one", layer.Value);
      // "nope" matches no alternative, so the empty-valued alternative at index 0 is selected.
      layer.ApplyPayload(XElement.Parse("<field xmlns='" + Ns + "' name='-vizlayer-X'><value>nope</value></field>"));
      Assert.Same(layer.Alternatives[0], layer.SelectedAlternative);

      // With no empty-valued alternative, an unmatched value keeps the previous selection "one".
      var noEmpty = new LayerField(XElement.Parse("<fielddef xmlns='" + Ns + "' name='l'><choice><alternative label='One'><value>one</value></alternative></choice></fielddef>"));
      noEmpty.ApplyPayload(XElement.Parse("<field xmlns='" + Ns + "'><value>one</value></field>"));
      noEmpty.ApplyPayload(XElement.Parse("<field xmlns='" + Ns + "'><value>nope</value></field>"));
      Assert.Equal("one", noEmpty.Value);

      // A fielddef with no name and an alternative with no label throws NullReferenceException.
      Assert.Throws<NullReferenceException>(() => new LayerField(XElement.Parse("<fielddef xmlns='" + Ns + "'><choice><alternative><value/></alternative></choice></fielddef>")));
    }

    [Fact]
    public void ConceptVariantFieldWritesAndReadsItsSelection()
    {
      // The factory builds identical fields, so a payload written by one can be read back by a
      // fresh one.
      Func<ConceptVariantField> create = () => new ConceptVariantField(XElement.Parse("<fielddef xmlns='" + Ns + "' name='-concept-variant-choice'><choice>" +
        "<alternative label='Concept 1'><value>c1</value><choice><alternative label='V1'><value>v1</value></alternative><alternative label='V2'><value>v2</value></alternative></choice></alternative>" +
        "<alternative label='Concept 2'><value>c2</value><choice><alternative label='V1'><value>v1</value></alternative></choice></alternative></choice></fielddef>"));
      var field = create();
      field.SelectedConcept = field.Concepts[0];
      field.SelectedConcept.SelectedVariant = field.Concepts[0].Variants[1];
      var parent = new XElement(Vdf + "payload");

      // AddPayload appends a field element under parent. The second field then restores concept c1
      // and variant v2 from it.
      field.AddPayload(parent);
      var other = create();
      other.ApplyPayload(parent.Element(Vdf + "field"));

      Assert.Equal("c1", other.SelectedConcept.Value);
      Assert.Equal("v2", other.SelectedConcept.SelectedVariant.Value);
      string notified = null;
      // The handler records the variant as it stands when the event fires.
      other.FieldValueChanged += (s, e) => notified = other.SelectedConcept.SelectedVariant.Value;
      other.ApplyPayload(XElement.Parse("<field xmlns='" + Ns + "'><field name='concept'><value>c1</value></field><field name='variant'><value>v1</value></field></field>"));
      Assert.Equal("v1", notified);
      // Concept c2 exists but v9 is not one of its variants, and the selection stays on c1.
      other.ApplyPayload(XElement.Parse("<field xmlns='" + Ns + "'><field name='concept'><value>c2</value></field><field name='variant'><value>v9</value></field></field>"));
      Assert.Equal("c1", other.SelectedConcept.Value);
      // An alternative with no label or value throws Exception.
      Assert.Throws<Exception>(() => new ConceptVariantField(XElement.Parse("<fielddef xmlns='" + Ns + "'><choice><alternative/></choice></fielddef>")));
    }

    [Fact]
    public void DataElementFromTemplateReadsConceptAndVariant()
    {
      var model = Model.Parse("<model xmlns='" + Ns + "'><schema><fielddef name='-concept-variant-choice'>" +
        "<fielddef name='concept'><value>c1</value><publishingvariable>alternative_concept</publishingvariable></fielddef>" +
        "<fielddef name='variant'><value>v1</value></fielddef></fielddef></schema></model>");
      // The model supplies defaults c1 and v1. ConceptName and VariantName read through the
      // payload.
      var element = DataElement.FromTemplate(new Template { Model = model, Description = "T" });

      Assert.Equal("T", element.TemplateName);
      Assert.Equal("c1", element.ConceptName);
      // A slash path addresses the variant field nested inside the choice field.
      element.Payload.SetFieldValue("-concept-variant-choice/variant", "v2");
      Assert.Equal("v2", element.VariantName);
      element.Payload.RemoveModel();
      // The concept name is still c1 after RemoveModel.
      Assert.Equal("c1", element.ConceptName);
    }

    /// <summary>
    /// In case one, the default content has 2 channels. In case two, the default has 0 channels
    /// even though another content has 2. In case three, the element is not a group.
    /// </summary>
    [Theory]
    [InlineData("<group xmlns='http://search.yahoo.com/mrss/'><content isDefault='true' channels='2'/></group>", true)]
    [InlineData("<group xmlns='http://search.yahoo.com/mrss/'><content channels='2'/><content isDefault='1' channels='0'/></group>", false)]
    [InlineData("<other xmlns='http://search.yahoo.com/mrss/'><content isDefault='true' channels='2'/></other>", false)]
    public void HasSoundChannelsReadsTheDefaultMediaGroupEntry(string extension, bool expected)
    {
      // The extension markup sits inside an otherwise minimal Atom entry.
      var entry = "<entry xmlns='http://www.w3.org/2005/Atom'><id>urn:e</id><title>t</title><updated>2020-01-01T00:00:00Z</updated>" + extension + "</entry>";
      var item = SyndicationItem.Load(XmlReader.Create(new StringReader(entry)));
      Assert.Equal(expected, item.HasSoundChannels());
    }
  }
}
