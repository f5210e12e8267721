/*
 * Tests the conversion between host database ids and payload URIs on the app server, and the id
 * stamping of entries in an outbound feed. URIs are built from the server's scheme, host and port
 * plus a path template whose {id} placeholders take the id. Any path on the configured server URL
 * is dropped.
 */
using System.Linq;
using System.Xml.Linq;
using Selroto.VideoTimeline.Interop.Wpf;
using Xunit;

namespace Selroto.Tests.VideoTimelineInterop
{
  /// <summary>Host database ids and payload URIs, both ways, and the id stamps of outbound entries.</summary>
  public class IdMediatorTests
  {
    static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
    static readonly XNamespace VaExt = "http://www.selroto.com/atom-ext";

    [Fact]
    public void ConvertsIdsToPayloadUrisOfTheAppServerAndBack()
    {
      var mediator = new IdMediator(new System.Uri("http://host:8177/rest/x"), "dataelements/{id}/payload");

      var uri = mediator.ConvertToUri("42");
      // The /rest/x path of the server URL is dropped; only its authority is combined with the
      // template.
      Assert.Equal("http://host:8177/dataelements/42/payload", uri);
      string id;
      Assert.True(mediator.TryConvertToDatabaseId(uri, out id));
      Assert.Equal("42", id);
      // A non-numeric id segment such as abc is refused, and the out value is set to null.
      Assert.False(mediator.TryConvertToDatabaseId("http://host:8177/dataelements/abc/payload", out id));
      Assert.Null(id);
    }

    [Fact]
    public void BuildsUrisFromTheServerAuthorityAndEveryPlaceholder()
    {
      var builder = new DataElementPayloadUriBuilder { PilotAppServerUrl = new System.Uri("https://app:9000/rest/param/value") };
      // With no template set, the builder uses dataelements/{id}/payload.
      Assert.Equal("https://app:9000/dataelements/7/payload", builder.BuildUri("7").ToString());

      builder.PathTemplate = "p/{id}/data/{id}";
      Assert.Equal("https://app:9000/p/8/data/8", builder.BuildUri("8").ToString());
      // The setter keeps only the scheme and authority of the URL it is given.
      Assert.Equal("https://app:9000/", builder.PilotAppServerUrl.ToString());
    }

    [Fact]
    public void StampsEachOutboundEntryWithExactlyOneId()
    {
      var mediator = new IdMediator(new System.Uri("http://host:8177/"), "dataelements/{id}/payload");
      // The first entry carries a payload-URI id, two stale pilotdb links, a payload link and two
      // stale pilotdbid elements. The second entry has an id that is not a payload URI.
      var feed = new XElement(Atom + "feed",
        new XElement(Atom + "entry", new XElement(Atom + "id", "http://host:8177/dataelements/42/payload"),
          new XElement(Atom + "link", new XAttribute("rel", "pilotdb"), "1"), new XElement(Atom + "link", new XAttribute("rel", "pilotdb"), "2"),
          new XElement(Atom + "link", new XAttribute("rel", "payload")),
          new XElement(VaExt + "pilotdbid", "1"), new XElement(VaExt + "pilotdbid", "2")),
        new XElement(Atom + "entry", new XElement(Atom + "id", "urn:other")));

      mediator.PrepareOutboundSecondaryEventFeed(feed);

      var entries = feed.Elements(Atom + "entry").ToList();
      var links = entries[0].Elements(Atom + "link").Where(l => (string)l.Attribute("rel") == "pilotdb").ToList();
      // The stale links are replaced by one pilotdb link holding 42, the id taken from the entry's
      // payload URI.
      Assert.Single(links);
      Assert.Equal("42", links[0].Value);
      Assert.Equal("pilot://dummy", (string)links[0].Attribute("href"));
      Assert.Equal(new[] { "42" }, entries[0].Elements(VaExt + "pilotdbid").Select(e => e.Value));
      // Two links remain: the new pilotdb link and the payload link.
      Assert.Equal(2, entries[0].Elements(Atom + "link").Count());
      // An entry whose id is not a payload URI is stamped with that id as it stands.
      Assert.Equal("urn:other", (string)entries[1].Element(VaExt + "pilotdbid"));
    }
  }
}
