/*
 * Tests of the VDF model classes. A model is parsed from XML and its field definitions, type
 * definitions, views, actions and scene info are read back. The model is then written out twice:
 * once from its parsed source and once after being rebuilt with Redefine. Other tests check which
 * schemas, views and actions Parse rejects, how MergedWith and AddOrReplace combine the fields of
 * two models, and that derived models keep scene info and the mandatory flag. Every model document
 * here is placed in the namespace held by Ns, and written elements are looked up in it too.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Xunit;

namespace Selroto.Tests.Vdf
{
  public class ModelTests
  {
    /// <summary>
    /// Being internal, this constant and ModelXml can also be used from other test classes in this
    /// assembly.
    /// </summary>
    internal const string Ns = "http://www.selroto.com/types";

    /// <summary>A model with one of each: typedef, limited choice with a sub-choice, collection
    /// with applied sub fields, list with counts, publishing/indexing variables, action, view, scene info.</summary>
    internal const string ModelXml =
      "<model xmlns='" + Ns + "'><schema>" +
      "<typedef name='short' mediatype='text/plain' xsdtype='string'><maxlength>5</maxlength></typedef>" +
      "<fielddef name='title' localtype='short' label='Title'><value>Hi</value><publishingvariable>pv_title</publishingvariable></fielddef>" +
      "<fielddef name='color' mediatype='text/plain'><choice scope='limit'>" +
      "<alternative label='Red'><value>red</value></alternative>" +
      "<alternative label='More'><subchoice label='Shades'><alternative><value>blue</value></alternative></subchoice></alternative>" +
      "</choice><value>red</value></fielddef>" +
      "<fielddef name='story' mediatype='text/plain'><choice scope='suggest'><collection src='http://127.0.0.1/feed' select='content'/></choice>" +
      "<applysubfields/><fielddef name='a' mediatype='text/plain'/></fielddef>" +
      "<fielddef name='rows'><listdef><maximumcount>3</maximumcount><minimumcount>1</minimumcount>" +
      "<schema><fielddef name='x' mediatype='text/plain'/></schema></listdef></fielddef>" +
      "<fielddef name='num' mediatype='text/plain' xsdtype='integer'><value>42</value><indexingvariable>iv_num</indexingvariable></fielddef>" +
      "</schema>" +
      "<action label='Go'><updateservice href='http://127.0.0.1/update'/></action>" +
      "<view type='main' label='Main'><fieldref name='num'/><fieldref name='title'/></view>" +
      "<sceneinfo><scenepath>GFX/Lower</scenepath></sceneinfo></model>";

    [Fact]
    public void ReadModelAndWriteItBack()
    {
      var model = Model.Parse(ModelXml);

      // Field order follows the document order of the fielddef elements, and the typedef element
      // does not count as a field.
      Assert.Equal(new[] { "title", "color", "story", "rows", "num" }, model.FieldDefinitions.Select(f => f.Name));
      var title = model.FieldDefinitions[0];
      // title takes its type from the named typedef 'short' through localtype, so its MaxLength of
      // 5 comes from that typedef's maxlength element.
      Assert.Equal(5, title.TypeDef.MaxLength);
      Assert.Equal("Title", title.DisplayAttributes.Label);
      // The second alternative of color has no value of its own; its subchoice holds the 'blue'
      // alternative, reached as Alternatives[1].SubChoice.Alternatives[0].
      var color = model.FieldDefinitions[1].TypeDef.Choice;
      Assert.Equal(ChoiceScope.Limit, color.Scope);
      Assert.Equal("blue", color.Alternatives[1].SubChoice.Alternatives[0].Value);
      var story = model.FieldDefinitions[2].TypeDef;
      // applysubfields sits on the fielddef, yet it is expected on the choice's collection source,
      // and select='content' is expected as FeedSelectMode.Content on the typedef.
      Assert.True(story.Choice.CollectionSource.ApplySubfields);
      Assert.Equal(FeedSelectMode.Content, story.FeedSelectMode);
      var rows = model.FieldDefinitions[3].TypeDef;
      // A listdef carries a nested schema, read as a separate row model with its own fields, here
      // only x.
      Assert.Equal(new[] { "x" }, rows.RowModel.FieldDefinitions.Select(f => f.Name));
      Assert.Equal("Go", model.UpdateActions.Single().DisplayAttributes.Label);
      // View fields keep the order of the fieldref elements (num before title), not the schema
      // order.
      Assert.Equal(new[] { "num", "title" }, model.Views["main"].FieldDefinitions.Keys);
      Assert.Equal("GFX/Lower", model.SceneInfo.ScenePath);

      // A parsed model is written from its source; a rebuilt one through the model builder.
      Assert.True(XNode.DeepEquals(XElement.Parse(ModelXml), XElement.Parse(model.ToString())));
      // Comparing each field's ToString checks whole fields at once. The asserts after it check
      // values the rebuild must carry through on their own: the select mode, now read from
      // CollectionSource.Mode, the list counts and the publishing variable.
      var again = Model.Parse(model.Redefine(model.FieldDefinitions).ToString());
      Assert.Equal(model.FieldDefinitions.Select(f => f.ToString()), again.FieldDefinitions.Select(f => f.ToString()));
      Assert.Equal(FeedSelectMode.Content, again.FieldDefinitions[2].TypeDef.Choice.CollectionSource.Mode);
      Assert.Equal(3, again.FieldDefinitions[3].TypeDef.MaximumCount);
      Assert.Equal(1, again.FieldDefinitions[3].TypeDef.MinimumCount);
      Assert.Equal(new[] { "pv_title" }, again.FieldDefinitions[0].PublishingVariables);

      // A typedef shared by two fields is written once.
      var shared = Model.Parse("<model xmlns='" + Ns + "'><schema><typedef name='short' mediatype='text/plain'><maxlength>5</maxlength><regex>a+</regex></typedef>" +
        "<fielddef name='a' localtype='short'/><fielddef name='b' localtype='short'/></schema></model>");
      // Both fields use localtype 'short', so the rebuilt model must hold a single typedef. Single
      // throws if it was written once per field, and its children must keep the order maxlength,
      // then regex.
      var typedef = XElement.Parse(shared.Redefine(shared.FieldDefinitions).ToString()).Descendants(XName.Get("typedef", Ns)).Single();
      Assert.Equal(new[] { "maxlength", "regex" }, typedef.Elements().Select(e => e.Name.LocalName));
    }

    [Fact]
    public void ListConstraintsKeepMinimumAndMaximumApart()
    {
      // Field 3 of ModelXml is rows, with maximumcount 3 and minimumcount 1; the two differing
      // values reveal whether the counts get swapped.
      var constraints = Model.Parse(ModelXml).FieldDefinitions[3].TypeDef.ListConstraints;
      Assert.Equal(3, constraints.MaximumCount);
      Assert.Equal(1, constraints.MinimumCount);
    }

    /// <summary>
    /// Cases, each wrapped in a model element in Ns: an unknown localtype, a duplicate typedef
    /// name, a choice without scope, fromatom without and with a select, collection selects 'link'
    /// and an unknown value, a view with type and name, an action without label and an action
    /// without a service.
    /// </summary>
    [Theory]
    [InlineData("<schema><fielddef name='a' localtype='nope'/></schema>")]
    [InlineData("<schema><typedef name='t'/><typedef name='t'/></schema>")]
    [InlineData("<schema><fielddef name='a'><choice><alternative><value>v</value></alternative></choice></fielddef></schema>")]
    [InlineData("<schema><fielddef name='a'><fromatom/></fielddef></schema>")]
    [InlineData("<schema><fielddef name='a'><fromatom select='title'/></fielddef></schema>")]
    [InlineData("<schema><fielddef name='a'><choice scope='suggest'><collection src='http://h/f' select='link'/></choice></fielddef></schema>")]
    [InlineData("<schema><fielddef name='a'><choice scope='suggest'><collection src='http://h/f' select='nosuch'/></choice></fielddef></schema>")]
    [InlineData("<view type='t' name='n'/>")]
    [InlineData("<action><updateservice href='http://h/u'/></action>")]
    [InlineData("<action label='x'/>")]
    public void BadSchemasViewsAndActionsAreRejected(string content)
    {
      // ThrowsAny accepts ArgumentException or any subclass of it, so a case may fail with a more
      // specific argument exception.
      Assert.ThrowsAny<ArgumentException>(() => Model.Parse("<model xmlns='" + Ns + "'>" + content + "</model>"));
    }

    [Fact]
    public void ViewReferringToAnUnknownFieldIsRejected()
    {
      // Assert.Throws matches the exact type, so an unknown fieldref must fail with
      // InvalidOperationException itself.
      Assert.Throws<InvalidOperationException>(() => Model.Parse("<model xmlns='" + Ns + "'><view name='v'><fieldref name='x'/></view></model>"));
    }

    [Fact]
    public void MergedWithKeepsTheFirstModelAndAddsTheRest()
    {
      // Both models define 'a' with a different media type, default value and sub field, and
      // second adds 'b' ahead of its own 'a'.
      var first = Model.Parse("<model xmlns='" + Ns + "'><schema><fielddef name='a' mediatype='text/plain'><value>1</value><fielddef name='s1'/></fielddef></schema></model>");
      var second = Model.Parse("<model xmlns='" + Ns + "'><schema><fielddef name='b'/><fielddef name='a' mediatype='image/png'><value>2</value><fielddef name='s2'/></fielddef></schema></model>");

      // The merge keeps first's 'a' with its value '1' and media type, puts 'b' after it, and
      // joins the sub fields of both definitions of 'a' as s1, s2.
      var merged = first.MergedWith(second);

      Assert.Equal(new[] { "a", "b" }, merged.FieldDefinitions.Select(f => f.Name));
      Assert.Equal("1", merged.FieldDefinitions[0].DefaultValue);
      Assert.Equal("text/plain", merged.FieldDefinitions[0].TypeDef.MediaType);
      Assert.Equal(new[] { "s1", "s2" }, merged.FieldDefinitions[0].SubFieldDefs.Select(f => f.Name));

      // AddOrReplace with an existing name replaces that field in place: 'a' stays first but now
      // has second's value '2'. With a new name, 'c', the field is appended.
      var replaced = merged.AddOrReplace(second.FieldDefinitions[1]).AddOrReplace(new FieldDef("c", TypeDef.Plaintext));
      Assert.Equal(new[] { "a", "b", "c" }, replaced.FieldDefinitions.Select(f => f.Name));
      Assert.Equal("2", replaced.FieldDefinitions[0].DefaultValue);
    }

    [Fact]
    public void DerivedModelsKeepSceneInfoAndWriteTheirOwnFields()
    {
      var model = Model.Parse(ModelXml);

      // A model built by AddOrReplace keeps the scene info of its source, and its ToString writes
      // the added field, which parses back as the last field.
      var replaced = model.AddOrReplace(new FieldDef("extra", TypeDef.Plaintext));
      Assert.Equal("GFX/Lower", replaced.SceneInfo.ScenePath);
      Assert.Equal("extra", Model.Parse(replaced.ToString()).FieldDefinitions.Last().Name);

      // Merging ModelXml with itself leaves title without sub field defaults, and Clone keeps the
      // name.
      var merged = model.MergedWith(Model.Parse(ModelXml)).FieldDefinitions[0];
      Assert.Empty(merged.SubFieldDefaultValueMap);
      Assert.Equal("title", merged.Clone().Name);

      // CloneOptions gives editable settings taken from the field. Changing them affects only the
      // clone built from them: the original title stays not uppercase, and the clone has the
      // original publishing variable followed by the added one.
      var options = model.FieldDefinitions[0].CloneOptions();
      options.SpecifyUppercase(true);
      options.PublishingVariables.Add("pv_more");
      var upper = model.FieldDefinitions[0].Clone(options);
      Assert.True(upper.Uppercase);
      Assert.Equal(new[] { "pv_title", "pv_more" }, upper.PublishingVariables);
      Assert.False(model.FieldDefinitions[0].Uppercase);
    }

    [Fact]
    public void MandatoryStaysWhenAMergedModelIsWrittenAndReadAgain()
    {
      // Only headline is mandatory; merging adds extra, and the merged model is written and parsed
      // again before Mandatory is read.
      var model = Model.Parse("<model xmlns='" + Ns + "'><schema><fielddef name='headline' mediatype='text/plain'><mandatory/></fielddef></schema></model>");
      var other = Model.Parse("<model xmlns='" + Ns + "'><schema><fielddef name='extra' mediatype='text/plain'/></schema></model>");

      var again = Model.Parse(model.MergedWith(other).ToString());

      Assert.True(again.FieldDefinitions[0].Mandatory);
      // A fresh payload leaves the mandatory headline without a value, and IsValid is expected to
      // report that.
      Assert.False(again.CreatePayload().IsValid());
    }
  }
}
