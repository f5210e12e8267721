using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;

namespace Selroto.Web.OpenSearch
{
  /// <summary>
  /// Represents a search result either in the context of an asset search result or as the basis 
  /// for a hierarchical tree tag yields.
  /// </summary>
  public partial class BaseItem
  {
    /// <summary>
    /// No argument constructor is needed for serialization.
    /// </summary>
    public BaseItem()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseItem" /> class. using an Atom1.0 syndication item
    /// </summary>
    /// <param name="item">The item.</param>
    public BaseItem(SyndicationItem item)
    {
      AtomId = item.Id;
      // A missing title or summary becomes an empty string, never null.
      Title = item.Title != null ? item.Title.Text : string.Empty;
      Summary = item.Summary != null ? item.Summary.Text : string.Empty;
      Tags = GetTags(item.Categories);
      // Null when the entry has no MRSS thumbnail with a url attribute.
      MediaInfo = GetThumbnail(item);
      // LastUpdatedTime and PublishDate are DateTimeOffset values; DateTime drops the offset, and
      // an absent date gives DateTime.MinValue.
      Updated = item.LastUpdatedTime.DateTime;
      Published = item.PublishDate.DateTime;
      ReadEntryDetails(item);
    }

    public string Summary { get; set; }

    /// <summary>
    /// The title of the result.
    /// This single string can be extracted from the Atom 1.0 entries result.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Time last updated.
    /// </summary>
    public DateTime Updated { get; set; }

    /// <summary>
    /// Time first published.
    /// </summary>
    public DateTime Published { get; set; }    

    /// <summary>
    /// The collextion of tags that belong to the result.
    /// Extracted form the Atom 1.0 entry.
    /// </summary>
    public IEnumerable<AssetTag> Tags { get; set; }

    /// <summary>
    /// Parsed from MRSS in Atom 1.0 entry as defined by extended RSS module.
    /// </summary>
    public MediaInfo MediaInfo { get; set; }

    /// <summary>
    /// The unique identifier used in all atom item sources.
    /// </summary>
    public string AtomId { get; set; }

    /// <summary>
    /// Gets the link.
    /// Found in the Atom 1.0 entry.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="relation">The relation.</param>
    /// <returns></returns>
    protected static Uri GetLink(SyndicationItem item, string relation)
    {
      // Single throws if more than one link shares the relation, so an entry with two links of the
      // same rel fails here rather than picking one.
      if (item.Links.Any(link => link.RelationshipType == relation))
        return item.Links.Single(link => link.RelationshipType == relation).GetAbsoluteUri();
      return null;
    }

    /// <summary>
    /// Gets the thumb URI.
    /// Found in the MRSS thumbnail element.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    protected static Uri GetThumbUri(SyndicationItem item)
    {
      return GetMediaRssElementsUrlAttr(item, "thumbnail");
    }

    /// <summary>
    /// Gets the media RSS elements URL attribute.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="mediaRssElementName">Name of the media RSS element.</param>
    /// <returns></returns>
    protected static Uri GetMediaRssElementsUrlAttr(SyndicationItem item, string mediaRssElementName)
    {
      // Only the first matching element counts; a missing element or missing url attribute yields
      // null.
      return GetUrlAttribute(GetMrssElements(item, mediaRssElementName).FirstOrDefault());
    }

    ///<summary>
    /// Gets the media RSS elements.
    ///</summary>
    ///<param name="item">The item.</param>
    ///<param name="mediaRssElementName">Name of the media RSS element.</param>
    ///<returns></returns>
    protected static IEnumerable<XElement> GetMrssElements(SyndicationItem item, string mediaRssElementName)
    {
      // Element names are matched in the Media RSS namespace only; the same local name in another
      // namespace is ignored.
      var name = XName.Get(mediaRssElementName, AssetSearchConstants.YahooMediaRssNs);

      // Note that the thumbnail element is declared to a sibling of the Atom entry.
      return GetExtensionElements(item, name);
    }

    /// <summary>
    /// Gets the URL attribute from an extension element.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <returns></returns>
    protected static Uri GetUrlAttribute(XElement element)
    {
      if (element != null)
      {
        var attribute = element.Attribute(XName.Get("url"));
        // The url value must be an absolute URI, otherwise the Uri constructor throws.
        return attribute == null ? null : new Uri(attribute.Value);
      }
      return null;
    }

    /// <summary>
    /// Gets the extension element.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    protected static IEnumerable<XElement> GetExtensionElements(SyndicationItem item, XName name)
    {
      // DescendantsAndSelf searches each extension element and everything nested in it, so MRSS
      // elements wrapped inside a group element are still found.
      return item.ElementExtensions
          .Select(e => e.GetObject<XElement>())
          .DescendantsAndSelf(name)
          .Select(c => c);
    }

    /// <summary>
    /// Gets the media content element that carries an "isDefault" attribute.
    /// If none exists the first one is returned.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    protected static XElement GetMediaRssDefaultContentElement(SyndicationItem item)
    {
      var elements = GetMrssElements(item, "content").ToList();

      // Only the presence of isDefault is tested, not its value, so isDefault="false" still wins
      // over an earlier element.
      return elements.FirstOrDefault(e => e.Attribute(XName.Get("isDefault")) != null) ?? elements.FirstOrDefault();
    }

    /// <summary>
    /// Gets the thumbnail which specifies the video display uri's dimensions.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    private static MediaInfo GetThumbnail(SyndicationItem item)
    {
      var mediaInfo = new MediaInfo { Uri = GetThumbUri(item) };
      // Without a thumbnail URI there is no media info at all, even when content dimensions exist.
      if (mediaInfo.Uri == null) 
        return null;

      var content = GetMediaRssDefaultContentElement(item);
      if (content != null)
      {
        // Missing width or height stays 0, which HasDimensions treats as unknown; a non-numeric
        // value throws FormatException.
        mediaInfo.Width = content.Attribute("width") != null ? Convert.ToInt32(content.Attribute("width").Value) : 0;
        mediaInfo.Height = content.Attribute("height") != null ? Convert.ToInt32(content.Attribute("height").Value) : 0;
      }
      return mediaInfo;
    }

    ///<summary>
    /// Get the tags from the category scheme with the name "http://www.selroto.com/tags".
    ///</summary>
    ///<param name="categories"></param>
    ///<returns></returns>
    private static IEnumerable<AssetTag> GetTags(IEnumerable<SyndicationCategory> categories)
    {
      // Only categories whose scheme matches exactly are kept; ToList evaluates once so the item
      // does not hold the original sequence.
      return categories
          .Where(category => category.Scheme == "http://www.selroto.com/tags")
          .Select(tag => new AssetTag(tag.Label, tag.Name)).ToList();
    }
  }
}
