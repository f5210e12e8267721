/*
 * Refreshes payload fields from the Atom entries their origins point at. Values, subfields and ids
 * are copied in, and failures are collected by field path. Entries are written as files into a
 * fresh temporary folder per fact, which Dispose deletes, or served over HTTP from a request
 * callback. RefreshModelXml defines fields that pull an entry's title, content, summary, alternate
 * link, author and thumbnail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Selroto.Tests.Web;
using Selroto.Vdf;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Networking;
using Xunit;

namespace Selroto.Tests.Vdf
{
  public class RefreshTests : IDisposable
  {
    private const string Ns = ModelTests.Ns;
    /// <summary>
    /// A suggest choice over a feed collection, where {0} picks the part of an entry that fills the
    /// field.
    /// </summary>
    private const string Feed = "<choice scope='suggest'><collection src='http://127.0.0.1/feed' select='{0}'/></choice>";

    /// <summary>
    /// story is capped at five characters and fills subfields from Atom parts. pack applies the
    /// subfields of a payload found in the content. img takes the title as an image entry, body
    /// takes the content, and plain has no feed.
    /// </summary>
    internal static readonly string RefreshModelXml =
      "<model xmlns='" + Ns + "'><schema>" +
      "<fielddef name='story' mediatype='text/plain'>" + string.Format(Feed, "title") + "<maxlength>5</maxlength>" +
      "<fielddef name='sum' mediatype='text/plain'><fromatom select='summary'/></fielddef>" +
      "<fielddef name='alt' mediatype='text/plain'><fromatom select='link' linkrel='alternate'/></fielddef>" +
      "<fielddef name='who' mediatype='text/plain'><fromatom select='authorname'/></fielddef>" +
      "<fielddef name='thumb' mediatype='text/plain'><fromatom select='thumbnail'/></fielddef></fielddef>" +
      "<fielddef name='pack' mediatype='text/plain'>" + string.Format(Feed, "content") + "<applysubfields/>" +
      "<fielddef name='a' mediatype='text/plain'/></fielddef>" +
      "<fielddef name='img' mediatype='" + MediaTypes.AssetImage + "'>" + string.Format(Feed, "title") + "</fielddef>" +
      "<fielddef name='body' mediatype='text/plain'>" + string.Format(Feed, "content") + "</fielddef>" +
      "<fielddef name='plain' mediatype='text/plain'/></schema></model>";

    /// <summary>
    /// A unique folder per instance keeps facts from seeing each other's files.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "vdf-refresh-" + Guid.NewGuid().ToString("N"));

    public RefreshTests()
    {
      Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
      Directory.Delete(dir, true);
    }

    /// <summary>An Atom entry whose self link points at itself, with a payload as content.</summary>
    internal static string Entry(string self, string content = null)
    {
      // Without explicit content the entry carries a payload whose field a is "A".
      return "<entry xmlns='http://www.w3.org/2005/Atom'><id>urn:e1</id><title>Breaking news</title><updated>2020-01-01T00:00:00Z</updated>" +
        "<summary>Sum</summary><author><name>Ann</name></author><link rel='alternate' href='http://127.0.0.1/a'/>" +
        "<link rel='self' type='application/atom+xml;type=entry' href='" + self + "'/>" +
        (content ?? "<content type='application/vnd.selroto.payload+xml'><payload xmlns='" + Ns + "'><field name='a'><value>A</value></field></payload></content>") +
        "</entry>";
    }

    internal static Uri WriteEntry(string dir, string name, string content = null)
    {
      // The file URI is also written as the entry's self link.
      var uri = new Uri(Path.Combine(dir, name));
      File.WriteAllText(uri.LocalPath, Entry(uri.AbsoluteUri, content));
      return uri;
    }

    [Fact]
    public void RefreshFillsLinkedFieldsFromTheirFileOrigin()
    {
      var origin = WriteEntry(dir, "e1.xml");
      var payload = Model.Parse(RefreshModelXml).CreatePayload();
      payload["story"].Origin = origin;
      payload["pack"].Origin = origin;
      payload["img"].Origin = origin;
      var failures = new Dictionary<string, string>();

      payload.UpdateAllLinkedFields(failures);

      // "Breaking news" is cut to "Break" by the five-character limit.
      Assert.Equal("Break", payload.GetFieldValue("story"));
      Assert.Equal("Sum", payload.GetFieldValue("story/sum"));
      Assert.Equal("http://127.0.0.1/a", payload.GetFieldValue("story/alt"));
      Assert.Equal("Ann", payload.GetFieldValue("story/who"));
      Assert.Equal("A", payload.GetFieldValue("pack/a"));
      Assert.Equal("Breaking news", payload.GetFieldValue("img").ExtractAtomContentValue(MediaTypes.Image));
      // Origin stays the file URI while Id takes the entry's id.
      Assert.Equal(origin, payload["story"].Origin);
      Assert.Equal("urn:e1", payload["story"].Id);
      // The entry has no thumbnail, so story/thumb is the only failure, keyed by its path.
      Assert.Equal(new[] { "story/thumb" }, failures.Keys);
    }

    [Fact]
    public void RefreshReportsUnreadableOriginsSourcesAndContent()
    {
      // e2's content points at a file through src, but only http and https sources are followed.
      var external = WriteEntry(dir, "e2.xml", "<content type='text/plain' src='" + new Uri(Path.Combine(dir, "e1.xml")).AbsoluteUri + "'/>");
      var payload = Model.Parse(RefreshModelXml).CreatePayload();
      payload["body"].Origin = external;
      // e3 carries plain text where pack expects a payload.
      payload["pack"].Origin = WriteEntry(dir, "e3.xml", "<content type='text/plain'>hello</content>");
      payload["story"].Origin = new Uri(Path.Combine(dir, "missing.xml"));
      var failures = new Dictionary<string, string>();

      payload.UpdateAllLinkedFields(failures);

      // Failures are keyed in model order: story, pack, body.
      Assert.Equal(new[] { "story", "pack", "body" }, failures.Keys);
      Assert.Contains("missing.xml", failures["story"]);
      Assert.Contains("not of the expected type", failures["pack"]);
      Assert.Contains("Only http and https", failures["body"]);
      // A field without an origin is left untouched.
      Assert.Null(payload["plain"].Origin);
    }

    [Fact]
    public void RefreshReadsAnHttpOrigin()
    {
      // The server answers each request with an entry whose self link is the requested URL.
      using (var http = new HttpStandIn(r => Reply.Xml(Entry(r.Url.AbsoluteUri))))
      {
        var url = http.At("entry/");
        var payload = Model.Parse(RefreshModelXml).CreatePayload();
        payload["story"].Origin = url;

        // Refreshes one field directly, with no failure dictionary.
        payload["story"].UpdateWithValuesFromOrigin();

        Assert.Equal("Break", payload.GetFieldValue("story"));
        Assert.Equal(url, payload["story"].Origin);
      }
    }

    [Fact]
    public void RefreshReadsXmlContentOfSeveralElements()
    {
      // The content holds two sibling elements in application/xml.
      var content = "<content type='application/xml'><p xmlns='urn:x'>a</p><p xmlns='urn:x'>b</p></content>";
      using (var http = new HttpStandIn(r => Reply.Xml(Entry(r.Url.AbsoluteUri, content))))
      {
        var payload = Model.Parse(RefreshModelXml).CreatePayload();
        payload["body"].Origin = http.At("entry/");
        var failures = new Dictionary<string, string>();

        payload["body"].UpdateWithValuesFromOrigin(failures);

        Assert.Empty(failures);
        // The elements are joined in order as serialised XML.
        Assert.Equal("<p xmlns=\"urn:x\">a</p><p xmlns=\"urn:x\">b</p>", payload.GetFieldValue("body"));
      }
    }
  }
}
