/*
 * Presents an Atom or RSS feed as a browsable folder, turning feed items that carry a collection
 * link into child folders and all other items into plain entries. Refresh sets up credentials for
 * the path's host and clears cached OpenSearch state when the path changes; LoadFeed then
 * downloads the main and optional related feed, finds the OpenSearch description, runs any search,
 * and updates title, date and paging values. Each download goes through the context's
 * DownloadUriFunc when the context is an IFeedRefreshContext, otherwise through the static
 * default. LoadNextPage follows the current Feed's 'next' link, so Feed must already be set by an
 * earlier refresh, and GetAncestors walks 'up' links from an entry to build the chain of parent
 * folders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.ServiceModel.Syndication;
using System.Xml.Linq;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Feeds.Interfaces;
using Selroto.Web.Authentication;
using Selroto.Web.OpenSearch;
using Selroto.Web.Utilities;

namespace Selroto.Browsing.Feeds.Models
{
  public class FeedFolder : Folder, ICanCount, ISearchable, ICanGetAncestors, IPaging
  {
    /// <summary>
    /// GetAncestors checks each up link's media type against this entry type to tell an entry link
    /// from a feed link.
    /// </summary>
    private static readonly InternetMediaType AtomEntryMediaType = new InternetMediaType("application/atom+xml;type=entry");

    /// <summary>
    /// Created and registered on the first refresh that has credentials; later refreshes only
    /// replace its credentials.
    /// </summary>
    private AuthenticatingWebRequestCreate webRequestCreator;

    /// <summary>
    /// Taken from the feed's OpenSearch link; while it is null, CanSearch is false and search text
    /// is ignored.
    /// </summary>
    private Uri openSearchDocumentUri;
    
    /// <summary>
    /// Loaded on the first search and reused until the path changes.
    /// </summary>
    private OpenSearchUrlTemplate openSearchUrlTemplate;

    /// <summary>
    /// Path of the last refresh, compared against each new path to detect a move to another feed.
    /// </summary>
    private string feedUri;

    static FeedFolder()
    {
      // WebRequest.Create picks up any request creator registered for the URI's prefix, and
      // GetResponse throws WebException for error statuses, which DownloadFeed translates.
      DefaultUriGetterFunc = uri => new DownloadUriResult(WebRequest.Create(uri).GetResponse());
    }

    public FeedFolder(FeedFolderMetaData metaData = null)
    {
      // Without metadata every count stays null, so every download happens, and Path must be set
      // by the caller, as GetAncestors does.
      if (metaData != null)
      {
        Title = metaData.Title;
        LastUpdated = metaData.LastUpdated;
        Path = metaData.DownLink;
        RelatedPath = metaData.RelatedLink;
        FeedLinkCount = metaData.DownLinkCount;
        RelatedFeedLinkCount = metaData.RelatedLinkCount;

        // With no related link, Count is just the down-link count, which may be null; with a
        // related link it is the sum only when both counts are known (3 + 4 = 7), otherwise it
        // stays null.
        if (string.IsNullOrEmpty(RelatedPath))
        {
          Count = FeedLinkCount;
        }
        else if (FeedLinkCount.HasValue && RelatedFeedLinkCount.HasValue)
        {
          Count = FeedLinkCount.Value + RelatedFeedLinkCount.Value;
        }
      }
    }

    /// <summary>
    /// A function that returns an IDownloadUriResult based on a given uri  string. This
    /// can by used by user to implement custom get logic. The default implementation is not credtials safe.
    /// Use <see cref="T:Selroto.Web.Authentication.AuthenticatingWebRequestCreate"/> to make it credential safe.
    /// </summary>
    public static Func<string, IDownloadUriResult> DefaultUriGetterFunc { get; private set; }

    /// <summary>
    /// Because these overrides are sealed, the constructor's assignments cannot reach a subclass
    /// override.
    /// </summary>
    public sealed override string Title
    {
      get
      {
        return base.Title;
      }
      set
      {
        base.Title = value;
      }
    }

    public sealed override DateTime LastUpdated
    {
      get
      {
        return base.LastUpdated;
      }
      set
      {
        base.LastUpdated = value;
      }
    }

    public string RelatedPath { get; set; }

    public SyndicationFeed Feed { get; private set; }

    public SyndicationFeed RelatedFeed { get; private set; }

    public bool CanSearch
    {
      get
      {
        return this.openSearchDocumentUri != null;
      }
    }

    public int? Count { get; private set; }
    
    public int? FolderCount { get; protected set; }
    
    public int? EntryCount { get; protected set; }

    public int? FeedLinkCount { get; private set; }

    public int? RelatedFeedLinkCount { get; set; }

    public long? TotalCount { get; private set; }

    /// <summary>
    /// Position of the first item on the current page, from the feed or derived from the previous
    /// page's count.
    /// </summary>
    public long StartIndex { get; private set; }

    public bool CanLoadNextPage { get; private set; }

    /// <summary>
    /// Captured from Title before the first load, so each load rebuilds the title from it: "Docs"
    /// with feed title "Archive" gives "Docs (Archive)" every time, not "Docs (Archive) (Archive)".
    /// </summary>
    protected string EntryTitle { get; set; }

    private bool openSearchIsEnabled = true;

    /// <summary>
    /// When false, LoadFeed does not look for an OpenSearch link.
    /// </summary>
    protected bool OpenSearchIsEnabled
    {
      get { return openSearchIsEnabled; }
      set { openSearchIsEnabled = value; }
    }

    public override ICollection<IEntry> Refresh(IRefreshContext context)
    {
      context.Token.ThrowIfCancellationRequested();

      if (context.Credentials != null)
      {
        if (this.webRequestCreator == null)
        {
          var uriBuilder = new UriBuilder(context.Path) { Query = string.Empty, Path = string.Empty};

          this.webRequestCreator = WebRequestUtils.RegisterAuthenticatingWebRequestForPrefix(uriBuilder.Uri.ToString(), context.Credentials);
        }
        else
        {
          this.webRequestCreator.Credentials = context.Credentials;
        }
      }

      context.Token.ThrowIfCancellationRequested();

      // Only the search state is cleared; Feed is kept, so LoadFeed reloads it only when
      // MustLoadPath is set.
      if (context.Path != this.feedUri)
      {
        this.feedUri = context.Path;
        this.openSearchUrlTemplate = null;
        this.openSearchDocumentUri = null;
      }

      return this.LoadFeed(context).ToList();
    }

    /// <summary>
    /// Returns null when there is no next link or it cannot be made absolute; it throws if Feed has
    /// not been loaded. Because Feed is already set, LoadFeed downloads the new path only when
    /// context.MustLoadPath is true.
    /// </summary>
    public ICollection<IEntry> LoadNextPage(IRefreshContext context)
    {
      var nextLink = this.Feed.Links.GetNextLink();

      if (nextLink == null)
      {
        return null;
      }

      var nextUri = nextLink.GetAbsoluteUri();

      if (nextUri == null)
      {
        return null;
      }

      context.Path = nextUri.ToString();
      return this.LoadFeed(context).ToList();
    }

    /// <summary>
    /// Loads the entry at the context's path and returns it through entry. It then follows up
    /// links, pushing a refreshed folder per level, and stops at this folder (pushed as itself), at
    /// a missing or non-absolute link, or at an entry with no down link. The last folder pushed is
    /// the highest ancestor reached, so it pops first.
    /// </summary>
    public Stack<IFolder> GetAncestors(IRefreshContext refreshContext, out IEntry entry)
    {
      var uriGetter = GetUriGetterFunc(refreshContext);
      var path = refreshContext.Path;
      var item = DownloadSyndicationItem(uriGetter, path);
      var itemEntry = this.CreateEntryForItem(item);
      entry = itemEntry;

      var stack = new Stack<IFolder>();
      var upLink = item.Links.GetUpLink();
      // The check before the assignment to itemEntry.Feed compares link references. It holds on
      // the first level and on any level reached through an entry link, because that branch resets
      // parentLink; each such level overwrites itemEntry.Feed.
      var parentLink = upLink;
      while (upLink != null)
      {
        var upUri = upLink.GetAbsoluteUri();

        if (upUri == null)
        {
          break;
        }

        var upUriString = upUri.ToString();

        // Matching is by exact string, so only the same text as Path ends the walk at this folder.
        if (upUriString == this.Path)
        {
          stack.Push(this);
          break;
        }
        
        if (AtomEntryMediaType.IsSubsetOf(new InternetMediaType(upLink.MediaType)))
        {
          // In newer versions of MetaWeb, the up link is an entry representing the folder not (!) the folder itself.
          // In this case we wish to load the contents of the folder and grab the 'down' link to use for the
          // FeedFolder of the entry.
          item = DownloadSyndicationItem(uriGetter, upUriString);
          // The entry's down link replaces both upLink and parentLink, so the folder built below
          // is the one the entry points into.
          upLink = item.Links.GetDownLink();
          parentLink = upLink;
          // An entry with no down link gives upLink null, and the walk then stops.
          if (upLink == null)
          {
            break;
          }

          upUri = upLink.GetAbsoluteUri();

          if (upUri == null)
          {
            break;
          }

          upUriString = upUri.ToString();
        }

        // The bare folder has null counts, so it always downloads; the shared context's Path is
        // overwritten here and ends up holding the last ancestor's path.
        var folder = new FeedFolder { Path = upUriString };
        refreshContext.Path = folder.Path;
        folder.Refresh(refreshContext);

        // Simply trust that the 'up' link in the folder feed is the right one, ie. don't expect the number of up links to equal 1.
        if (parentLink == upLink)
        {
          // Assign the feed that was in the body of the entry to the FeedFolder that represents that entry.
          itemEntry.Feed = folder.Feed;
        }
        
        // A folder feed without an up link ends the loop once that folder is pushed.
        upLink = folder.Feed.Links.GetUpLink();
        stack.Push(folder);
      }

      return stack;
    }

    /// <summary>
    /// Returns the context's function even when it is null; only a context that is not an
    /// IFeedRefreshContext gets the static default.
    /// </summary>
    protected static Func<string, IDownloadUriResult> GetUriGetterFunc(IRefreshContext context)
    {
      var registeredAuthenticationContext = context as IFeedRefreshContext;

      if (registeredAuthenticationContext == null)
      {
        return FeedFolder.DefaultUriGetterFunc;
      }

      return registeredAuthenticationContext.DownloadUriFunc;
    }

    /// <summary>
    /// For example ("", "News", "Daily") gives "News (Daily)", ("Docs", "Docs", x) gives "Docs",
    /// ("Docs", "News", x) gives "Docs (News)", and all empty gives "(untitled)"; the subtitle is
    /// only used when there is no entry title.
    /// </summary>
    protected virtual string CreateTitle(string entryTitle, string feedTitle, string feedSubtitle)
    {
      if (string.IsNullOrEmpty(entryTitle))
      {
        if (string.IsNullOrEmpty(feedTitle))
        {
          return "(untitled)";
        }

        if (string.IsNullOrEmpty(feedSubtitle))
        {
          return feedTitle;
        }

        return feedTitle + " (" + feedSubtitle + ")";
      }

      if (string.IsNullOrEmpty(feedTitle) || feedTitle == entryTitle)
      {
        return entryTitle;
      }

      return entryTitle + " (" + feedTitle + ")";
    }

    /// <summary>
    /// Subclass hook for changing the related link before it is downloaded; the base returns it
    /// unchanged.
    /// </summary>
    protected virtual string AppendQueryOptionsToSubLeafRequest(string uri)
    {
      return uri;
    }

    /// <summary>
    /// Subclass hook that decides the folder type built for each child collection.
    /// </summary>
    protected virtual FeedFolder CreateFolder(FeedFolderMetaData metaData)
    {
      return new FeedFolder(metaData);
    }

    private static string GetSelfLink(SyndicationItem item)
    {
      // The rel must equal "self" exactly, and the media type only has to start with the Atom
      // type, so "application/atom+xml;type=entry" also matches.
      var selfLink = item.Links.FirstOrDefault(link => link.RelationshipType != null && link.RelationshipType.Equals("self") && link.MediaType != null && link.MediaType.StartsWith("application/atom+xml"));
      
      if (selfLink == null)
      {
        return null;
      }

      var selfUri = selfLink.GetAbsoluteUri();
      return selfUri == null ? null : selfUri.ToString();
    }

    /// <summary>
    /// The Atom template wins over the RSS one; a document with neither throws.
    /// </summary>
    private static OpenSearchUrlTemplate GetOpenSearchUrlTemplate(Uri openSearchDocumentUri, Func<string, IDownloadUriResult> uriGetterFunc)
    {
      var openSearchDocument = FeedFolder.GetOpenSearchDocument(openSearchDocumentUri, uriGetterFunc);

      OpenSearchUrlTemplate openSearchUrlTemplate;

      if (openSearchDocument.TryGetSearchUrlTemplate("application/atom+xml", out openSearchUrlTemplate)
        || openSearchDocument.TryGetSearchUrlTemplate("application/rss+xml", out openSearchUrlTemplate))
      {
        return openSearchUrlTemplate;
      }

      throw new Exception("Unable to find an Atom or Rss feed search template url in the opensearch document at: " + openSearchDocumentUri);
    }

    private static OpenSearchDocument GetOpenSearchDocument(Uri uri, Func<string, IDownloadUriResult> uriGetterFunc)
    {
      var openSearchDocument = new OpenSearchDocument();
      // The body is parsed as it comes, without checking the status code.
      var document = XDocument.Load(new StringReader(uriGetterFunc.Invoke(uri.ToString()).Content));
      openSearchDocument.ParseDocument(document);
      return openSearchDocument;
    }

    /// <summary>
    /// Unlike DownloadFeed, a WebException from the getter propagates as it is, with no 401
    /// translation.
    /// </summary>
    private static SyndicationItem DownloadSyndicationItem(Func<string, IDownloadUriResult> downloadUriFunc, string syndicationItemUri)
    {
      var result = downloadUriFunc.Invoke(syndicationItemUri);

      if (result.StatusCode != HttpStatusCode.OK)
      {
        throw new WebException(string.Format("Unable to find resource.\nServer returned status code: {0} ({1})\nFor uri: {2}", (int)result.StatusCode, result.StatusCode, syndicationItemUri));
      }

      var reader = SyndicationFeedHelper.CreateXmlReader(syndicationItemUri, result);

      var item = SyndicationItem.Load(reader);

      if (item == null)
      {
        throw new WebException("Unable to load atom:entry from uri: " + syndicationItemUri);
      }
      return item;
    }

    /// <summary>
    /// Title and Path may be null when the item has no title or no usable self link.
    /// </summary>
    private FeedEntry CreateEntryForItem(SyndicationItem item)
    {
      return new FeedEntry
               {
                 Title = item.Title != null ? item.Title.Text : null,
                 LastUpdated = item.GetLastUpdated(),
                 Item = item,
                 Path = GetSelfLink(item)
               };
    }

    private IEnumerable<IEntry> LoadFeed(IRefreshContext context)
    {
      if (EntryTitle == null)
      {
        EntryTitle = Title ?? string.Empty;
      }

      // The download phase runs when not searching, or when searching before any feed exists; that
      // first download also finds the OpenSearch link the search needs.
      if (string.IsNullOrEmpty(context.SearchText) || Feed == null)
      {
        context.Token.ThrowIfCancellationRequested();

        if (context.MustLoadPath || Feed == null)
        {
          // Always download pages even when FeedLinkCount is null... AKA when we don't care about feed.
          Feed = this.DownloadSyndicationFeedOrDefault(context.Path, FeedLinkCount, context);
        }

        context.Token.ThrowIfCancellationRequested();
        
        // The related feed is fetched only when a related link exists and the context asks for it.
        if (!string.IsNullOrEmpty(RelatedPath) && context.MustLoadRelatedPath)
        {
          var relatedPath = AppendQueryOptionsToSubLeafRequest(RelatedPath);
          RelatedFeed = this.DownloadSyndicationFeedOrDefault(relatedPath, RelatedFeedLinkCount, context);
        }

        // Discovery runs once per path, because only a path change resets the URI.
        if (OpenSearchIsEnabled && this.openSearchDocumentUri == null)
        {
          var searchLink = Feed.GetOpenSearchDocumentLink();
          this.openSearchDocumentUri = searchLink != null ? searchLink.GetAbsoluteUri() : null;
        }

        context.Token.ThrowIfCancellationRequested();
      }


      // Search results replace Feed, so a later load without MustLoadPath keeps them. Search text
      // with no OpenSearch URI returns the current feed's entries as they are.
      if (this.openSearchDocumentUri != null && !string.IsNullOrEmpty(context.SearchText))
      {
        context.Token.ThrowIfCancellationRequested();

        Feed = this.GetSearchResultsFeed(context);

        context.Token.ThrowIfCancellationRequested();
      }

      context.Token.ThrowIfCancellationRequested();

      var feedTitle = Feed.Title == null ? string.Empty : Feed.Title.Text;
      var feedSubtitle = Feed.Description == null ? string.Empty : Feed.Description.Text;
      // Rebuilt from EntryTitle on every load, so feed title changes show up.
      Title = CreateTitle(EntryTitle, feedTitle, feedSubtitle);
      LastUpdated = Feed.LastUpdatedTime.LocalDateTime;
      
      context.Token.ThrowIfCancellationRequested();

      TotalCount = Feed.GetOpenSearchTotalResults();
      var startIndex = Feed.GetOpenSearchStartIndex();
      // Without an OpenSearch startIndex, the index follows the previous page: 20 previous items
      // give 21.
      StartIndex = startIndex ?? (context.PreviousCount + 1);

      CanLoadNextPage = this.Feed.Links.GetNextLink() != null;

      // Related entries come after the main ones, and only when no search is active.
      return UseRelatedLink(context) 
        ? CreateEntriesFromSyndicationFeed(Feed).Concat(CreateEntriesFromSyndicationFeed(RelatedFeed)) 
        : CreateEntriesFromSyndicationFeed(Feed);
    }

    private SyndicationFeed DownloadSyndicationFeedOrDefault(string uri, int? count, IRefreshContext context)
    {
      // A null count means unknown and downloads; a count of 0 or less skips the request and
      // yields an empty feed.
      return !count.HasValue || count.Value > 0 
        ? SyndicationFeedHelper.DownloadFeed(uri, GetUriGetterFunc(context)) 
        : new SyndicationFeed();
    }

    private bool UseRelatedLink(IRefreshContext context)
    {
      return string.IsNullOrEmpty(context.SearchText) && !string.IsNullOrEmpty(RelatedPath) && context.MustLoadRelatedPath;
    }

    /// <summary>
    /// Folders come before entries in the result, whatever the order in the feed. A folder item
    /// must have a title, because its Title.Text is read.
    /// </summary>
    private IEnumerable<IEntry> CreateEntriesFromSyndicationFeed(SyndicationFeed feed)
    {
      var folders = new List<IFolder>();
      var entries = new List<IEntry>();
      

      try
      {
        foreach (var item in feed.Items)
        {
          int? count;
          var collectionUri = item.GetUriToCollection(out count);

          if (collectionUri != null)
          {
            int? relatedCount;
            var relatedCollectionUri = item.GetUriToRelated(out relatedCount);

            var metaData = new FeedFolderMetaData
              {
                Title = item.Title.Text,
                LastUpdated = item.GetLastUpdated(),
                DownLink = collectionUri.ToString(),
                RelatedLink = relatedCollectionUri != null ? relatedCollectionUri.ToString() : null,
                DownLinkCount = count,
                RelatedLinkCount = relatedCount
              };

            folders.Add(CreateFolder(metaData));
          }
          else
          {
            if (item.BaseUri != null && !string.IsNullOrEmpty(item.BaseUri.Query))
            {
              // mw has query strings for subleaves on base, reset base to avoid multiple queries
              item.BaseUri = null;
            }

            var feedEntry = this.CreateEntryForItem(item);
            // Each entry keeps the feed it came from, main or related.
            feedEntry.Feed = feed;
            
            entries.Add(feedEntry);
          }
        }

        return folders.Concat<IEntry>(entries);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// The template is fetched once, then filled with the search text to build the query URI.
    /// </summary>
    private SyndicationFeed GetSearchResultsFeed(IRefreshContext refreshContext)
    {
      if (this.openSearchUrlTemplate == null)
      {
        this.openSearchUrlTemplate = GetOpenSearchUrlTemplate(this.openSearchDocumentUri, GetUriGetterFunc(refreshContext));
      }

      var uri = this.openSearchUrlTemplate.GetSearchUri(refreshContext.SearchText);

      return SyndicationFeedHelper.DownloadFeed(uri, GetUriGetterFunc(refreshContext));
    }
  }
}
