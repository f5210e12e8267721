/*
 * Tests of OpenSearch description parsing and asset search, run against a local HTTP server that
 * Provider builds for each test. The server answers four paths: the description, an AtomPub
 * service document pointing to it, a tag category list, and a search feed. SearchFeed builds that
 * feed from pipe-separated entry strings: it filters them by q and media, pages them by start and
 * num, and adds a next link while more hits remain. The tests parse descriptions from the server,
 * from service documents and from strings, and fill search URIs from templates. They also run
 * AssetSearchProvider and MultiHostAssetSearcher searches and check items, totals, paging, tags
 * and rejected cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Selroto.Web.Extensions;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;
using Xunit;

namespace Selroto.Tests.Web
{
  /// <summary>
  /// OpenSearch descriptions, one provider and several providers, against an asset provider that
  /// filters its entries by q and media, pages them by start/num and computes the totals.
  /// </summary>
  public class AssetSearchTests
  {
    /// <summary>
    /// Declares the default OpenSearch namespace plus the atom, vizmedia and viztag prefixes used
    /// by the media list and template parameters; a template parameter with an undeclared prefix
    /// fails to resolve, as the foo:bar case below shows.
    /// </summary>
    private const string Namespaces = "xmlns='http://a9.com/-/spec/opensearch/1.1/' xmlns:atom='http://www.w3.org/2005/Atom' " +
      "xmlns:vizmedia='http://www.selroto.com/opensearch/mediatype' xmlns:viztag='http://www.selroto.com/opensearch/tags'";

    /// <summary>
    /// The template maps searchTerms, count, startIndex, vizmedia:type and viztag:anyTags to q,
    /// num, start, media and any; every parameter but searchTerms carries a trailing '?' and so is
    /// optional. The &amp;amp; sequences are the XML form of &amp; inside the attribute.
    /// </summary>
    internal static string Description(Uri server, string supports = "<vizmedia:supports>image</vizmedia:supports><vizmedia:supports>video</vizmedia:supports>")
    {
      return "<OpenSearchDescription " + Namespaces + "><ShortName>assets</ShortName><Description>test assets</Description>" +
        "<Url type='application/atom+xml' template='" + server + "search?q={searchTerms}&amp;num={count?}&amp;start={startIndex?}&amp;media={vizmedia:type?}&amp;any={viztag:anyTags?}'/>" +
        "<atom:link rel='viztags' href='" + server + "tags' type='application/atomcat+xml'/>" +
        "<vizmedia:media>" + supports + "</vizmedia:media></OpenSearchDescription>";
    }

    /// <summary>Entries as kind|title|media type; kind is the category term.</summary>
    internal static HttpStandIn Provider(params string[] entries)
    {
      return Provider(null, entries);
    }

    /// <summary>A provider that supports the given media (image and video when null).</summary>
    private static HttpStandIn Provider(string supports, string[] entries)
    {
      // server is assigned before any request arrives, so the handler can read server.Base when it
      // builds each reply; the null start only lets the lambda capture the variable.
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        switch (request.Path)
        {
          case "/osd":
            // A null supports keeps the default list of image and video.
            return Reply.Xml(supports == null ? Description(server.Base) : Description(server.Base, supports), "application/opensearchdescription+xml");
          case "/service":
            // The collection href 'osd' is relative, and the collection carries the fixed asset
            // and search categories in the types scheme.
            return Reply.Xml("<service xmlns='http://www.w3.org/2007/app' xmlns:atom='http://www.w3.org/2005/Atom'><workspace><atom:title>w</atom:title>" +
              "<collection href='osd'><atom:title>images</atom:title><categories fixed='yes'><atom:category scheme='http://www.selroto.com/types' term='asset'/>" +
              "<atom:category scheme='http://www.selroto.com/types' term='search'/></categories></collection></workspace></service>", "application/atomsvc+xml");
          case "/tags":
            // 'news' has no label, and the third category has its own scheme that differs from the
            // list's tags scheme; the provider test expects 'news' listed by its term and the
            // third left out.
            return Reply.Xml("<categories xmlns='http://www.w3.org/2007/app' xmlns:atom='http://www.w3.org/2005/Atom' scheme='http://www.selroto.com/tags'>" +
              "<atom:category term='pets' label='Pets'/><atom:category term='news'/><atom:category term='x' scheme='http://other'/></categories>");
          case "/search":
            return Reply.Xml(SearchFeed(server.Base, request, entries));
        }
        // Other paths, such as 'missing', yield null, which the download test expects to surface
        // as a WebException.
        return null;
      });
      return server;
    }

    private static string SearchFeed(Uri server, Request request, string[] entries)
    {
      // q '*' matches every entry; otherwise an entry matches when its title contains q. media is
      // a space-separated list, and an empty list accepts every media type.
      var q = request.Query["q"];
      var media = (request.Query["media"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      var hits = entries.Select(e => e.Split('|'))
        .Where(e => q == "*" || e[1].Contains(q))
        .Where(e => media.Length == 0 || media.Contains(e[2]))
        .ToList();
      // start is 1-based, hence Skip(start - 1). start and num must both be in the query, or
      // int.Parse throws.
      var start = int.Parse(request.Query["start"]);
      var num = int.Parse(request.Query["num"]);
      var page = hits.Skip(start - 1).Take(num).Select(e => Entry(server, e[0], e[1], e[2]));
      // A next link is added while start + num <= hits.Count. With 4 hits and num 2, start 1 gives
      // 3 <= 4 and a next start of 3, while start 3 gives 5 > 4 and no link. The next link carries
      // empty media and any values.
      var next = start + num <= hits.Count
        ? "<link rel='next' href='" + server + "search?q=" + HttpUtility.UrlEncode(q) + "&amp;num=" + num + "&amp;start=" + (start + num) + "&amp;media=&amp;any='/>"
        : string.Empty;
      // totalResults counts all hits, not just the page, while startIndex and itemsPerPage echo
      // the request.
      return "<feed xmlns='http://www.w3.org/2005/Atom' xmlns:os='http://a9.com/-/spec/opensearch/1.1/'><id>urn:search</id><title>results</title>" +
        "<updated>2020-01-01T00:00:00Z</updated><os:totalResults>" + hits.Count + "</os:totalResults><os:startIndex>" + start +
        "</os:startIndex><os:itemsPerPage>" + num + "</os:itemsPerPage>" + next + string.Concat(page) + "</feed>";
    }

    private static string Entry(Uri server, string kind, string title, string type)
    {
      // The escaped title is the id and the last segment of each link, so 'cat one' appears as
      // 'cat%20one' in the expected URIs.
      var id = Uri.EscapeDataString(title);
      var head = "<entry xmlns:media='http://search.yahoo.com/mrss/' xmlns:os='http://a9.com/-/spec/opensearch/1.1/'><id>urn:" + id + "</id><title>" + title +
        "</title><updated>2020-01-02T00:00:00Z</updated><category term='" + kind + "'/><category term='pets' scheme='http://www.selroto.com/tags' label='Pets'/>";
      if (kind == "asset")
      {
        // Assets get a self link, a thumbnail, media content sized 640 by 360, and content whose
        // type is the media type plus '/png', for example 'image/png'.
        return head + "<link rel='self' href='" + server + "assets/" + id + "'/>" +
          "<media:thumbnail url='" + server + "thumbs/" + id + "'/><media:content url='" + server + "media/" + id + "' width='640' height='360'/>" +
          "<content type='" + type + "/png' src='" + server + "media/" + id + "'/></entry>";
      }
      if (kind == "person")
      {
        // Persons get an images link whose os:totalResults gives the image count, describedby and
        // transfer-media links, and inline XML content.
        return head + "<link rel='self' href='" + server + "people/" + id + "'/><link rel='images' os:totalResults='4' href='" + server + "people/" + id + "/images'/>" +
          "<link rel='describedby' href='" + server + "people/" + id + "/vdf'/><link rel='transfer-media' href='" + server + "transfer'/>" +
          "<content type='application/xml'><person name='" + title + "'/></content></entry>";
      }
      // Any other kind becomes a plain entry with only a summary.
      return head + "<summary>plain</summary></entry>";
    }

    /// <summary>
    /// Four titles contain 'cat' (two image assets, a person and a text note); 'dog' only matches q
    /// '*'.
    /// </summary>
    private static readonly string[] Pets =
    {
      "asset|cat one|image", "asset|cat two|image", "person|cat person|person", "text|cat note|text", "asset|dog|video"
    };

    [Fact]
    public void DescriptionIsDownloadedAndFillsTheSearchUrl()
    {
      using (var server = Provider())
      {
        // Downloading the description sends one request whose Accept header names the description
        // media type.
        var document = (AssetSearchDocument)OpenSearchParser.DownloadAndParse(server.At("osd"));
        OpenSearchUrlTemplate template;
        Assert.True(document.TryGetSearchUrlTemplate("application/atom+xml", out template));
        // The search asks for q 'cat', media image and audio, and tags a and b. The expected query
        // fills num as 200 and start as 1, leaves out audio (which the description does not list)
        // and joins the tags with a space.
        var uri = new AssetSearchUrlTemplate(document, template)
          .GetSearchUri(new SearchParam("cat", new[] { "image", "audio" }) { AnyTags = new[] { "a", "b" } });

        Assert.Equal("application/opensearchdescription+xml", server.Requests.Single().Headers["Accept"]);
        Assert.Equal(server.At("tags"), document.TagUri);
        Assert.Equal("?q=cat&num=200&start=1&media=image&any=a%20b", uri.Query);
        // A path the server does not answer makes the download throw, and GetBaseException reaches
        // the WebException under any wrapping exception.
        Assert.IsType<WebException>(Record.Exception(() => OpenSearchParser.DownloadAndParse(server.At("missing"))).GetBaseException());
      }
    }

    [Fact]
    public void ServiceDocumentLeadsToTheDescriptionOfItsAssetSearchCollection()
    {
      using (var server = Provider())
      {
        // The first collection only has a categories href; the second has the fixed asset and
        // search categories and a search link to the description.
        var service = XDocument.Parse(
          "<service xmlns='http://www.w3.org/2007/app' xmlns:atom='http://www.w3.org/2005/Atom'><workspace><atom:title>w</atom:title>" +
          "<collection href='" + server.At("news") + "'><atom:title>news</atom:title><categories href='" + server.At("cats") + "'/></collection>" +
          "<collection href='" + server.At("images") + "'><atom:title>images</atom:title><categories fixed='yes'>" +
          "<atom:category scheme='http://www.selroto.com/types' term='asset'/><atom:category scheme='http://www.selroto.com/types' term='search'/></categories>" +
          "<atom:link rel='search' type='application/opensearchdescription+xml' href='" + server.At("osd") + "'/></collection></workspace></service>");

        // Parse follows the search link of the asset search collection and downloads only the
        // description, never the news collection or its categories.
        var document = OpenSearchParser.Parse(service);

        Assert.IsType<AssetSearchDocument>(document);
        Assert.Equal("/osd", server.Requests.Single().Path);
        Assert.Equal(server.At("osd").ToString(), ServiceDocument.Load(service.CreateReader()).GetAssetSearchLinks().Single());
        // This collection has no categories and relative hrefs; given server.Base and 'asset', its
        // osd link still resolves to the absolute description URI.
        var uncategorized = XDocument.Parse("<service xmlns='http://www.w3.org/2007/app' xmlns:atom='http://www.w3.org/2005/Atom'><workspace><atom:title>w</atom:title>" +
          "<collection href='images'><atom:title>images</atom:title><atom:link rel='search' type='application/opensearchdescription+xml' href='osd'/></collection></workspace></service>");
        Assert.Equal(server.At("osd"), OpenSearchParser.GetManyOpenSearchDocumentUriFromServiceDocument(server.Base, uncategorized, "asset").Single());
        // The served service document links relatively to osd, which is fetched in turn to give
        // the description.
        Assert.IsType<AssetSearchDocument>(OpenSearchParser.DownloadAndParse(server.At("service")));
      }
    }

    [Theory]
    [InlineData("<feed xmlns='http://www.w3.org/2005/Atom'/>", typeof(AssetSearchException))]
    [InlineData("<OpenSearchDescription " + Namespaces + "><ShortName>s</ShortName><Description>d</Description><vizmedia:media/></OpenSearchDescription>", typeof(AssetSearchException))]
    [InlineData("<OpenSearchDescription " + Namespaces + "><Description>d</Description></OpenSearchDescription>", typeof(ArgumentException))]
    [InlineData("<OpenSearchDescription " + Namespaces + "><ShortName>s</ShortName><Description>d</Description><Url type='application/atom+xml' template='http://h/?q={foo:bar}'/></OpenSearchDescription>", typeof(UnableToResolveNamespaceException))]
    public void InvalidDescriptionsAreRejected(string xml, Type expected)
    {
      Assert.IsType(expected, Record.Exception(() => OpenSearchParser.Parse(xml)));
    }

    [Fact]
    public void BlankSearchTermsAndMissingRequiredParameters()
    {
      // The atom template requires searchTerms, startPage and language, while the rss template
      // requires viztag:allTags.
      var document = OpenSearchParser.Parse("<OpenSearchDescription " + Namespaces + "><ShortName>s</ShortName><Description>d</Description>" +
        "<Url type='application/atom+xml' template='http://h/?q={searchTerms}&amp;p={startPage}&amp;l={language}'/>" +
        "<Url type='application/rss+xml' template='http://h/?q={searchTerms?}&amp;t={viztag:allTags}'/></OpenSearchDescription>");

      // A blank term is sent as an escaped '*', startPage is filled with 1, and language, given no
      // value, also becomes an escaped '*'.
      Assert.Equal("http://h/?q=" + Uri.EscapeDataString("*") + "&p=1&l=" + Uri.EscapeDataString("*"), document.Urls[0].GetSearchUri(" "));
      // The required allTags has no value, so building the URI throws even though q is optional
      // there.
      Assert.Throws<ParameterValueMissingException>(() => document.Urls[1].GetSearchUri(string.Empty));
    }

    [Fact]
    public void ProviderSearchGivesAssetPersonAndPlainItemsWithTotalsAndPaging()
    {
      using (var server = Provider(Pets))
      {
        var provider = new AssetSearchProvider(server.At("osd"));
        // With MaxResults 2, the first page holds cat one and cat two out of 4 hits, and its Next
        // link, pointing at start 3, is also kept by the provider.
        var first = provider.Search(new SearchParam("cat") { MaxResults = 2 }, CancellationToken.None).Result;
        Assert.Equal(first.Next, provider.Next);
        // Searching by that next URI gives start 3 with cat person and cat note, and no further
        // link since 3 + 2 > 4.
        var second = provider.Search(first.Next, CancellationToken.None).Result;

        // Tags come from the description's tags link: the category in another scheme is absent and
        // the unlabelled one is listed as 'news'.
        Assert.Equal(new[] { "Pets", "news" }, provider.Tags.Select(t => t.Label));
        Assert.Equal(4, first.TotalResults);
        var asset = (AssetItem)first.ResultSet.First();
        Assert.Equal(new[] { "cat one", "cat two" }, first.ResultSet.Select(i => i.Title));
        Assert.Equal(server.At("media/cat%20one"), asset.MediaUri);
        Assert.Equal(server.At("assets/cat%20one"), asset.AssetUri);
        Assert.Equal("image", asset.MediaType);
        // Dimensions join the media content width and height as 'width x height'.
        Assert.Equal("640 x 360", asset.MediaInfo.Dimensions);
        Assert.Equal("Pets", asset.Tags.Single().Label);
        Assert.Equal(3, second.StartIndex);
        Assert.Null(second.Next);
        var person = Assert.IsType<PersonItem>(second.ResultSet.First());
        Assert.Equal(4, person.TotalImages);
        Assert.Equal(server.At("people/cat%20person/images"), person.ImagesUri);
        Assert.Equal("plain", Assert.IsType<BaseItem>(second.ResultSet.Last()).Summary);
      }
    }

    [Fact]
    public void UnsupportedMediaTypesAndNoLinkSendNoSearchAndCancellationStops()
    {
      using (var server = Provider(Pets))
      {
        var provider = new AssetSearchProvider(server.At("osd"));
        // audio is not among the description's supported media, and a null next link gives nothing
        // to follow; both results have a null ResultSet.
        var unsupported = provider.Search(new SearchParam("cat", new[] { "audio" }), CancellationToken.None).Result;
        var noLink = provider.Search((Uri)null, CancellationToken.None).Result;

        Assert.Null(unsupported.ResultSet);
        Assert.Null(noLink.ResultSet);
        // This description has only an RSS template and no atom one, and its search result is
        // empty as well.
        var rssOnly = (AssetSearchDocument)OpenSearchParser.Parse("<OpenSearchDescription " + Namespaces + "><ShortName>s</ShortName><Description>d</Description>" +
          "<Url type='application/rss+xml' template='" + server.At("search") + "?q={searchTerms}'/><vizmedia:media><vizmedia:supports>image</vizmedia:supports></vizmedia:media></OpenSearchDescription>");
        Assert.Null(new AssetSearchProvider(rssOnly).Search(new SearchParam("cat"), CancellationToken.None).Result.ResultSet);
        // None of the three searches reached the search path.
        Assert.DoesNotContain(server.Requests, r => r.Path == "/search");
        // A token that is already cancelled makes the task fail; Wait wraps the cancellation in an
        // AggregateException, hence InnerException.
        var cancelled = provider.Search(new SearchParam("cat"), new CancellationToken(true));
        Assert.IsAssignableFrom<OperationCanceledException>(Record.Exception(() => cancelled.Wait()).InnerException);
      }
    }

    [Fact]
    public void SeveralProvidersAreSearchedAtOnce()
    {
      using (var one = Provider(Pets))
      using (var two = Provider("asset|cat three|image", "asset|bird|image"))
      {
        var searcher = new MultiHostAssetSearcher();
        searcher.AddProvider(new AssetSearchProvider(one.At("osd")));
        // The second provider is added as a parsed description instead of a provider, so both
        // AddProvider overloads are used.
        searcher.AddProvider((AssetSearchDocument)OpenSearchParser.DownloadAndParse(two.At("osd")));

        // Results follow the order in which providers were added, and only asset items are
        // expected: cat person and cat note from the first provider are absent.
        var found = searcher.Search(new SearchParam("cat"), 10).ToEnumerable().ToList();
        // Get(1, 2) reads the combined results from position 1, counted from 0, and takes two,
        // giving cat two and cat three.
        var paged = searcher.Get(1, 2).ToEnumerable().ToList();

        Assert.Equal(new[] { "cat one", "cat two", "cat three" }, found.Select(i => i.Title));
        Assert.Equal(new[] { "cat two", "cat three" }, paged.Select(i => i.Title));
      }
    }

    [Fact]
    public void AProviderWithoutTheMediaTypeIsLeftOutOfASearchOverSeveral()
    {
      using (var images = Provider(Pets))
      using (var sounds = Provider("<vizmedia:supports>audio</vizmedia:supports>", new[] { "asset|cat purr|audio" }))
      {
        var searcher = new MultiHostAssetSearcher();
        searcher.AddProvider(new AssetSearchProvider(images.At("osd")));
        searcher.AddProvider(new AssetSearchProvider(sounds.At("osd")));

        // Only the sounds provider lists audio, so the result holds just its entry, cat purr.
        var found = searcher.Search(new SearchParam("cat", new[] { "audio" }), 10).ToEnumerable().ToList();

        Assert.Equal(new[] { "cat purr" }, found.Select(i => i.Title));
      }
    }
  }
}
