using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Selroto.Tests.Web;
using Selroto.VideoTimeline.Interop.Wpf;
using Xunit;

namespace Selroto.Tests.VideoTimelineInterop
{
  /// <summary>Asset entries in and timelines out, against the HTTP stand-in.</summary>
  public class AssetMediatorTests
  {
    static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

    static string AssetEntry(HttpStandIn server)
    {
      return "<entry xmlns='http://www.w3.org/2005/Atom' xmlns:media='http://search.yahoo.com/mrss/'><id>urn:asset:1</id><title>Goal</title>" +
        "<updated>2020-01-02T03:04:05Z</updated><link rel='self' href='" + server.At("assets/1") + "'/>" +
        "<link rel='overlay-timeline' href='" + server.At("assets/1/timeline") + "'/>" +
        "<media:group><media:content url='" + server.At("hi.mp4") + "' type='video/mp4' width='1920' duration='60'/>" +
        "<media:content url='" + server.At("lo.mp4") + "' type='video/mp4' width='640' duration='60'/></media:group></entry>";
    }

    [Fact]
    public async Task FetchesTheAssetEntryWithItsTimelineAndPreview()
    {
      // Declared before the using so the handler can reach server.At; the handler only runs once a
      // request arrives, after the assignment.
      HttpStandIn server = null;
      using (server = new HttpStandIn(r => r.Path == "/assets/1" ? Reply.Xml(AssetEntry(server)) : null))
      {
        var asset = await new AssetMediator().FetchAssetEntryAsync(server.At("assets/1"), CancellationToken.None);

        Assert.Equal("Goal", asset.Title);
        Assert.Equal(server.At("assets/1"), asset.AssetUri);
        Assert.Equal(server.At("assets/1/timeline"), asset.PlayableRelativeTimelineUri);
        // The preview is expected to be the 640-wide rendition rather than the 1920-wide one.
        Assert.Equal(server.At("lo.mp4"), asset.PreviewUri);
      }
    }

    [Fact]
    public async Task FetchFailsOnCancellationAndOnServerErrors()
    {
      using (var server = new HttpStandIn(r => new Reply(500, "application/atom+xml", "")))
      {
        // A 500 answer surfaces as WebException; an already-canceled token stops the fetch with
        // OperationCanceledException.
        await Assert.ThrowsAsync<WebException>(() => new AssetMediator().FetchAssetEntryAsync(server.At("assets/1")));
        await Assert.ThrowsAsync<OperationCanceledException>(
          () => new AssetMediator().FetchAssetEntryAsync(server.At("assets/1"), new CancellationToken(true)));
      }
    }

    [Fact]
    public async Task SendsTimelinesAsAtomFeedsWithoutByteOrderMark()
    {
      using (var server = new HttpStandIn(r => r.Path == "/bad" ? new Reply(409, "application/atom+xml", "") : Reply.Xml("<feed xmlns='http://www.w3.org/2005/Atom'><title>updated</title></feed>")))
      {
        var mediator = new AssetMediator();
        // The non-ASCII title checks that the body is sent as UTF-8.
        var timeline = new XElement(Atom + "feed", new XElement(Atom + "title", "ø"));

        // The observable variants are waited on for their single response, which is closed to free
        // the connection.
        mediator.SavePlayableRelativeTimeline(server.At("put"), timeline).Wait().Close();
        mediator.PostPlayableRelativeTimeline(server.At("post"), timeline).Wait().Close();
        var updated = await mediator.PostPlayableRelativeTimelineAsync(server.At("tus"), timeline, CancellationToken.None);
        // The 409 answer for /bad makes the async save throw, but the request still reaches the
        // server, so it is the fourth one recorded.
        await Assert.ThrowsAsync<HttpRequestException>(() => mediator.SavePlayableRelativeTimelineAsync(server.At("bad"), timeline, CancellationToken.None));

        Assert.Equal("updated", (string)updated.Element(Atom + "title"));
        Assert.Equal(new[] { "PUT", "POST", "POST", "PUT" }, server.Requests.ConvertAll(r => r.Method));
        foreach (var request in server.Requests)
        {
          // Spaces are removed so the check holds however the media type parameters are spaced.
          Assert.Equal("application/atom+xml;type=feed", request.Headers["Content-Type"].Replace(" ", ""));
          // A first byte of '<' means the body carries no byte order mark before the XML.
          Assert.Equal((byte)'<', request.Body[0]);
          Assert.Equal("ø", (string)XElement.Parse(System.Text.Encoding.UTF8.GetString(request.Body)).Element(Atom + "title"));
        }
      }
    }
  }
}
