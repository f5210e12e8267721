/*
 * Sets up media searches from an OpenSearch description document and runs them as Atom feed
 * queries. Setup copies the document's media types and description, loads tags with a blocking
 * request, keeps an Atom URL template if the document has one, and registers an authenticating
 * request creator for the scheme and host of each URL template. Search expands that template,
 * fetches the feed through the injected syndication service and parses it into an
 * OpenSearchResult. Each parse overwrites the shared First, Previous, Next and Last paging links.
 * Every public constructor chains to the credential constructor before Setup runs, so the
 * credentials are stored before Setup builds request creators from them.
 */
namespace Selroto.Web.SyndicationService
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.IO;
  using System.Linq;
  using System.ServiceModel.Syndication;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Web;
  using System.Xml.Linq;
  using System.Net;
  using Selroto.Web.Authentication;
  using Selroto.Web.OpenSearch;

  public class AssetSearchProvider : IAssetSearchProvider
  {
    private readonly string username;
    private readonly string password;
    /// <summary>
    /// Stays null when the document has no Atom template. Search then returns an empty result and
    /// ParseFeed skips its start-index update.
    /// </summary>
    private Selroto.Web.OpenSearch.AssetSearchUrlTemplate searchUrlTemplate;
    private readonly ISyndicationServiceAsync syndicationServiceAsync;

    /// <summary>
    /// Passes empty strings rather than null so the credential null checks succeed. The document is
    /// downloaded synchronously by the chained constructor.
    /// </summary>
    public AssetSearchProvider(Uri searchDocumentUri) : this(searchDocumentUri, string.Empty, string.Empty) { }

    public AssetSearchProvider(AssetSearchDocument document, CancellationToken cancel = default(CancellationToken))
      : this(string.Empty, string.Empty, new SyndicationServiceAsync(null))
    {
      this.Setup(document, cancel);
    }

    public AssetSearchProvider(Uri searchDocumentUri, string username, string password, CancellationToken cancel = default(CancellationToken))
      : this(username, password, new SyndicationServiceAsync(null))
    {
      OpenSearchDocument openSearchdocument = OpenSearchParser.DownloadAndParse(searchDocumentUri, cancel);

      // Only the AssetSearchDocument subtype can be used; any other parsed OpenSearch document
      // makes the constructor throw.
      var document = openSearchdocument as AssetSearchDocument;
      if (document == null)
      {
        throw new AssetSearchException("Invalid AssetSearch Document: this Opensearch description document cannot be used in media searches in Viz Pilot. Possible reason: <vizmedia:media> element is missing");
      }

      this.Setup(document, cancel);
    }

    public AssetSearchProvider(AssetSearchDocument searchDocument, string username, string password, CancellationToken cancel = default(CancellationToken))
      : this(username, password, new SyndicationServiceAsync(null))
    {
      this.Setup(searchDocument, cancel);
    }

    public AssetSearchProvider(AssetSearchDocument searchDocument, string username, string password, ISyndicationServiceAsync syndicationServiceAsync, CancellationToken cancel = default(CancellationToken))
      : this(username, password, syndicationServiceAsync)
    {
      this.Setup(searchDocument, cancel);
    }

    /// <summary>
    /// Throws ArgumentNullException for a null username or password. Tags starts as an empty
    /// read-only list, so it is non-null even when no tag URI is loaded. The authentication module
    /// is registered on every construction.
    /// </summary>
    public AssetSearchProvider(string username, string password, ISyndicationServiceAsync syndicationServiceAsync)
    {
      AuthenticationManager.Register(new SelrotoAuthenticationModule());

      if (username == null)
        throw new ArgumentNullException("username");
      if (password == null)
        throw new ArgumentNullException("password");

      this.Tags = new List<AssetTag>().AsReadOnly();
      this.username = username;
      this.syndicationServiceAsync = syndicationServiceAsync;
      this.password = password;
    }

    public ReadOnlyCollection<AssetTag> Tags { get; private set; }
    public string Description { get; private set; }

    public IEnumerable<string> Media { get; private set; }

    public ReadOnlyCollection<IAssetSearchUrlParamExtension> UrlParamExtensions { get; private set; }

    public Uri First { get; private set; }

    public Uri Previous { get; private set; }

    public Uri Next { get; private set; }

    public Uri Last { get; private set; }

    /// <summary>
    /// When set, CreateHttpWebRequest uses this factory instead of WebRequest.Create to build the
    /// tag request.
    /// </summary>
    internal static Func<Uri, HttpWebRequest> HttpWebRequestFactory { get; set; }

    public Task<OpenSearchResult> Search(SearchParam searchParam, CancellationToken cancellationToken)
    {
      // If none of the requested media types is supported, the caller gets an already completed
      // task holding an empty result and no request is sent.
      if (!this.IsMediaTypesSupported(searchParam.MediaTypes))
        return GetTaskEmptyResult();

      // Setup assigns searchUrlTemplate only when an Atom template exists; without one the
      // result is empty.
      if (this.searchUrlTemplate == null)
        return GetTaskEmptyResult();
      var uri = this.searchUrlTemplate.GetSearchUri(searchParam);
      return this.Search(uri, cancellationToken);
    }

    public Task<OpenSearchResult> Search(Uri uri, CancellationToken cancellationToken)
    {
      if (uri == null) return GetTaskEmptyResult();

      // If the fetch faults, t.Result rethrows inside the continuation and the returned task
      // faults. If the token is cancelled before the continuation starts, the returned task is
      // cancelled and ParseFeed never runs.
      return this.syndicationServiceAsync
                 .GetFeedAsync(uri, cancellationToken)
                 .ContinueWith(
                   t =>
                     this.ParseFeed(t.Result, cancellationToken),
                   cancellationToken);
    }

    private static HttpWebRequest CreateHttpWebRequest(Uri uri)
    {
      if (HttpWebRequestFactory != null)
      {
        return HttpWebRequestFactory(uri);
      }
      return WebRequest.Create(uri) as HttpWebRequest;
    }

    private static Task<OpenSearchResult> GetTaskEmptyResult()
    {
      var tcs = new TaskCompletionSource<OpenSearchResult>();
      tcs.SetResult(new OpenSearchResult());
      return tcs.Task;
    }

    /// <summary>
    /// Reads user and pass from the URI query. If either one is non-blank, it returns a creator
    /// built from both, so "?user=a" gives the credentials ("a", null). Otherwise it returns null
    /// and Setup falls back to the stored credentials.
    /// </summary>
    private static AuthenticatingWebRequestCreate GetCustomNabHackCreator(Uri uri)
    {
      NameValueCollection queryStringParameters = HttpUtility.ParseQueryString(uri.Query);
      string customUsername = queryStringParameters.Get("user");
      string customPassword = queryStringParameters.Get("pass");
      if (!String.IsNullOrWhiteSpace(customUsername) || !String.IsNullOrWhiteSpace(customPassword))
      {
        return new AuthenticatingWebRequestCreate(customUsername, customPassword);
      }
      return null;
    }

    /// <summary>
    /// A category's own scheme attribute takes precedence over defaultScheme, and only the tag
    /// scheme constant qualifies. A category with a missing or empty term is skipped. A missing or
    /// empty label falls back to the term, so term "news" with no label becomes AssetTag("news",
    /// "news").
    /// </summary>
    private static ReadOnlyCollection<AssetTag> CreateTags(IEnumerable<XElement> categories, string defaultScheme)
    {
      List<AssetTag> list = new List<AssetTag>();
      foreach (XElement category in categories)
      {
        XAttribute xSchemeAttribute = category.Attribute("scheme");
        if ((((xSchemeAttribute != null)
          ? xSchemeAttribute.Value
          : defaultScheme) == "http://www.selroto.com/tags"))
        {
          XAttribute xTermAttribute = category.Attribute("term");
          XAttribute xLabelAttribute = category.Attribute("label");
          if (xTermAttribute != null && !String.IsNullOrEmpty(xTermAttribute.Value))
          {
            string termValue = xTermAttribute.Value;
            string labelValue = (xLabelAttribute == null || String.IsNullOrEmpty(xLabelAttribute.Value))
                                  ? termValue
                                  : xLabelAttribute.Value;
            list.Add(new AssetTag(labelValue, termValue));
          }
        }
      }
      return list.AsReadOnly();
    }

    private void Setup(AssetSearchDocument document, CancellationToken cancel)
    {
      if (document == null)
      {
        throw new ArgumentNullException("document");
      }

      this.Media = document.Media;
      Description = document.Description;

      // Blocks until the tag request finishes, so Setup and the constructors are synchronous
      // network calls whenever a tag URI is present.
      this.LoadTags(document.TagUri, cancel);

      OpenSearchUrlTemplate searchUrl;
      if (document.TryGetSearchUrlTemplate("application/atom+xml", out searchUrl))
      {
        var urlTemplate = new Selroto.Web.OpenSearch.AssetSearchUrlTemplate(document, searchUrl);
        // UrlParamExtensions is only assigned here and stays null when the document has no Atom
        // template.
        this.UrlParamExtensions = urlTemplate.UrlParamExtensions.Select(p => new AssetSearchUrlParamExtension(p)).Cast<IAssetSearchUrlParamExtension>().ToList().AsReadOnly();
        this.searchUrlTemplate = urlTemplate;
      }

      var defaultCreator = new AuthenticatingWebRequestCreate(this.username, this.password);

      foreach (var url in document.Urls)
      {
        var uri = new Uri(url.Template);
        AuthenticatingWebRequestCreate specificHackCreator = GetCustomNabHackCreator(uri);
        var creator = specificHackCreator ?? defaultCreator;
        // The prefix is the scheme and host only, so the port and path are dropped. RegisterPrefix
        // is process-wide, and for a prefix that is already registered it returns false and keeps
        // the existing creator.
        WebRequest.RegisterPrefix(string.Format("{0}://{1}", uri.Scheme, uri.Host), creator);
      }
    }

    /// <summary>
    /// The continuation runs only when the response arrives successfully. If the request fails, the
    /// continuation is cancelled and Wait throws an AggregateException, so the constructor fails.
    /// Wait throws OperationCanceledException when cancel fires.
    /// </summary>
    private void LoadTags(Uri tagUri, CancellationToken cancel)
    {
      if (tagUri == null) return;

      HttpWebRequest webRequest = CreateHttpWebRequest(tagUri);
      var task    = Task<WebResponse>.Factory.FromAsync(webRequest.BeginGetResponse, webRequest.EndGetResponse, webRequest);

      task
        .ContinueWith(
          t =>
          {
            XElement allCategoriesDoc;
            using (WebResponse response = task.Result)
            using (Stream stream = response.GetResponseStream())
              allCategoriesDoc = XElement.Load(stream);
            
            // Only direct Atom category children of the root are read. The root's scheme
            // attribute, or an empty string if it has none, is the default for categories without
            // their own scheme.
            var categoryElements = allCategoriesDoc.Elements(AssetSearchConstants.AtomNs + "category");
            XAttribute schemeAttribute = allCategoriesDoc.Attribute("scheme");
            this.Tags = CreateTags(categoryElements, schemeAttribute != null ? schemeAttribute.Value : string.Empty);
          },
          TaskContinuationOptions.OnlyOnRanToCompletion
          )
        .Wait(cancel);
    }

    private OpenSearchResult ParseFeed(SyndicationFeed feed, CancellationToken cancellationToken)
    {
      // The paging links are cleared before the cancellation checks, so a cancelled parse leaves
      // them null rather than holding links from an earlier page.
      this.Cleanup();

      cancellationToken.ThrowIfCancellationRequested();

      var result = new OpenSearchResult(feed);

      cancellationToken.ThrowIfCancellationRequested();

      // Writes the result's start index into the template as invariant-culture text under the
      // OpenSearch 1.1 namespace. For example, start index 21 is passed as "21".
      if (this.searchUrlTemplate != null)
        this.searchUrlTemplate.SetUriParamExtensionValue(AssetSearchConstants.StartIndexString, "http://a9.com/-/spec/opensearch/1.1/", result.StartIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
      this.First = result.First;
      this.Previous = result.Previous;
      this.Next = result.Next;
      this.Last = result.Last;

      return result;
    }

    public bool IsMediaTypesSupported(IEnumerable<string> mediaTypes)
    {
      // An empty request matches every provider. Otherwise at least one shared value is needed, so
      // ["video"] against Media ["image", "video"] is true.
      return mediaTypes.IsEmpty() || mediaTypes.Intersect(this.Media).Any();
    }

    public void Cleanup()
    {
      this.First = null;
      this.Previous = null;
      this.Next = null;
      this.Last = null;
    }
  }
}
