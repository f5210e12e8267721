/*
 * Sends a timeline to an optional update service and returns the service's version, or returns the
 * input unchanged when no service is configured. The service URI is parsed once in the
 * constructor, and a null or empty string means there is no service.
 */
using System;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VideoTimeline.Interop.Wpf
{
	class PlayableRelativeTimelineUpdater
	{
		readonly IAssetMediator assetMediator;
		readonly Uri timelineUpdateServiceUri;


		public PlayableRelativeTimelineUpdater(IAssetMediator assetMediator, string timelineUpdateServiceUri)
		{
			if (!string.IsNullOrEmpty(timelineUpdateServiceUri))
			{
				// A non-empty but invalid string throws UriFormatException during construction.
				this.timelineUpdateServiceUri = new Uri(timelineUpdateServiceUri);
			}
			this.assetMediator = assetMediator;
		}

		public Uri TimelineUpdateServiceUri
		{
			get { return timelineUpdateServiceUri; }
		}

		public bool HasUpdateServiceUri
		{
			get { return this.TimelineUpdateServiceUri != null; }
		}

		public async Task<XElement> Update(XElement playableRelativeTimeline, CancellationToken cancel)
		{
			if (playableRelativeTimeline == null)
			{
				throw new ArgumentNullException("playableRelativeTimeline");
			}

			return await PostPlayableRelativeTimeline(playableRelativeTimeline, cancel);
		}

		private async Task<XElement> PostPlayableRelativeTimeline(XElement playableRelativeTimeline, CancellationToken cancel)
		{
			// Without a service URI, the same instance is returned and no request is made.
			return HasUpdateServiceUri
				? await assetMediator.PostPlayableRelativeTimelineAsync(TimelineUpdateServiceUri, playableRelativeTimeline, cancel)
				: playableRelativeTimeline;
		}
	}
}
