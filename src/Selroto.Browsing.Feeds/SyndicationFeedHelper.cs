/*
 * Downloads feeds through a getter supplied by the caller and prepares their XML so that relative
 * links resolve against the request URI. DownloadFeed turns a 401 into an AuthenticationException
 * with the server's realm, rejects any status other than OK, and parses the body through
 * CreateXmlReader, which FeedFolder also uses for single entries.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.ServiceModel.Syndication;
using Selroto.Browsing.Feeds.Interfaces;

namespace Selroto.Browsing.Feeds
{
  public static class SyndicationFeedHelper
  {
    /// <summary>
    /// Name of the xml:base attribute.
    /// </summary>
    public static readonly XName XmlBaseName = XName.Get("base", "http://www.w3.org/XML/1998/namespace");

    public static SyndicationFeed DownloadFeed(string uriString, Func<string, IDownloadUriResult> uriGetterFunc)
    {
      IDownloadUriResult result;

      try
      {
        result = uriGetterFunc.Invoke(uriString);
      }
      catch (WebException ex)
      {
        // A 401 becomes an AuthenticationException naming host, port and any realm; other web
        // errors are rethrown unchanged.
        var response = ex.Response as HttpWebResponse;

        if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
        {
          throw new AuthenticationException(string.Format("The server {0}:{1} requires a username and password.", response.ResponseUri.Host, response.ResponseUri.Port) + ExtractRealm(response));
        }

        throw;
      }

      if (result.StatusCode != HttpStatusCode.OK)
      {
        throw new WebException(string.Format("Unable to find resource.\nServer returned status code: {0} ({1})\nFor uri: {2}", (int)result.StatusCode, result.StatusCode, uriString));
      }

      XmlReader xmlReader;

      try
      {
        xmlReader = CreateXmlReader(uriString, result);
      }
      catch (XmlException exception)
      {
        throw new XmlException(string.Format("Unable to load feed: {0}. The XML is invalid!", uriString), exception);
      }
      
      var feed = SyndicationFeed.Load(xmlReader);

      if (feed == null)
      {
        throw new WebException("Unable to load feed: " + uriString);
      }

      return feed;
    }

    public static XmlReader CreateXmlReader(string baseUri, IDownloadUriResult uriResult)
    {
      // DTDs are ignored and no resolver is set, so external entities are not fetched.
      var doc = XDocument.Load(new XmlTextReader(new StringReader(uriResult.Content)) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });

      FixBaseAndRelativeLinks(doc, baseUri);

      var stringBuilder = new StringBuilder();
      // Saving to a string and reading it back gives a reader that sees the added or rewritten
      // xml:base.
      doc.Save(new XmlTextWriter(new StringWriter(stringBuilder)));

      return new XmlTextReader(new StringReader(stringBuilder.ToString()));
    }

    private static void FixBaseAndRelativeLinks(XDocument xdoc, string baseUriString)
    {
      if (xdoc.Root != null)
      {
        if (!Uri.IsWellFormedUriString(baseUriString, UriKind.Absolute))
        {
          return;
        }

        var xBase = XName.Get("base", "http://www.w3.org/XML/1998/namespace");
        var xAttribute = xdoc.Root.Attributes(XmlBaseName).FirstOrDefault();
        if (xAttribute == null)
        {
          xdoc.Root.Add(new XAttribute(xBase, baseUriString));
        }
        else
        {
          xAttribute.Value = new Uri(new Uri(baseUriString), xAttribute.Value).ToString();
        }
      }
    }

    /// <summary>
    /// 'Basic realm="Files"' gives " The server says: Files"; a missing header, realm or closing
    /// quote gives null, which adds nothing to the message.
    /// </summary>
    private static string ExtractRealm(HttpWebResponse response)
    {
      var authString = response.Headers["WWW-Authenticate"];
      if (authString == null)
        return null;
      var realmPart = "realm=\"";
      var i = authString.IndexOf(realmPart, StringComparison.InvariantCulture);
      if (i > -1)
      {
        i += realmPart.Length;
        var j = authString.IndexOf('"', i);
        if (j > -1)
        {
          // Turns the closing quote's index into the realm's length for Substring.
          j -= i;
          return " The server says: " + authString.Substring(i, j);
        }
      }
      return null;
    }
  }
}
