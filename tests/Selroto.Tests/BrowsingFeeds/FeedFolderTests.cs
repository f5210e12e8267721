/*
 * Exercises FeedFolder against a local HttpStandIn server built by FeedServer. The server answers
 * each path with a hand-built Atom feed, an entry, an OpenSearch description or a 401. Feed, Entry
 * and Link assemble the XML by string concatenation, so titles and hrefs go in unescaped. The
 * tests cover listing and paging, searching through the description's URL template, walking up
 * links to build the ancestor stack, and how an authentication challenge and a missing path
 * surface as exceptions.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Feeds.Models;
using Selroto.Tests.Web;
using Xunit;

namespace Selroto.Tests.BrowsingFeeds
{
  /// <summary>
  /// Feeds browsed as folders, against a feed server with a paged root feed, a sub-collection, an
  /// OpenSearch description, entries that link up to their folders and a protected feed.
  /// </summary>
  public class FeedFolderTests
  {
    private const string Atom = "http://www.w3.org/2005/Atom";
    private const string FeedType = "application/atom+xml;type=feed";
    private static readonly string[] Clips = { "cat clip", "dog clip", "cat photo" };

    /// <summary>
    /// The thr namespace is declared on the feed so that link extras such as thr:count parse.
    /// </summary>
    private static string Feed(string title, string links, params string[] entries)
    {
      return "<feed xmlns='" + Atom + "' xmlns:thr='http://purl.org/syndication/thread/1.0'><id>urn:" + title + "</id><title>" + title +
        "</title><updated>2020-01-01T00:00:00Z</updated>" + links + string.Concat(entries) + "</feed>";
    }

    private static string Entry(string title, string links = "")
    {
      return "<entry xmlns='" + Atom + "' xmlns:thr='http://purl.org/syndication/thread/1.0'><id>urn:" + title + "</id><title>" + title +
        "</title><updated>2020-01-01T00:00:00Z</updated>" + links + "</entry>";
    }

    private static string Link(string rel, string type, Uri href, string extra = "")
    {
      // extra is appended raw inside the tag. The root feed uses it to add thr:count attributes.
      return "<link rel='" + rel + "' type='" + type + "' href='" + href + "'" + extra + "/>";
    }

    private static HttpStandIn FeedServer()
    {
      // s is declared before the lambda so the handler can call s.At and build absolute links back
      // to the same server.
      HttpStandIn s = null;
      s = new HttpStandIn(request =>
      {
        switch (request.Path)
        {
          case "/root":
            // Without page=2, the root feed links to its second page and to the search
            // description. It holds one plain entry and two folder entries whose down links carry
            // child counts of 3 and 0.
            return request.Query["page"] == "2"
              ? Reply.Xml(Feed("Root", string.Empty, Entry("clip 2")))
              : Reply.Xml(Feed("Root", Link("next", FeedType, s.At("root?page=2")) + Link("search", "application/opensearchdescription+xml", s.At("osd")),
                Entry("clip", Link("self", "application/atom+xml;type=entry", s.At("items/1"))),
                Entry("News", Link("down", FeedType, s.At("news"), " thr:count='3'")),
                Entry("Empty", Link("down", FeedType, s.At("empty"), " thr:count='0'"))));
          case "/osd":
            return Reply.Xml("<OpenSearchDescription xmlns='http://a9.com/-/spec/opensearch/1.1/'><ShortName>s</ShortName><Description>d</Description>" +
              "<Url type='application/atom+xml' template='" + s.At("search") + "?q={searchTerms}'/></OpenSearchDescription>");
          case "/search":
            // Only clips containing the q value are returned. For q=cat that gives cat clip and
            // cat photo, in that order.
            return Reply.Xml(Feed("Found", string.Empty, Clips.Where(c => c.Contains(request.Query["q"])).Select(c => Entry(c)).ToArray()));
          // items/5 links up to a folder entry, which links down to the news feed, whose up link
          // leads back to root. GetAncestors walks this chain.
          case "/items/5":
            return Reply.Xml(Entry("clip 5", Link("up", "application/atom+xml;type=entry", s.At("folders/news"))));
          case "/folders/news":
            return Reply.Xml(Entry("News", Link("down", FeedType, s.At("news"))));
          case "/news":
            return Reply.Xml(Feed("News", Link("up", FeedType, s.At("root")), Entry("clip 5")));
          case "/locked":
            // Returns a 401 with a Basic challenge for the realm Media. The test expects both the
            // host and the realm to appear in the exception message.
            return new Reply(401, "text/plain", "no").With("WWW-Authenticate", "Basic realm=\"Media\"");
        }
        // Any other path, such as /missing or /empty, gets null from the handler. The tests expect
        // a WebException for /missing.
        return null;
      });
      return s;
    }

    [Fact]
    public void FeedIsBrowsedAsAFolderWithSubFoldersFirstAndPages()
    {
      using (var server = FeedServer())
      {
        var root = new FeedFolder { Path = server.At("root").ToString() };
        var context = new RefreshContext { Path = root.Path };

        var entries = root.Refresh(context).ToList();

        // Folder entries are listed before the plain entry, even though clip comes first in the
        // feed.
        Assert.Equal(new[] { "News", "Empty", "clip" }, entries.Select(e => e.Title));
        var news = Assert.IsType<FeedFolder>(entries[0]);
        Assert.Equal(3, news.Count);
        Assert.Equal(server.At("news").ToString(), news.Path);
        Assert.Equal(server.At("items/1").ToString(), entries[2].Path);
        Assert.Equal("Root", root.Title);
        // StartIndex is 1 for the first page. After LoadNextPage with PreviousCount 3 it becomes 3
        // + 1 = 4.
        Assert.Equal(1, root.StartIndex);
        Assert.True(root.CanSearch);
        Assert.True(root.CanLoadNextPage);

        // PreviousCount tells the folder how many entries the earlier pages gave, which sets the
        // next StartIndex.
        context.PreviousCount = 3;
        Assert.Equal("clip 2", root.LoadNextPage(context).Single().Title);
        Assert.Equal(4, root.StartIndex);
        Assert.False(root.CanLoadNextPage);

        var empty = (FeedFolder)entries[1];
        // A folder whose thr:count is 0 refreshes empty, and the request log shows its feed was
        // never fetched.
        Assert.Empty(empty.Refresh(new RefreshContext { Path = empty.Path }));
        Assert.DoesNotContain(server.Requests, r => r.Path == "/empty");
      }
    }

    [Fact]
    public void SearchGoesThroughTheFeedsOpenSearchDescription()
    {
      using (var server = FeedServer())
      {
        var root = new FeedFolder { Path = server.At("root").ToString() };
        // A plain refresh that reads the root feed and its search link comes before the search
        // refresh.
        root.Refresh(new RefreshContext { Path = root.Path });

        var found = root.Refresh(new RefreshContext { Path = root.Path, SearchText = "cat" });

        Assert.Equal(new[] { "cat clip", "cat photo" }, found.Select(e => e.Title));
      }
    }

    [Fact]
    public void AncestorsFollowUpLinksThroughFolderEntries()
    {
      using (var server = FeedServer())
      {
        var root = new FeedFolder { Path = server.At("root").ToString() };
        Selroto.Browsing.Core.Interfaces.IEntry entry;

        // The path names an entry, not a folder. The stack comes back with root on top and News
        // below it, and the entry itself is returned through the out parameter.
        var ancestors = root.GetAncestors(new RefreshContext { Path = server.At("items/5").ToString() }, out entry);

        Assert.Equal("clip 5", entry.Title);
        Assert.Same(root, ancestors.Pop());
        var news = (FeedFolder)ancestors.Pop();
        Assert.Equal("News", news.Title);
        // The entry and the News folder are expected to share one Feed object.
        Assert.Same(news.Feed, ((FeedEntry)entry).Feed);
        Assert.Empty(ancestors);
      }
    }

    [Fact]
    public void ProtectedAndMissingFeedsAreReported()
    {
      using (var server = FeedServer())
      {
        var locked = Assert.Throws<AuthenticationException>(() => new FeedFolder().Refresh(new RefreshContext { Path = server.At("locked").ToString() }));
        // The message is expected to name the server's loopback host and the port taken from Base.
        Assert.Contains("127.0.0.1:" + server.Base.Port, locked.Message);
        Assert.Contains("Media", locked.Message);
        Assert.Throws<WebException>(() => new FeedFolder().Refresh(new RefreshContext { Path = server.At("missing").ToString() }));
      }
    }
  }
}
