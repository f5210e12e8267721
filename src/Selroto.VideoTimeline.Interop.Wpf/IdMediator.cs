/*
 * Converts between database ids and payload URIs using one path template that contains an "{id}"
 * placeholder, and stamps Atom entries with the database id for outbound feeds. Going forward,
 * DataElementPayloadUriBuilder fills in the placeholder under the app server's scheme, host and
 * port. Going back, a regex built from the same template matches the placeholder as a run of
 * digits. Each outbound entry ends with exactly one link with the configured relation and exactly
 * one extension id element, both carrying the id; extra copies are removed.
 */
namespace Selroto.VideoTimeline.Interop.Wpf
{
	using System;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Xml.Linq;

	public class IdMediator
	{
		static readonly string LinkRelPilotDb = "pilotdb";
		static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
		static readonly XNamespace VaExt = XNamespace.Get("http://www.selroto.com/atom-ext");
		static readonly XName VaExtPilotDbId = VaExt + "pilotdbid";

		readonly DataElementPayloadUriBuilder payloadUriBuilder;
		readonly Regex templateRegex;

		public IdMediator(Uri appServerUrl, string payloadUriTemplate)
		{
			this.payloadUriBuilder = new DataElementPayloadUriBuilder
			{
				PilotAppServerUrl = appServerUrl,
				PathTemplate = payloadUriTemplate
			};

			// Create a regex for reverse-resolving a URI given this URI scheme
			var escapedTemplate = Regex.Escape(payloadUriTemplate); // E.g. "dataelements\/{id}\/payload"
			escapedTemplate = escapedTemplate.Replace(Regex.Escape("{id}"), @"(\d+)"); // E.g. "dataelements\/(\d+)\/payload"
			this.templateRegex = new Regex(escapedTemplate);
		}

		public string ConvertToUri(string databaseId)
		{
			// The id is inserted verbatim into the path.
			return payloadUriBuilder.BuildUri(databaseId).ToString();
		}

		public bool TryConvertToDatabaseId(string uri, out string id)
		{
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}

			var match = templateRegex.Match(uri);
			if (!match.Success)
			{
				id = null;
				return false;
			}

			// Group 1 is the first placeholder, so when the template repeats "{id}", only the
			// first value is returned.
			id = match.Groups[1].Value;
			return true;
		}

		public void PrepareOutboundSecondaryEventFeed(XElement feed)
		{
			foreach (var entry in feed.Elements(Atom + "entry"))
			{
				// An entry without an Atom id element throws NullReferenceException here.
				var entryId = entry.Element(Atom + "id").Value;

				string dbId;
				// Entries whose id is a payload URI are stamped with the numeric id, and all
				// others with their id unchanged.
				PrepareOutboundEntry(entry, TryConvertToDatabaseId(entryId, out dbId) ? dbId : entryId);
			}
		}

		public void PrepareOutboundEntry(XElement entry, string id)
		{
			SetLinkValue(entry, LinkRelPilotDb, id);
			SetPilotDbId(entry, id);
		}

		static void SetPilotDbId(XElement parentElement, string dbId)
		{
			XElement dbIdElement = null;
			// ToArray takes a snapshot so the removals below do not disturb the enumeration.
			var childrenWithSameName = parentElement.Elements(VaExtPilotDbId).ToArray();
			if (!childrenWithSameName.Any())
			{
				dbIdElement = new XElement(VaExtPilotDbId);
				dbIdElement.Value = dbId;
				parentElement.Add(dbIdElement);
				return;
			}

			dbIdElement = childrenWithSameName.First();
			dbIdElement.Value = dbId;

			// Remove extra id elements
			for (int i = 1; i < childrenWithSameName.Count(); i++)
			{
				childrenWithSameName[i].Remove();
			}
		}

		static void SetLinkValue(XElement parentElement, string relation, string value)
		{
			XElement linkElement = null;
			// The snapshot allows duplicate links to be removed while looping.
			var linkElements = parentElement.Elements(Atom + "link").ToArray();
			foreach (var e in linkElements)
			{
				var relAttribute = e.Attribute("rel");
				if (relAttribute != null && relAttribute.Value == relation)
				{
					if (linkElement == null)
					{
						linkElement = e;
					}
					else
					{
						// Remove extra link elements
						e.Remove();
					}				
				}				
			}

			// Add new link if it doesn't exist
			if (linkElement == null)
			{
				linkElement = new XElement(Atom + "link", new XAttribute("rel", relation));
				parentElement.Add(linkElement);
			}

			// Set link properties
			linkElement.SetAttributeValue("href", "pilot://dummy");
			linkElement.Value = value;
		}
	}
}
