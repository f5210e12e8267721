using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Selroto.Data.Vme
{
	public static class Extensions
	{
		/// <summary>
		/// Returns true only when the media group's default alternative declares a channel count
		/// other than "0"; false when there is no media RSS group or no child marked isDefault.
		/// </summary>
		public static bool HasSoundChannels(this SyndicationItem item)
		{
			// Read the extension containing the channel that is selected by default for this clip
			foreach (SyndicationElementExtension element in item.ElementExtensions)
			{
				if (element.OuterName != "group" || element.OuterNamespace != "http://search.yahoo.com/mrss/")
				{
					continue;
				}
				// Value is an XElement here because it does not match any type we can create a serializer for.
				XElement ext = element.GetObject<XElement>();
				// The first child flagged as default decides the result, so later default children
				// are never looked at.
				foreach (var xElement in ext.Elements())
				{
					// Only count the channels corresponding to the selected Camera (indicated by "default" property).
					// Only counts the first selected channel.
					bool isDefaultChannel = xElement.Attributes().Any(attr => attr.Name == "isDefault" && (attr.Value == "1" || attr.Value == "true"));
					if (isDefaultChannel)
					{
						return xElement.Attributes().Any(attr => attr.Name == "channels" && attr.Value != "0");
					}
				}
			}
			return false;
		}
	}
}
