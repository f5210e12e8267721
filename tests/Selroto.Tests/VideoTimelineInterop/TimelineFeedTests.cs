using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Selroto.Tests.Web;
using Selroto.VideoTimeline.Controls.Wpf;
using Selroto.VideoTimeline.Interop.Wpf;
using Xunit;

namespace Selroto.Tests.VideoTimelineInterop
{
  /// <summary>The overlay timeline feed as saved and loaded, with payloads checked on the data server.</summary>
  public class TimelineFeedTests
  {
    static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

    [Fact]
    public async Task SavedTimelineLoadsBackAndFlagsDataElementsThatAreGone()
    {
      using (var server = new HttpStandIn(r => r.Path == "/p/1"
        ? Reply.Xml("<payload xmlns='http://www.selroto.com/types'><field name='title'><value>A</value></field></payload>")
        : new Reply(r.Path == "/p/2" ? 410 : 404, "application/atom+xml", "")))
      {
        var processor = new PlayableRelativeTimelineProcessor(new VdfService());
        var data = new PlayableRelativeTimelineData { Name = "Match", MarkIn = TimeSpan.FromSeconds(2), PosterFramePosition = TimeSpan.FromSeconds(3.25) };
        // Three items starting at 1.5, 3 and 4.5 seconds, each with its own payload path.
        foreach (var n in new[] { 1, 2, 3 })
          data.Items.Add(new SecondaryEventItem { Id = server.Base + "p/" + n, Description = "item " + n, TrackName = "MIDDLE",
                                                  StartTime = TimeSpan.FromSeconds(n * 1.5), Duration = TimeSpan.FromSeconds(5) });

        var feed = processor.SetBackgroundMediaLink(processor.ToXml(data), new Uri("http://assets/1"));
        // Setting the link again on a reparsed copy replaces the first background media link
        // instead of adding a second one.
        feed = processor.SetBackgroundMediaLink(XElement.Parse(feed.ToString()), new Uri("http://assets/2"));
        var loaded = await processor.LoadFromXmlAsync(feed, CancellationToken.None);

        Assert.Single(feed.Elements(Atom + "link"));
        Assert.Equal(new Uri("http://assets/2"), loaded.BackgroundMediaUrl);
        Assert.Equal("Match", loaded.Name);
        Assert.Equal(TimeSpan.FromSeconds(2), loaded.MarkIn);
        // MarkOut was never set, so it loads back as zero; the fractional 3.25 s poster frame
        // survives the round trip.
        Assert.Equal(TimeSpan.Zero, loaded.MarkOut);
        Assert.Equal(TimeSpan.FromSeconds(3.25), loaded.PosterFramePosition);
        Assert.Equal(data.Items.Select(i => i.Id + i.Description + i.TrackName + i.StartTime + i.Duration),
                     loaded.Items.Select(i => i.Id + i.Description + i.TrackName + i.StartTime + i.Duration));
        // Item 1's payload exists, while item 2 gets 410 and item 3 gets 404, so both are flagged.
        // The 410 case gives the "no longer exists" message.
        Assert.Equal(new[] { false, true, true }, loaded.Items.Select(i => i.HasPreviewError));
        Assert.Contains("no longer exists", loaded.Items[1].PreviewErrorMessage);
      }
    }

    [Fact]
    public async Task DataServerFailuresCarryTheirStatus()
    {
      // /model answers 404, /empty answers 200 with an empty body, and every other path answers
      // 503.
      using (var server = new HttpStandIn(r => new Reply(r.Path == "/model" ? 404 : r.Path == "/empty" ? 200 : 503, "application/atom+xml", "")))
      {
        var service = new VdfService();

        var missing = await Assert.ThrowsAsync<VdfServiceException>(() => service.GetModelAsync(server.At("model"), CancellationToken.None));
        var failing = await Assert.ThrowsAsync<VdfServiceException>(() => service.GetPayloadAsync(server.At("other"), CancellationToken.None));
        Assert.Equal(VdfServiceExceptionStatus.ModelDoesNotExist, missing.Status);
        Assert.Equal(VdfServiceExceptionStatus.Others, failing.Status);
        // An empty 200 answer gives a null payload rather than an exception.
        Assert.Null(await service.GetPayloadAsync(server.At("empty"), CancellationToken.None));
      }
    }
  }
}
