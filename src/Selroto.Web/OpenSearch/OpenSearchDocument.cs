using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Selroto.Web.OpenSearch
{
  public class OpenSearchDocument
  {
    /// <summary>
    /// Declared above OpenSearchNs but still initialized with its value, because a const is
    /// substituted at compile time.
    /// </summary>
    public static readonly XName OpenSearchDescriptionRootElementName = XName.Get("OpenSearchDescription", OpenSearchNs);
    public const string OpenSearchNs = "http://a9.com/-/spec/opensearch/1.1/";
    public const string OpenSearchRootElementName = "OpenSearchDescription";
    private static readonly XName ShortNameElementName = XName.Get("ShortName", OpenSearchNs);
    private static readonly XName DescriptionElementName = XName.Get("Description", OpenSearchNs);
    private static readonly XName UrlElementName = XName.Get("Url", OpenSearchNs);
    private static readonly XName InputEncodingElementName = XName.Get("InputEncoding", OpenSearchNs);

    private readonly List<OpenSearchUrlTemplate> urls = new List<OpenSearchUrlTemplate>();
    public string ShortName { get; set; }
    public string Description { get; set; }
    public string InputEncoding { get; set; }
    public List<OpenSearchUrlTemplate> Urls { get { return urls; } }

    /// <summary>
    /// Takes an XML document and uses it to parse the document into a OpenSearchDocument
    /// </summary>
    /// <param name="document">The document to be parse.</param>
    public virtual void ParseDocument(XDocument document)
    {
      // A document without a root element throws NullReferenceException here before the validation
      // below.
      XElement shortNameElement = document.Root.Element(ShortNameElementName);
      XElement descriptionElement = document.Root.Element(DescriptionElementName);
      // ShortName and Description are required; any other missing element is tolerated.
      if (shortNameElement == null || descriptionElement == null)
        throw new ArgumentException("Invalid XML document (missing mandatory short name or description element)", "document");
      ShortName = shortNameElement.Value;
      Description = descriptionElement.Value;

      // Optional elements.
      InputEncoding = GetOptionalParameter(document, InputEncodingElementName, "UTF-8");

      // The urls collection will hold all "Url" tags.
      foreach (XElement element in document.Root.Elements(UrlElementName))
      {
        // The optional url template holds mandatory definitions of type and template.
        urls.Add(new OpenSearchUrlTemplate(element));
      }
    }

    /// <summary>
    /// Tries to get a search url template from the list of urls.
    /// </summary>
    /// <param name="type">The mimetype of the content.</param>
    /// <param name="searchTemplate">The retrieved url template container.</param>
    /// <returns>
    ///   <c>true</c> if a search url template is found; otherwise, <c>false</c>.
    /// </returns>
    public bool TryGetSearchUrlTemplate(string type, out OpenSearchUrlTemplate searchTemplate)
    {
      // The first match in document order wins.
      foreach (OpenSearchUrlTemplate template in urls)
      {
        // Type is matched by prefix, so "application/atom" matches "application/atom+xml". An
        // empty Rel or one containing "results" is accepted; a null Type or Rel throws.
        if (template.Type.StartsWith(type) && ( template.Rel == string.Empty || template.Rel.Contains("results")))
        {
          searchTemplate = template;
          return true;
        }
      }
      
      searchTemplate = null;
      return false;
    }

    /// <summary>
    /// Returns an XML representation of this OpenSearchDocument
    /// </summary>
    /// <returns>An XML document representing the contents of this OpenSearchDocument</returns>
    public virtual XDocument ToXDocument()
    {
      XNamespace ns = OpenSearchNs;
      var doc = new XDocument();
      var openSearchDescriptionElement = new XElement(ns + OpenSearchRootElementName);
      doc.Add(openSearchDescriptionElement);
      openSearchDescriptionElement.Add(new XElement(ShortNameElementName, ShortName));
      openSearchDescriptionElement.Add(new XElement(DescriptionElementName, Description));
      // UTF-8 is written out as absent, so a round trip through ParseDocument restores it through
      // the default.
      if (!string.IsNullOrEmpty(InputEncoding) && InputEncoding != "UTF-8")
      {
        openSearchDescriptionElement.Add(new XElement(InputEncodingElementName, InputEncoding));
      }
      foreach (OpenSearchUrlTemplate urlTemplate in Urls)
      {
        AddUrlTemplateToDoc(doc, urlTemplate);
      }
      return doc;
    }

    /// <summary>
    /// Returns a string representation of this OpenSearchDescription.
    /// </summary>
    /// <returns>The string representation of this OpenSearchDescription</returns>
    public override string ToString()
    {
      return ToXDocument().ToString();
    }

    /// <summary>
    /// Gets an optional parameter.
    /// If the element does not exist, the default value is returned.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="elementName">Name of the element.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns></returns>
    private static string GetOptionalParameter(XDocument document, XName elementName, string defaultValue)
    {
      XElement element = document.Root.Element(elementName);
      return (element != null ? element.Value : defaultValue);
    }

    /// <summary>
    ///   Adds the URL template to document.
    /// </summary>
    /// <param name="doc">The doc.</param>
    /// <param name="openSearchUrlTemplate">The open search URL template.</param>
    private void AddUrlTemplateToDoc(XDocument doc, OpenSearchUrlTemplate openSearchUrlTemplate)
    {
      // Only type and template are written; Rel and the parameters themselves are not serialized
      // as attributes.
      var urlElem = new XElement(XNamespace.Get(OpenSearchNs) + "Url", 
        new XAttribute("type", openSearchUrlTemplate.Type),
        new XAttribute("template", openSearchUrlTemplate.Template));

      foreach (var param in openSearchUrlTemplate.UrlParams)
      {
        if (!String.IsNullOrEmpty(param.Namespace))
        {
          // Each distinct prefix is declared once on the root; the first namespace seen for a
          // prefix is kept and later different namespaces with the same prefix are ignored.
          var prefix = param.NamespaceNamePrefix;
          if (!String.IsNullOrEmpty(prefix))
          {
            if (doc.Root.Attribute(XNamespace.Xmlns + prefix) == null)
            {
              doc.Root.Add(new XAttribute(XNamespace.Xmlns + prefix, param.Namespace));
            }
          }
        }
      }
      // Url elements are added after ShortName, Description and InputEncoding, keeping that
      // element order.
      doc.Root.Add(urlElem);
    }
  }

}
