/*
 * Tests VizGhRootFeedFolder and VizGhFeedFolder against a local server whose service feed has one
 * entry linking down to the real root feed. A sub-folder entry there has a down link for its child
 * folders and a related link for its items. Refreshing that sub-folder lists the children first
 * and then the items, with the filter term sent as a query parameter. A service feed without such
 * an entry makes Refresh throw.
 */
using System;
using System.Linq;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Feeds.GraphicHub;
using Selroto.Browsing.Feeds.Models;
using Selroto.Tests.Web;
using Xunit;

namespace Selroto.Tests.BrowsingFeedsGraphicHub
{
  /// <summary>
  /// Graphic Hub REST feeds browsed as folders: the root feed points at the actual root folder,
  /// whose sub-folders merge their related (sub-leaf) feeds, filtered by the term.
  /// </summary>
  public class VizGhFeedFolderTests
  {
    private const string Atom = "http://www.w3.org/2005/Atom";
    private const string FeedType = "application/atom+xml;type=feed";

    private static string Feed(string title, params string[] entries)
    {
      return "<feed xmlns='" + Atom + "' xmlns:thr='http://purl.org/syndication/thread/1.0'><id>urn:" + title + "</id><title>" + title +
        "</title><updated>2020-01-01T00:00:00Z</updated>" + string.Concat(entries) + "</feed>";
    }

    private static string Entry(string title, string links = "")
    {
      // Entries declare no namespace of their own. They take the Atom default namespace from the
      // enclosing feed.
      return "<entry><id>urn:" + title + "</id><title>" + title + "</title><updated>2020-01-01T00:00:00Z</updated>" + links + "</entry>";
    }

    private static string Link(string rel, Uri href, int count)
    {
      // Every link carries a thr:count attribute, whose prefix is declared on the feed element.
      return "<link rel='" + rel + "' type='" + FeedType + "' href='" + href + "' thr:count='" + count + "'/>";
    }

    private static HttpStandIn GraphicHub(bool withRoot = true)
    {
      HttpStandIn s = null;
      s = new HttpStandIn(request =>
      {
        switch (request.Path)
        {
          case "/":
            // When withRoot is false, the service feed's only entry has no down link.
            return Reply.Xml(withRoot ? Feed("Service", Entry("Graphic Hub", Link("down", s.At("gh/"), 2))) : Feed("Service", Entry("plain")));
          case "/gh/":
            return Reply.Xml(Feed("GH root", Entry("Scenes", Link("down", s.At("scenes/"), 1) + Link("related", s.At("scenes/items/"), 1)), Entry("Intro")));
          case "/scenes/":
            return Reply.Xml(Feed("Scenes folder", Entry("News", Link("down", s.At("news/"), 0))));
          // Both paths are answered. With a term the request goes to scenes/items, and without one
          // to scenes/items/, as the theory's second value checks. The entry title echoes the
          // term, or is all when no term is sent.
          case "/scenes/items/":
          case "/scenes/items":
            return Reply.Xml(Feed("Scenes items", Entry(request.Query["term"] ?? "all")));
        }
        return null;
      });
      return s;
    }

    [Theory]
    [InlineData("scene", "/scenes/items?term=scene")]
    [InlineData(null, "/scenes/items/")]
    public void RootFindsTheGraphicHubRootAndSubFoldersMergeTheirFilteredItems(string term, string itemsRequest)
    {
      using (var server = GraphicHub())
      {
        // A null term is allowed, and the sub-folder then reports an empty FilterTerm.
        var root = new VizGhRootFeedFolder(term) { Path = server.Base.ToString() };
        var context = new RefreshContext { Path = root.Path };

        var entries = root.Refresh(context).ToList();

        Assert.Equal("Graphic Hub", root.Title);
        // Refresh rewrites context.Path to the root feed it found, gh/.
        Assert.Equal(server.At("gh/").ToString(), context.Path);
        Assert.Equal(new[] { "Scenes", "Intro" }, entries.Select(e => e.Title));
        var scenes = Assert.IsType<VizGhFeedFolder>(entries[0]);
        Assert.Equal(term ?? string.Empty, scenes.FilterTerm);
        // Both counts come from the thr:count values on the down and related links, which are 1
        // each.
        Assert.Equal(1, scenes.FolderCount);
        Assert.Equal(1, scenes.EntryCount);

        var inScenes = scenes.Refresh(new RefreshContext { Path = scenes.Path }).ToList();

        Assert.Equal("Scenes", scenes.Title);
        Assert.Equal(new[] { "News", term ?? "all" }, inScenes.Select(e => e.Title));
        Assert.IsType<VizGhFeedFolder>(inScenes[0]);
        Assert.Contains(server.Requests, r => r.Url.PathAndQuery == itemsRequest);
      }
    }

    [Fact]
    public void RootFeedWithoutAFolderNamesTheFeed()
    {
      using (var server = GraphicHub(withRoot: false))
      {
        var root = new VizGhRootFeedFolder("scene") { Path = server.Base.ToString() };

        // The test expects a NullReferenceException whose message includes the service feed's
        // address.
        var error = Assert.Throws<NullReferenceException>(() => root.Refresh(new RefreshContext { Path = root.Path }));

        Assert.Contains(server.Base.ToString(), error.Message);
      }
    }
  }
}
