/*
 * Checks VDF payloads end to end. It covers parsing payload XML and writing it back unchanged,
 * path lookup with escaped names and zero-based row steps, and binding to the shared model from
 * ModelTests. It also covers validation, publishing and indexing variables, field maps and views,
 * cloning, updating and automatic descriptions. Facts parse the shared model or build small ones
 * inline. Sink gathers every validation failure, so a fact can check which fields broke and in
 * what order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Selroto.Vdf;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;
using Xunit;

namespace Selroto.Tests.Vdf
{
  public class PayloadTests
  {
    private const string Ns = ModelTests.Ns;

    /// <summary>
    /// Holds a top-level scalar, a scalar with a subfield and a two-row list. It also has an
    /// XML-valued field carrying an id, an origin and an extension, plus an extension on the
    /// payload itself.
    /// </summary>
    internal const string PayloadXml =
      "<payload model='http://127.0.0.1/m' xmlns='" + Ns + "'>" +
      "<field name='title'><value>Hello</value></field>" +
      "<field name='a'><value>A</value><field name='b'><value>B</value></field></field>" +
      "<field name='rows'><list><payload><field name='x'><value>1</value></field></payload>" +
      "<payload><field name='x'><value>2</value></field></payload></list></field>" +
      "<field name='img' id='e1'><value><entry xmlns='http://www.w3.org/2005/Atom'><title>Pic</title></entry></value>" +
      "<origin href='http://127.0.0.1/e1'/><ext xmlns='urn:x'>f</ext></field>" +
      "<ext xmlns='urn:x'>p</ext></payload>";

    [Fact]
    public void ReadPayloadAndWriteItBack()
    {
      var payload = Payload.Parse(PayloadXml);

      // A parsed payload stays unbound until Bind is called.
      Assert.False(payload.IsBound);
      Assert.Equal(new Uri("http://127.0.0.1/m"), payload.ModelUri);
      Assert.Equal("B", payload.GetFieldValue("a/b"));
      Assert.Equal(2, ((ListField)payload["rows"]).Rows.Count);
      // Row steps are zero-based: #1 is the second row, whose x is 2.
      Assert.Equal("2", payload.GetFieldValue("rows/#1/x"));
      Assert.Equal("rows/#1/x", payload["rows/#1/x"].GetPath());
      var img = (ScalarField)payload["img"];
      Assert.True(img.IsXml);
      // An XML value is held as text; the Atom entry string parses back to reveal its title.
      Assert.Equal("Pic", XElement.Parse(img.Value).Value);
      Assert.Equal(new Uri("http://127.0.0.1/e1"), img.Origin);
      Assert.Equal("e1", img.Id);
      Assert.Equal("f", img.Extensions.Single().Value);
      Assert.Equal("p", payload.Extensions.Single().Value);

      // Writing the payload out must give XML structurally equal to the input.
      Assert.True(XNode.DeepEquals(XElement.Parse(PayloadXml), XElement.Parse(payload.ToString())));
    }

    [Fact]
    public void PathsEscapeNamesAndRejectMalformedSteps()
    {
      var payload = new Payload(new Field[] { new ScalarField("a b/c", "v"), new ScalarField("s") });
      // Names are percent-escaped in paths, space to %20 and slash to %2F, so a slash inside a
      // name is not read as a step.
      Assert.Equal("a%20b%2Fc", payload.Fields[0].GetPath());
      Assert.Equal("v", payload.GetFieldValue("a%20b%2Fc"));
      // The indexer returns null for a missing field, while GetFieldValue throws for one.
      Assert.Null(payload["nope/x"]);
      // A row step on a scalar and an empty step are malformed paths, so Resolve throws rather
      // than returning null.
      Assert.Throws<ArgumentException>(() => payload.Resolve("s/#0"));
      Assert.Throws<ArgumentException>(() => payload.Resolve("s//x"));
      Assert.Throws<InvalidOperationException>(() => payload.GetFieldValue("nope"));
      // Field names must be unique within a payload.
      Assert.Throws<ArgumentException>(() => payload.Fields.Add(new ScalarField("s")));
      // An extension element may not sit in the VDF namespace itself.
      Assert.Throws<ArgumentException>(() => new VdfElementExtension(XElement.Parse("<x xmlns='" + Ns + "'/>").CreateReader()));
    }

    [Fact]
    public void NewPayloadFollowsTheModelWithDefaults()
    {
      var model = Model.Parse(ModelTests.ModelXml);
      var payload = model.CreatePayload();

      Assert.True(payload.IsBound);
      // CreatePayload adds one field per definition, in model order.
      Assert.Equal(new[] { "title", "color", "story", "rows", "num" }, payload.Fields.Select(f => f.Name));
      Assert.Equal("Hi", payload.GetFieldValue("title"));
      // Title shows the model default "Hi" while its own value stays unset.
      Assert.False(((ScalarField)payload["title"]).ValueSpecified);
      Assert.IsType<ListField>(payload["rows"]);
      // A new row gets the fields of the list's row model.
      Assert.Equal(new[] { "x" }, ((ListField)payload["rows"]).AddRow().Fields.Select(f => f.Name));
      // Reparsed without a model, the title still reads "Hi", so the default is written into the
      // XML.
      Assert.Equal("Hi", Payload.Parse(payload.ToString()).GetFieldValue("title"));
    }

    [Fact]
    public void BindAddsMissingFieldsInModelOrderAndUnbindKeepsValues()
    {
      var model = Model.Parse(ModelTests.ModelXml);
      var payload = Payload.Parse("<payload xmlns='" + Ns + "'><field name='extra'><value>e</value></field>" +
        "<field name='num'><value>7</value></field><field name='rows'><list><payload/></list></field></payload>");

      // The payload starts with extra, num and a one-row list, and Bind must keep their values.
      payload.Bind(model);

      // Definitions missing from the payload are inserted in model order. The field the model
      // doesn't know stays after them.
      Assert.Equal(new[] { "title", "color", "story", "rows", "num", "extra" }, payload.Fields.Select(f => f.Name));
      Assert.Equal("7", payload.GetFieldValue("num"));
      Assert.Same(model.FieldDefinitions[4], payload["num"].Definition);
      // Binding reaches into list rows, adding the row model's x field to the empty row.
      Assert.Equal("x", ((ListField)payload["rows"]).Rows[0].Fields.Single().Name);
      // A payload that is already bound rejects another Bind, and so does a row bound through its
      // list.
      Assert.Throws<InvalidOperationException>(() => payload.Bind(model));
      Assert.Throws<InvalidOperationException>(() => ((ListField)payload["rows"]).Rows[0].Bind(model));

      // RemoveModel clears the bindings on the payload and its fields, but the title still reads
      // "Hi" afterwards.
      payload.RemoveModel();
      Assert.False(payload.IsBound);
      Assert.False(payload["title"].IsBound);
      Assert.Equal("Hi", payload.GetFieldValue("title"));
    }

    [Fact]
    public void FieldBindRejectsAnotherNameOrComposition()
    {
      var defs = Model.Parse(ModelTests.ModelXml).FieldDefinitions;
      // A field binds only to a definition with the same name and the same kind, scalar to scalar
      // and list to list.
      Assert.Throws<InvalidOperationException>(() => new ScalarField("other").Bind(defs[0]));
      Assert.Throws<ArgumentException>(() => new ScalarField("rows").Bind(defs[3]));
      Assert.Throws<ArgumentException>(() => new ListField("title").Bind(defs[0]));
      // A parsed field holding a plain value where the model defines a list makes Bind fail.
      Assert.Throws<InvalidOperationException>(() => Payload.Parse("<payload xmlns='" + Ns + "'><field name='rows'><value>v</value></field></payload>")
        .Bind(Model.Parse(ModelTests.ModelXml)));
    }

    [Fact]
    public void ValidateReportsEveryBrokenRuleToACollectingSink()
    {
      var payload = Model.Parse(ModelTests.ModelXml).CreatePayload();
      var sink = new Sink();
      // A fresh payload fails on rows alone: an empty list breaks its rule while every other
      // default passes.
      Assert.False(payload.IsValid(sink));
      Assert.Equal(new[] { "rows" }, sink.Failures.Select(f => f.FieldName));

      ((ListField)payload["rows"]).AddRow();
      Assert.True(payload.IsValid());
      // "blue" is accepted for color.
      payload.SetFieldValue("color", "blue");
      Assert.True(payload.IsValid());

      // Each change below breaks one rule, and adding three rows makes four, more than the list
      // accepts. Failures arrive in field order.
      payload.SetFieldValue("title", "Too long");
      payload.SetFieldValue("color", "green");
      payload.SetFieldValue("num", "4.5");
      for (var i = 0; i < 3; i++) ((ListField)payload["rows"]).AddRow();
      sink = new Sink();
      Assert.False(payload.IsValid(sink));
      Assert.Equal(new[] { "title", "color", "rows", "num" }, sink.Failures.Select(f => f.FieldName));
      // Each failure carries the offending value.
      Assert.Equal("4.5", sink.Failures[3].Value);

      // Without a sink IsValid still reports false.
      Assert.False(payload.IsValid());
      // Validation needs a model, so unbound payloads and fields throw.
      Assert.Throws<InvalidOperationException>(() => new Payload().IsValid());
      Assert.Throws<InvalidOperationException>(() => new ScalarField("x").IsValid());
    }

    [Fact]
    public void RegexMandatoryAndXsdTypesAreChecked()
    {
      var payload = Model.Parse("<model xmlns='" + Ns + "'><schema>" +
        "<fielddef name='code' mediatype='text/plain'><regex>^[A-Z]+$</regex><mandatory/></fielddef>" +
        "<fielddef name='flag' mediatype='text/plain' xsdtype='boolean'/>" +
        "<fielddef name='when' mediatype='text/plain' xsdtype='dateTime'/>" +
        "<fielddef name='line' mediatype='text/plain' xsdtype='normalizedString'/></schema></model>").CreatePayload();
      var sink = new Sink();
      Assert.False(payload.IsValid(sink));
      // With nothing set, only the mandatory code field fails; empty optional fields pass their
      // type checks.
      Assert.Contains("mandatory", sink.Failures.Single().ErrorMessage);

      // Each value breaks one rule. Lower case fails ^[A-Z]+$, "yes" is not an XSD boolean, month
      // 13 is not a dateTime, and a line feed is not allowed in a normalizedString.
      payload.SetFieldValue("code", "ab");
      payload.SetFieldValue("flag", "yes");
      payload.SetFieldValue("when", "2020-13-01T00:00:00Z");
      payload.SetFieldValue("line", "a\nb");
      sink = new Sink();
      payload.IsValid(sink);
      Assert.Equal(new[] { "code", "flag", "when", "line" }, sink.Failures.Select(f => f.FieldName));

      payload.SetFieldValue("code", "AB");
      payload.SetFieldValue("flag", "false");
      payload.SetFieldValue("when", "2020-12-01T10:00:00Z");
      payload.SetFieldValue("line", "a b");
      // The corrected values clear all four failures.
      Assert.True(payload.IsValid());
    }

    [Fact]
    public void PublishingAndIndexingVariablesComeFromBoundScalars()
    {
      var payload = Model.Parse(ModelTests.ModelXml).CreatePayload();
      // Only bound scalars whose definition names a variable contribute. Each is keyed by that
      // variable name and carries its current or default value.
      Assert.Equal(new Dictionary<string, string> { { "pv_title", "Hi" } }, payload.GetPublishingVariables());
      Assert.Equal(new Dictionary<string, string> { { "iv_num", "42" } }, payload.GetIndexingVariables());

      var rowModel = "<model xmlns='" + Ns + "'><schema><fielddef name='l'><listdef><schema>" +
        "<fielddef name='x'><publishingvariable>in_row</publishingvariable></fielddef></schema></listdef></fielddef></schema></model>";
      var withRow = Model.Parse(rowModel).CreatePayload();
      ((ListField)withRow["l"]).AddRow();
      // A variable defined on a field inside a list row is not collected.
      Assert.Empty(withRow.GetPublishingVariables());

      var twice = "<model xmlns='" + Ns + "'><schema><fielddef name='a'><publishingvariable>v</publishingvariable></fielddef>" +
        "<fielddef name='b'><publishingvariable>v</publishingvariable></fielddef></schema></model>";
      // Two fields naming the same variable make collection fail, and so does an unbound payload.
      Assert.Throws<InvalidOperationException>(() => Model.Parse(twice).CreatePayload().GetPublishingVariables());
      Assert.Throws<InvalidOperationException>(() => new Payload().GetPublishingVariables());
    }

    [Fact]
    public void FieldMapsAndViews()
    {
      var payload = Payload.Parse(PayloadXml);
      // Without subfields the map holds only top-level scalars and leaves the rows list out. With
      // subfields it adds path keys such as a/b.
      Assert.Equal(new[] { "title", "a", "img" }, payload.CreateFieldMap(false).Keys);
      var map = payload.CreateFieldMap(true);
      Assert.Equal("B", map["a/b"]);

      var created = Payload.CreateFromFieldMap(map);
      Assert.Equal("B", created.GetFieldValue("a/b"));
      // A key with a row step can't be turned back into a payload.
      Assert.Throws<ArgumentException>(() => Payload.CreateFromFieldMap(new Dictionary<string, string> { { "rows/#0", "x" } }));

      var model = Model.Parse(ModelTests.ModelXml);
      var bound = model.CreatePayload();
      var view = model.Views["main"];
      // Fields come in the view's order, num before title, not in the model's order.
      Assert.Equal(new[] { "num", "title" }, bound.GetFieldsByView(view).Select(f => f.Name));
      Assert.True(bound.IsFieldInView("title", view));
      Assert.False(bound.IsFieldInView("color", view));
      // A view that is not from the payload's model is rejected.
      Assert.Throws<ArgumentException>(() => bound.GetFieldsByView(new View(null, "other")));
    }

    [Fact]
    public void CloneUpdateAndMerge()
    {
      var payload = Payload.Parse(PayloadXml);
      // Clone copies deeply: changing the clone's subfield leaves the original's intact, and
      // extensions are copied along.
      var clone = payload.Clone();
      clone.SetFieldValue("a/b", "changed");
      Assert.Equal("B", payload.GetFieldValue("a/b"));
      Assert.Equal("f", clone["img"].Extensions.Single().Value);

      var source = Payload.Parse("<payload xmlns='" + Ns + "'><field name='title' id='n'><value>New</value><origin href='http://127.0.0.1/o'/></field>" +
        "<field name='rows'><list><payload><field name='x'><value>9</value></field></payload></list></field>" +
        "<field name='img'><ext xmlns='urn:x'>g</ext></field><field name='only'/></payload>");
      // Update takes the value, id and origin of each field both payloads share. It also replaces
      // lists and extensions.
      payload.Update(source);

      Assert.Equal("New", payload.GetFieldValue("title"));
      Assert.Equal("n", payload["title"].Id);
      Assert.Equal(new Uri("http://127.0.0.1/o"), payload["title"].Origin);
      // img had an origin, but the source's img has none, so the origin is cleared.
      Assert.Null(payload["img"].Origin);
      Assert.Equal("g", payload["img"].Extensions.Single().Value);
      var rows = ((ListField)payload["rows"]).Rows;
      Assert.Equal("9", payload.GetFieldValue("rows/#" + (rows.Count - 1) + "/x"));
      // The list ends with only the source's row, held as a copy rather than the same object.
      Assert.Single(rows);
      Assert.NotSame(((ListField)source["rows"]).Rows[0], rows[0]);
      // Fields that exist only in the source are not added.
      Assert.Null(payload["only"]);
      // Merge needs a field with the same name.
      Assert.Throws<ArgumentException>(() => payload["title"].Merge(new ScalarField("other")));

      var field = new ScalarField("title");
      // MergeField reads a serialised field from an XmlReader into an existing field.
      VdfSerializer.MergeField(field, XElement.Parse("<field xmlns='" + Ns + "' name='title'><value>M</value></field>").CreateReader());
      Assert.Equal("M", field.Value);
    }

    [Fact]
    public void AutoDescriptionOrdersTextThenNumbersThenBooleans()
    {
      var model = Model.Parse("<model xmlns='" + Ns + "'><schema>" +
        "<fielddef name='a' mediatype='text/plain'/><fielddef name='b' mediatype='" + MediaTypes.RichText + "'/>" +
        "<fielddef name='c' mediatype='" + MediaTypes.AssetImage + "'/><fielddef name='d' mediatype='text/plain'/>" +
        "<fielddef name='e' mediatype='text/plain'/><fielddef name='f' mediatype='" + MediaTypes.AssetImage + "'/></schema></model>");
      var payload = model.CreatePayload();
      payload.SetFieldValue("a", "Hello");
      payload.SetFieldValue("b", "<fo:block>Rich</fo:block>");
      payload.SetFieldValue("c", "GFX/a/Name".WrapInAtomEntry(MediaTypes.Image));
      payload.SetFieldValue("d", "true");
      payload.SetFieldValue("e", "42");
      // f holds text that is not well-formed XML.
      payload.SetFieldValue("f", "<broken");

      // Text parts come first: Hello, then Rich from the FO block, then Name as the image path's
      // last segment. Then 42, then true, and the unreadable f adds nothing.
      Assert.Equal("Hello/Rich/Name/42/true", payload.GetAutoDescription());
      Assert.Equal("GFX/a/Name", payload.GetFieldValue("c").ExtractAtomContentValue(MediaTypes.Image));
      // Asking for the video media type finds no matching content and yields null.
      Assert.Null(payload.GetFieldValue("c").ExtractAtomContentValue(MediaTypes.Video));
    }

    /// <summary>
    /// Collects every failure and never asks the validator to stop, so all broken fields are
    /// reported.
    /// </summary>
    internal class Sink : IValidationFailureSink
    {
      public readonly List<ValidationFailure> Failures = new List<ValidationFailure>();
      public bool StopValidating { get { return false; } }
      public void ValidationFailed(ValidationFailure failure) { Failures.Add(failure); }
    }
  }
}
