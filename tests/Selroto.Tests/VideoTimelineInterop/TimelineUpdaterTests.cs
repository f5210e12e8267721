/*
 * Tests that the timeline updater posts a timeline to the update service only when a service URI
 * is configured, and otherwise hands the timeline back unchanged. A recording asset mediator
 * stands in for HTTP, so no request leaves the process.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Selroto.VideoTimeline.Interop.Wpf;
using Selroto.Web.OpenSearch;
using Xunit;

namespace Selroto.Tests.VideoTimelineInterop
{
  /// <summary>The optional timeline update service step of loading.</summary>
  public class TimelineUpdaterTests
  {
    /// <summary>
    /// Implements only the post the updater uses: it records the URI and returns a fixed reply
    /// element. Every other member throws NotSupportedException, so an unexpected call fails the
    /// test.
    /// </summary>
    sealed class RecordingAssetMediator : IAssetMediator
    {
      public readonly List<Uri> Posts = new List<Uri>();
      public readonly XElement Reply = new XElement("updated");

      public Task<XElement> PostPlayableRelativeTimelineAsync(Uri uri, XElement timeline, CancellationToken cancel)
      {
        Posts.Add(uri);
        return Task.FromResult(Reply);
      }

      public IObservable<WebResponse> SavePlayableRelativeTimeline(Uri uri, XElement timeline) { throw new NotSupportedException(); }
      public IObservable<WebResponse> PostPlayableRelativeTimeline(Uri uri, XElement timeline) { throw new NotSupportedException(); }
      public Task<XElement> SavePlayableRelativeTimelineAsync(Uri uri, XElement timeline, CancellationToken cancel) { throw new NotSupportedException(); }
      public Task<AssetItem> FetchAssetEntryAsync(Uri uri) { throw new NotSupportedException(); }
      public Task<AssetItem> FetchAssetEntryAsync(Uri uri, CancellationToken cancellationToken) { throw new NotSupportedException(); }
    }

    [Fact]
    public async Task PostsToTheServiceOnlyWhenOneIsConfigured()
    {
      var mediator = new RecordingAssetMediator();
      var timeline = new XElement("timeline");

      // An empty URI means no service: Update returns the very same element and posts nothing.
      var unconfigured = new PlayableRelativeTimelineUpdater(mediator, "");
      Assert.False(unconfigured.HasUpdateServiceUri);
      Assert.Same(timeline, await unconfigured.Update(timeline, CancellationToken.None));
      Assert.Empty(mediator.Posts);

      // The port-1 address is never contacted, since the mediator only records it.
      var configured = new PlayableRelativeTimelineUpdater(mediator, "http://127.0.0.1:1/tus");
      // The service's reply replaces the timeline.
      Assert.Same(mediator.Reply, await configured.Update(timeline, CancellationToken.None));
      Assert.Equal(new[] { new Uri("http://127.0.0.1:1/tus") }, mediator.Posts);
      // A null timeline is refused even when a service is configured.
      await Assert.ThrowsAsync<ArgumentNullException>(() => configured.Update(null, CancellationToken.None));
    }
  }
}
