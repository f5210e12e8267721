namespace Selroto.Mse.Playlist.Filters
{
	using MseClient.XmlBindings;
	using MseClient.XmlParser;
	using Utilities.Logging;
	using System;

	public class FilterFactory : IElementFactory
	{
		public object CreateElement(VdomParser xmlParser)
		{
			var type = xmlParser.GetAttributeValue("type");

			switch (xmlParser.NodeTag)
			{
				// A missing, "generic" or unknown type all give a VisibilityFilter; only "section"
				// gives a SectionPresentationFilter.
				case "filter": // VisibilityFilter or SectionPresentationFilter, depends of filter type
					{
						if (string.IsNullOrEmpty(type) || type.Equals("generic") || type.Equals("visibility"))
						{
							return new VisibilityFilter();
						}
						if (type.Equals("section"))
						{
							return new SectionPresentationFilter();
						}
						//Can't use different filters for same playlists, so return a VisibilityFilter to be safe
						return new VisibilityFilter();
					}

				case "condition":
					return new FilterCondition();

				case "fielddefinition":
					return new FieldDefinition();

				case "field":
					return new FieldExpression();

				default:
					// Any tag other than the four handled here aborts loading of that element.
					throw new NotSupportedException("FilterFactory doesn't know how to make an object for tag: " + xmlParser.NodeTag);
			}
		}
	}
}
