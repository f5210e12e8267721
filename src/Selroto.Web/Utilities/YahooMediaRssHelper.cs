/*
 * Builds Media RSS elements in that namespace: a bare group, a thumbnail with a url attribute, and
 * a content element with url, type and an optional medium attribute.
 */
using System.Xml.Linq;

namespace Selroto.Web.Utilities
{
  public class YahooMediaRssHelper
  {
    public static readonly string MediaRssNamespaceString = "http://search.yahoo.com/mrss/";
    /// <summary>
    /// Built from the string through the implicit string-to-XNamespace conversion, so both fields
    /// name the same namespace.
    /// </summary>
    public static readonly XNamespace MediaRssNamespace = MediaRssNamespaceString;

    public static XElement CreateGroup()
    {
      return new XElement(MediaRssNamespace + "group");
    }

    public static XElement CreateThumbnail(string url)
    {
      return new XElement(MediaRssNamespace + "thumbnail", new XAttribute("url", url));
    }

    public static XElement CreateContent(string url, string type, YahooMediaRssMedium? medium = null)
    {
      var xElement = new XElement(MediaRssNamespace + "content", new XAttribute("url", url), new XAttribute("type", type));
      if (medium != null)
      {
        // The attribute text is the medium value's ToString result. When medium is null, no medium
        // attribute is written.
        xElement.Add(new XAttribute("medium", medium.ToString()));
      }
      return xElement;
    }
  }
}
