using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;
using Selroto.VideoTimeline.Controls.Wpf;
using Selroto.Web.OpenSearch;
using Selroto.Web.Utilities;

namespace Selroto.VideoTimeline.Interop.Wpf
{
	/// <summary>
	/// Converts a playable relative timeline to and from its Atom feed. The feed links the
	/// background media (rel "related") and carries the name as title and the marks in the
	/// atom-ext namespace; each entry is a secondary event whose atom:id and payload link are the
	/// data element's payload URI, with layer, begin and duration (seconds) in atom-ext:
	/// <code>
	/// &lt;feed&gt;&lt;title&gt;name&lt;/title&gt;&lt;link rel="related" href="asset"/&gt;&lt;vaext:markin&gt;2&lt;/vaext:markin&gt;...
	///   &lt;entry&gt;&lt;id&gt;payload&lt;/id&gt;&lt;title&gt;description&lt;/title&gt;&lt;link rel="payload" href="payload"/&gt;
	///     &lt;vaext:layer&gt;MIDDLE&lt;/vaext:layer&gt;&lt;vaext:begin&gt;12.5&lt;/vaext:begin&gt;&lt;vaext:duration&gt;5&lt;/vaext:duration&gt;&lt;/entry&gt;&lt;/feed&gt;
	/// </code>
	/// </summary>
	class PlayableRelativeTimelineProcessor
	{
		internal const string BackgroundMediaRelation = RelationTypes.Related;
		static readonly XNamespace Atom = AssetSearchConstants.AtomNs;
		static readonly XNamespace VaExt = XNamespace.Get("http://www.selroto.com/atom-ext");

		readonly IVdfService vdfService;

		public PlayableRelativeTimelineProcessor(IVdfService vdfService)
		{
			this.vdfService = vdfService;
		}

		public XElement ToXml(PlayableRelativeTimelineData data)
		{
			var feed = new XElement(Atom + "feed",
				new XAttribute(XNamespace.Xmlns + "vaext", VaExt.NamespaceName),
				new XElement(Atom + "title", data.Name ?? string.Empty),
				new XElement(Atom + "updated", XmlConvertDate(DateTime.UtcNow)),
				new XElement(VaExt + "markin", Seconds(data.MarkIn)),
				new XElement(VaExt + "markout", Seconds(data.MarkOut)),
				new XElement(VaExt + "posterframe", Seconds(data.PosterFramePosition)));

			foreach (var item in data.Items)
			{
				feed.Add(new XElement(Atom + "entry",
					new XElement(Atom + "id", item.Id),
					new XElement(Atom + "title", item.Description ?? string.Empty),
					new XElement(Atom + "link", new XAttribute("rel", RelationTypes.Payload), new XAttribute("href", item.Id)),
					new XElement(VaExt + "layer", item.TrackName ?? string.Empty),
					new XElement(VaExt + "begin", Seconds(item.StartTime)),
					new XElement(VaExt + "duration", Seconds(item.Duration))));
			}

			return SetBackgroundMediaLink(feed, data.BackgroundMediaUrl);
		}

		/// <summary>
		/// Makes the feed link the given media as its background, replacing any earlier link. A
		/// null URL leaves the feed as it is.
		/// </summary>
		public XElement SetBackgroundMediaLink(XElement feed, Uri backgroundMediaUrl)
		{
			if (backgroundMediaUrl == null)
			{
				return feed;
			}
			feed.Elements(Atom + "link").Where(link => (string)link.Attribute("rel") == BackgroundMediaRelation).Remove();
			var backgroundLink = new XElement(Atom + "link",
				new XAttribute("rel", BackgroundMediaRelation), new XAttribute("href", backgroundMediaUrl.OriginalString));
			var title = feed.Element(Atom + "title");
			if (title != null)
			{
				title.AddAfterSelf(backgroundLink);
			}
			else
			{
				feed.AddFirst(backgroundLink);
			}
			return feed;
		}

		/// <summary>
		/// Reads the feed. An entry without an inline payload is checked against the data server:
		/// when its data element no longer exists, the item carries that as its preview error.
		/// </summary>
		public async Task<PlayableRelativeTimelineData> LoadFromXmlAsync(XElement feed, CancellationToken cancellationToken)
		{
			var link = feed.Elements(Atom + "link").FirstOrDefault(l => (string)l.Attribute("rel") == BackgroundMediaRelation);
			var data = new PlayableRelativeTimelineData
			{
				BackgroundMediaUrl = link != null ? new Uri((string)link.Attribute("href"), UriKind.RelativeOrAbsolute) : null,
				Name = (string)feed.Element(Atom + "title"),
				MarkIn = ParseSeconds(feed.Element(VaExt + "markin")),
				MarkOut = ParseSeconds(feed.Element(VaExt + "markout")),
				PosterFramePosition = ParseSeconds(feed.Element(VaExt + "posterframe"))
			};

			var checks = new System.Collections.Generic.List<Task>();
			foreach (var entry in feed.Elements(Atom + "entry"))
			{
				var payloadLink = entry.Elements(Atom + "link").FirstOrDefault(l => (string)l.Attribute("rel") == RelationTypes.Payload);
				var item = new SecondaryEventItem
				{
					Id = payloadLink != null ? (string)payloadLink.Attribute("href") : (string)entry.Element(Atom + "id"),
					Description = (string)entry.Element(Atom + "title"),
					TrackName = (string)entry.Element(VaExt + "layer") ?? string.Empty,
					StartTime = ParseSeconds(entry.Element(VaExt + "begin")),
					Duration = ParseSeconds(entry.Element(VaExt + "duration"))
				};
				data.Items.Add(item);

				var content = entry.Element(Atom + "content");
				var hasInlinePayload = content != null && content.Element(VdfConstants.VizNs + "payload") != null;
				Uri payloadUri;
				if (!hasInlinePayload && vdfService != null && Uri.TryCreate(item.Id, UriKind.Absolute, out payloadUri))
				{
					checks.Add(CheckPayloadExistsAsync(item, payloadUri, cancellationToken));
				}
			}

			await Task.WhenAll(checks).ConfigureAwait(false);
			cancellationToken.ThrowIfCancellationRequested();
			return data;
		}

		async Task CheckPayloadExistsAsync(SecondaryEventItem item, Uri payloadUri, CancellationToken cancellationToken)
		{
			try
			{
				await vdfService.GetPayloadAsync(payloadUri, cancellationToken).ConfigureAwait(false);
			}
			catch (VdfServiceException ex)
			{
				if (ex.Status == VdfServiceExceptionStatus.PayloadDoesNotExist || ex.Status == VdfServiceExceptionStatus.PayloadNoLongerExist)
				{
					item.PreviewErrorMessage = ex.Message;
				}
			}
		}

		static string Seconds(TimeSpan time)
		{
			return time.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture);
		}

		static TimeSpan ParseSeconds(XElement element)
		{
			double seconds;
			if (element == null || !double.TryParse(element.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
			{
				return TimeSpan.Zero;
			}
			return TimeSpan.FromSeconds(seconds);
		}

		static string XmlConvertDate(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}
	}
}
