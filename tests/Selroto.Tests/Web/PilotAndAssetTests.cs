/*
 * Exercises the pilot data-element service, the converters between pilot objects and syndication
 * items, payload PUT and GET on the asset service, and asset metadata extraction.
 * DataElementServer keeps entries in a dictionary keyed by request path. A POST gets the next
 * number, has its Atom id, pilotdbid and self link rewritten, and is stored; a PUT stores the body
 * as sent; GETs read back one stored entry or a feed of all of them. TitleModel is the three-field
 * model shared by the payloads and the metadata server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;
using Selroto.Data.Models;
using Selroto.Vdf;
using Selroto.Vdf.Modeling;
using Selroto.Web.Converters;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;
using Selroto.Web.Utilities;
using Xunit;

namespace Selroto.Tests.Web
{
  /// <summary>
  /// Pilot data elements over Atom, payloads of the asset service and asset metadata, against a
  /// data-element server that stores the entries put to it and numbers the ones posted to it.
  /// </summary>
  public class PilotAndAssetTests
  {
    private const string Vdf = "http://www.selroto.com/types";
    private static readonly XNamespace AtomNs = AtomPubTests.Atom;
    private static readonly XNamespace VaExt = "http://www.selroto.com/atom-ext";

    /// <summary>
    /// Three plain-text fields; note has no label.
    /// </summary>
    private static readonly Model TitleModel = Model.Parse(
      "<model xmlns='" + Vdf + "'><schema><fielddef name='title' mediatype='text/plain' label='Title'/>" +
      "<fielddef name='author' mediatype='text/plain' label='Author'/><fielddef name='note' mediatype='text/plain'/></schema></model>");

    private static HttpStandIn DataElementServer()
    {
      // Keyed by request path, so a PUT to a stored path overwrites that entry. Numbering uses
      // Count + 1, which stays unique because nothing is removed.
      var stored = new Dictionary<string, string>();
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        // The match is on the path alone, so the listing with a template query in the first test
        // gets every stored element.
        if (request.Method == "GET" && request.Path == "/dataelements")
          return Reply.Xml("<feed xmlns='" + AtomNs + "'><id>urn:elements</id><title>elements</title><updated>2020-01-01T00:00:00Z</updated>" +
            string.Concat(stored.Values) + "</feed>");
        // Paths that were never stored get a null reply.
        if (request.Method == "GET")
          return stored.ContainsKey(request.Path) ? Reply.Xml(stored[request.Path], "application/atom+xml;type=entry") : null;
        // The posted entry must carry an Atom id, a pilotdbid element in the atom-ext namespace
        // and exactly one self link, or the rewrite below throws.
        var entry = XDocument.Load(new MemoryStream(request.Body)).Root;
        var path = request.Method == "POST" ? "/dataelements/" + (stored.Count + 1) : request.Path;
        if (request.Method == "POST")
        {
          var id = path.Split('/').Last();
          // The first POST becomes /dataelements/1, with id urn:dataelement:dbid:1 and pilotdbid
          // 1, which matches the InstanceId the first test expects.
          entry.Element(AtomNs + "id").Value = "urn:dataelement:dbid:" + id;
          entry.Element(VaExt + "pilotdbid").Value = id;
          entry.Elements(AtomNs + "link").Single(l => (string)l.Attribute("rel") == "self").SetAttributeValue("href", new Uri(server.Base, path));
        }
        // The reply is the stored text, so the client sees the server-assigned id and self link.
        stored[path] = entry.ToString(SaveOptions.DisableFormatting);
        return new Reply(request.Method == "POST" ? 201 : 200, "application/atom+xml;type=entry", stored[path]);
      });
      return server;
    }

    [Fact]
    public void TemplateIsSavedAsDataElementThenOverwrittenAndRead()
    {
      using (var server = DataElementServer())
      {
        var template = new Template
        {
          TemplateId = "7", Description = "Lower third", Model = TitleModel,
          TemplateUri = server.At("templates/7"), SaveElementUri = server.At("dataelements")
        };
        var payload = new Payload(TitleModel);
        payload.SetFieldValue("title", "Hello");
        var pilot = new PilotSyndicationServiceAsync(new SyndicationServiceAsync(server.Base));

        // Saving posts once to SaveElementUri. The returned element's edit link is then the target
        // of the PUT, as the recorded non-GET requests show.
        var saved = pilot.SaveTemplateAsDataElement(template, payload, "Evening news").Wait();
        saved.Description = "Late news";
        saved.Payload.SetFieldValue("title", "Bye");
        pilot.OverwriteDataElement(saved).Wait();
        var read = pilot.GetDataElement(server.At("dataelements/1")).Wait();
        // GetDataElements yields an observable; ToEnumerable blocks for its items, and Single
        // expects exactly one stored element.
        var listed = pilot.GetDataElements(server.At("dataelements?template=7")).ToEnumerable().Single();

        Assert.Equal(new[] { "POST /dataelements", "PUT /dataelements/1" },
          server.Requests.Where(r => r.Method != "GET").Select(r => r.Method + " " + r.Path));
        Assert.Equal("1", saved.InstanceId);
        Assert.Equal("7", saved.TemplateId);
        Assert.Equal(server.At("dataelements/1"), saved.EditUri);
        Assert.Equal("Late news", read.Description);
        Assert.Equal("Bye", read.Payload.GetFieldValue("title"));
        Assert.Equal(server.At("templates/7"), read.TemplateUri);
        Assert.Equal("Late news", listed.Description);
        Assert.Equal(server.At("dataelements/1"), listed.DataElementUri);
      }
    }

    [Fact]
    public void ConvertersBetweenPilotObjectsAndEntries()
    {
      // No server is involved here: the site URI only prefixes the links the converters build.
      var site = new Uri("http://127.0.0.1/pilot/");
      var element = new DataElement { InstanceId = "5", TemplateId = "7", Description = "Score", ContinueCount = "2" };

      var item = element.ToSyndicationItem(site);
      var back = item.ToDataElement();
      // The instance id is still read back after the pilotdbid extension is removed, so the
      // conversion does not rely on that extension alone.
      item.ElementExtensions.Remove(item.ElementExtensions.Single(e => e.OuterName == "pilotdbid"));
      var template = new SyndicationItem { Id = "urn:template:dbid:7", Title = new TextSyndicationContent("t") };
      template.Links.Add(new SyndicationLink(new Uri(site, "help")));
      template.Links.Add(new SyndicationLink(new Uri(site, "templates/7")) { RelationshipType = "self" });

      Assert.Equal("urn:dataelement:dbid:5", item.Id);
      // Links come out in exactly this order, and the thumbnail extension is the first element
      // extension.
      Assert.Equal(new[] { "self", "alternate", "template", "thumbnailfeed" }, item.Links.Select(l => l.RelationshipType));
      Assert.Equal("thumbnail", item.ElementExtensions.First().OuterName);
      Assert.Equal("5", back.InstanceId);
      Assert.Equal(new Uri(site, "dataelements/5/thumb"), back.ThumbnailUri);
      Assert.Equal(new Uri(site, "templates/7"), back.TemplateUri);
      Assert.Equal("5", item.ToDataElement().InstanceId);
      // A template item holding only an id, a title, an untyped link and a self link is rejected
      // with InvalidOperationException.
      Assert.Throws<InvalidOperationException>(() => template.ToTemplate());
      // An object-based template round-trips without an update script, and its URI is rebuilt as
      // templates/7 under the site.
      var withoutScript = new Template { TemplateId = "7", Description = "t", IsObjectBased = true }.ToSyndicationItem(site).ToTemplate();
      Assert.False(withoutScript.HasUpdateScript);
      Assert.Equal(new Uri(site, "templates/7"), withoutScript.TemplateUri);
      Assert.Equal(new Uri(site, "tags/news"), new Tag { Id = "news", Name = "News" }.ToSyndicationItem(site).GetSelfLink());
      // External ids join the template, concept and variant with hyphens after the
      // urn:external:dbid: prefix.
      Assert.Equal("urn:external:dbid:7-A-B", new ExternalId { TemplateId = "7", ConceptName = "A", VariantName = "B" }.ToSyndicationItem(site).Id);
    }

    [Fact]
    public void PayloadIsPutToTheAssetServiceAndReadBack()
    {
      // The handler keeps the last PUT body and returns it for every request, labelled as a
      // payload; before any PUT it answers with an empty body.
      var stored = string.Empty;
      using (var server = new HttpStandIn(request =>
      {
        if (request.Method == "PUT") stored = request.Text;
        return Reply.Xml(stored, "application/vnd.selroto.payload+xml");
      }))
      {
        var assets = new AssetSyndicationServiceAsync(new SyndicationServiceAsync(server.Base));
        var payload = new Payload(TitleModel);
        payload.SetFieldValue("title", "Hello");

        // PUT and GET use the same URI, so the payload that is read is exactly what the service
        // serialised.
        assets.PutPayload(payload, server.At("assets/1/payload")).Wait();
        var read = assets.GetPayload(server.At("assets/1/payload")).Wait();

        Assert.Equal("Hello", read.GetFieldValue("title"));
      }
    }

    /// <summary>
    /// The entry has a describedby link to the given URI, media dimensions of 640 by 360 and a
    /// duration of 90. Its content element's type decides whether it is treated as an image or a
    /// video.
    /// </summary>
    private static AssetItem Asset(Uri describedBy, string type)
    {
      return new AssetItem(SyndicationItem.Load(XmlReader.Create(new StringReader(
        "<entry xmlns='" + AtomNs + "' xmlns:media='http://search.yahoo.com/mrss/'><id>urn:a</id><title>Sunset</title>" +
        "<updated>2020-01-02T03:04:05Z</updated><category term='asset'/><link rel='describedby' href='" + describedBy + "'/>" +
        "<media:thumbnail url='http://127.0.0.1/t'/><media:content url='http://127.0.0.1/m' width='640' height='360' duration='90'/>" +
        "<content type='" + type + "' src='http://127.0.0.1/m'/></entry>"))));
    }

    [Fact]
    public void AssetMetaDataBecomesAPayload()
    {
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        // The payload names its model by URI, so extraction also fetches /model. Fields here are
        // listed as author, note, title.
        if (request.Path == "/meta")
          return Reply.Xml("<payload model='" + server.At("model") + "' xmlns='" + Vdf + "'><field name='author'><value>Ann</value></field>" +
            "<field name='note'/><field name='title'><value>Sunset</value></field></payload>", "application/vnd.selroto.payload+xml");
        return request.Path == "/model" ? Reply.Xml(TitleModel.ToString(), "application/vnd.selroto.model+xml") : null;
      });
      // The extractor leaves its readers open, so each asset has a server (a connection pool) of its own.
      using (server)
      using (var other = new HttpStandIn(request => null))
      {
        // Field names follow the model order, title then author, and note (empty here and
        // unlabelled in the model) is absent. The entry's modified date and dimensions follow,
        // with no duration for the image.
        var image = AssetMetaDataExtractor.ExtractMetaData(Asset(server.At("meta"), "image/png"));
        // The other server answers nothing, so the video gets only fields taken from the entry
        // itself, including a duration: 90 becomes 00:01:30, one minute thirty seconds.
        var video = AssetMetaDataExtractor.ExtractMetaData(Asset(other.At("missing"), "video/mp4"));

        Assert.Equal(new[] { "title", "author", "atom.entry.modified-date", "atom.entry.dimensions" }, image.Fields.Select(f => f.Name));
        Assert.Equal("Ann", image.GetFieldValue("author"));
        Assert.Equal(new[] { "atom.entry.title", "atom.entry.modified-date", "atom.entry.dimensions", "atom.entry.duration" }, video.Fields.Select(f => f.Name));
        Assert.Equal("00:01:30", video.GetFieldValue("atom.entry.duration"));
        Assert.Equal("640 x 360", video.GetFieldValue("atom.entry.dimensions"));
      }
    }
  }
}
