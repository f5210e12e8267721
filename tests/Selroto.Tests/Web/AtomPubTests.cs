/*
 * Drives the syndication client, the asset service and the transfer-job executor against
 * HttpStandIn servers whose request handlers are built here. Collection keeps the titles posted to
 * it in a list and answers with entries made by EntryXml. Each test can therefore check both what
 * the client sent, through the server's recorded Requests, and what it parsed from the reply.
 * TransferFeed and Transfer do the same for transfer destinations, with flags that drop the
 * category each side must carry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.ServiceModel.Syndication;
using System.Xml.Linq;
using Selroto.Web.SyndicationService;
using Selroto.Web.Utilities;
using Xunit;

namespace Selroto.Tests.Web
{
  /// <summary>
  /// AtomPub, the asset service and transfer jobs against a collection server that keeps the entries
  /// posted to it, assigns their ids and answers with them.
  /// </summary>
  public class AtomPubTests
  {
    /// <summary>
    /// Shared with PilotAndAssetTests, which builds its Atom XNamespace from it.
    /// </summary>
    internal const string Atom = "http://www.w3.org/2005/Atom";

    /// <summary>
    /// The self link is server + elements/ + id, so a client that follows it lands on the by-id GET
    /// branch of Collection. Extra is spliced in as raw XML before the closing tag, which is how
    /// callers add a category.
    /// </summary>
    internal static string EntryXml(Uri server, string id, string title, string extra = "")
    {
      return "<entry xmlns='" + Atom + "'><id>" + id + "</id><title>" + title + "</title><updated>2020-01-02T00:00:00Z</updated>" +
        "<link rel='self' href='" + server + "elements/" + id + "'/>" + extra + "</entry>";
    }

    /// <summary>A collection server; typeOfReplies is the content type of POST/PUT answers.</summary>
    internal static HttpStandIn Collection(string typeOfReplies)
    {
      // Only titles are kept, in posting order, and ids are 1-based positions: entry n is stored[n
      // - 1]. After POSTs of first and second, a PUT to elements/1 turns the list into changed,
      // second.
      var stored = new System.Collections.Generic.List<string>();
      // Declared before it is assigned so the handler can reach server.Base and server.At. The
      // handler only runs on requests, which come after the assignment.
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        // The service document lists an untyped collection first, so a client that picks by x:type
        // must skip it to reach elements.
        if (request.Path == "/" )
          return Reply.Xml("<service xmlns='http://www.w3.org/2007/app' xmlns:atom='" + Atom + "' xmlns:x='http://www.selroto.com/xmlns/types'><workspace>" +
            "<atom:title>w</atom:title><collection href='" + server.At("other") + "'><atom:title>o</atom:title></collection>" +
            "<collection x:type='dataelements' href='" + server.At("elements") + "'><atom:title>e</atom:title></collection></workspace></service>",
            "application/atomsvc+xml");
        if (request.Path == "/elements" && request.Method == "GET")
          return Reply.Xml("<feed xmlns='" + Atom + "'><id>urn:f</id><title>elements</title><updated>2020-01-01T00:00:00Z</updated>" +
            string.Concat(stored.Select((title, i) => EntryXml(server.Base, (i + 1).ToString(), title))) + "</feed>");
        // Any other GET reads the last path segment as a 1-based id and indexes the list with it.
        if (request.Method == "GET")
        {
          var index = int.Parse(request.Path.Split('/').Last()) - 1;
          return Reply.Xml(EntryXml(server.Base, (index + 1).ToString(), stored[index]), "application/atom+xml;type=entry");
        }
        // Every request that is not a GET is read as a POST or PUT carrying an Atom entry. Only
        // its title is kept, so an id set by the client is replaced by the position.
        var posted = SyndicationItem.Load(System.Xml.XmlReader.Create(new MemoryStream(request.Body)));
        var id = request.Method == "POST" ? stored.Count + 1 : int.Parse(request.Path.Split('/').Last());
        if (request.Method == "POST") stored.Add(posted.Title.Text);
        else stored[id - 1] = posted.Title.Text;
        // POST answers 201 and PUT answers 200, both with typeOfReplies as content type, which
        // lets a test make the reply look like a feed instead of an entry.
        return new Reply(request.Method == "POST" ? 201 : 200, typeOfReplies, EntryXml(server.Base, id.ToString(), posted.Title.Text));
      });
      return server;
    }

    [Fact]
    public void AtomPubServiceDocumentFeedEntryPostAndPut()
    {
      // The reply content type has spaces and a charset parameter, and the client must still take
      // it as an Atom entry.
      using (var server = Collection("application/atom+xml; type=entry; charset=utf-8"))
      {
        var service = new SyndicationServiceAsync(server.Base);
        // GetFeedLink picks the collection by its x:type, so the untyped collection listed first
        // is passed over.
        var collection = service.GetServiceDocument().Wait().GetFeedLink("dataelements");
        var posted = service.PostItem(new SyndicationItem("first", "text", null) { Id = "urn:new" }, collection).Wait();
        service.PostItem(new SyndicationItem("second", "text", null), collection).Wait();
        // The PUT goes to the self link of the first posted entry, elements/1, so the first stored
        // title becomes changed while the second stays.
        var put = service.PutItem(new SyndicationItem("changed", "text", null), posted.GetSelfLink()).Wait();
        var feed = service.GetFeedAsync("elements").Result;
        var item = service.GetItem(server.At("elements/2")).Wait();

        // Request 0 is the service document GET and request 1 the first POST. That is why the id
        // the client sent is read from Requests[1], while the parsed reply carries the server's id
        // 1.
        Assert.Equal("application/atomsvc+xml", server.Requests.First().Headers["Accept"]);
        Assert.Equal(server.At("elements"), collection);
        Assert.Equal("urn:new", XDocument.Parse(server.Requests[1].Text).Root.Element(XName.Get("id", Atom)).Value);
        Assert.Equal("1", posted.Id);
        Assert.Equal("changed", put.Title.Text);
        Assert.Equal(new[] { "changed", "second" }, feed.Items.Select(i => i.Title.Text));
        Assert.Equal("second", item.Title.Text);
      }
    }

    [Fact]
    public void PostReplyThatIsNotAnEntryGivesNoItem()
    {
      // Replies to POST are labelled type=feed; Assert.Null shows the client then yields null
      // instead of parsing the body as an entry.
      using (var server = Collection("application/atom+xml;type=feed"))
      {
        Assert.Null(new SyndicationServiceAsync(server.Base).PostItem(new SyndicationItem("a", "b", null), server.At("elements")).Wait());
      }
    }

    [Fact]
    public void ImageIsPostedToTheAssetService()
    {
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        // GET serves the entry the Location header points at, titled fetched so it can be told
        // apart from a reply named by Slug.
        if (request.Method == "GET")
          return Reply.Xml(EntryXml(server.Base, "img2", "fetched", "<category term='asset'/>"));
        var slug = request.Headers["Slug"];
        // Without a Slug the service creates the entry and only points at it.
        return slug == null
          ? new Reply(201, null, string.Empty).With("Location", server.At("assets/img2").ToString())
          : new Reply(201, "application/atom+xml", EntryXml(server.Base, "img1", slug, "<category term='asset'/>"));
      });
      using (server)
      {
        var assets = new AssetSyndicationServiceAsync(new SyndicationServiceAsync(server.Base));
        var image = new MemoryStream(new byte[] { 1, 2, 3, 4 });

        // The same stream is posted twice. The two body checks and the final Position of 0 show
        // that all four bytes are sent both times and the stream is left at position zero.
        var named = assets.PostImage(image, server.At("images"), "sunset.png").Wait();
        // With no file name, no Slug header is sent and the server answers only with Location; an
        // unnamed.Title of fetched shows the service then reads that entry with a GET.
        var unnamed = assets.PostImage(image, server.At("images")).Wait();

        Assert.Equal("sunset.png", named.Title);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, server.Requests[0].Body);
        Assert.Equal(0, image.Position);
        Assert.Null(server.Requests[1].Headers["Slug"]);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, server.Requests[1].Body);
        Assert.Equal("fetched", unnamed.Title);
        // A stored deflate block: the image comes from a stream that cannot seek.
        var unseekable = new DeflateStream(new MemoryStream(new byte[] { 1, 4, 0, 0xFB, 0xFF, 1, 2, 3, 4 }), CompressionMode.Decompress);
        // Posting from a stream that cannot seek must still send the same four bytes, as the last
        // recorded body shows.
        Assert.Equal("streamed.png", assets.PostImage(unseekable, server.At("images"), "streamed.png").Wait().Title);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, server.Requests.Last().Body);
      }
    }

    /// <summary>
    /// Two entries carry mam:collection links to jobs/archive and jobs/playout, tagged archive and
    /// soon-used. Destination adds the feed-level transfer-destination category.
    /// </summary>
    private static string TransferFeed(Uri server, bool destination)
    {
      Func<string, string, string> entry = (name, term) =>
        "<entry><id>urn:" + name + "</id><title>" + name + "</title><updated>2020-01-01T00:00:00Z</updated>" +
        "<mam:collection xmlns:mam='http://www.selroto.com/2010/mam' href='" + server + "jobs/" + name + "'>" +
        "<category term='" + term + "'/></mam:collection></entry>";
      return "<feed xmlns='" + Atom + "'><id>urn:t</id><title>t</title><updated>2020-01-01T00:00:00Z</updated>" +
        (destination ? "<category scheme='http://www.selroto.com/types' term='transfer-destination'/>" : string.Empty) +
        entry("archive", "archive") + entry("playout", "soon-used") + "</feed>";
    }

    /// <summary>
    /// GET returns the transfer feed and every other request gets a job entry in state Scheduling.
    /// validReply decides whether that entry carries the transfer-request category.
    /// </summary>
    private static HttpStandIn Transfer(bool destination, bool validReply)
    {
      HttpStandIn server = null;
      server = new HttpStandIn(request =>
      {
        if (request.Method == "GET")
          return Reply.Xml(TransferFeed(server.Base, destination));
        return Reply.Xml("<entry xmlns='" + Atom + "' xmlns:mam='http://www.selroto.com/2010/mam'><id>urn:job</id><title>job</title>" +
          "<updated>2020-01-01T00:00:00Z</updated>" +
          (validReply ? "<category scheme='http://www.selroto.com/types' term='transfer-request'/>" : string.Empty) +
          "<mam:state>Scheduling</mam:state><mam:progress>0</mam:progress></entry>");
      });
      return server;
    }

    [Fact]
    public void MediaSoonUsedPostsOnceToTheSoonUsedCollection()
    {
      using (var server = Transfer(true, true))
      {
        // Only the playout entry is tagged soon-used, so exactly one POST is expected, to
        // jobs/playout with an empty body, and its reply is the single job.
        var jobs = new AssetJobExecutor(new AssetTrigger()).NotifyMediaWillSoonBeUsed(server.At("transfer")).Result;

        Assert.Equal("urn:job", jobs.Single().Id);
        var post = server.Requests.Single(r => r.Method == "POST");
        Assert.Equal("/jobs/playout", post.Path);
        Assert.Empty(post.Body);
      }
    }

    [Fact]
    public void TransferFeedAndReplyMustCarryTheirCategories()
    {
      using (var notDestination = Transfer(false, true))
      using (var badReply = Transfer(true, false))
      {
        var executor = new AssetJobExecutor(new AssetTrigger());

        // Without the destination category the executor returns no jobs and posts nothing.
        Assert.Empty(executor.NotifyMediaWillSoonBeUsed(notDestination.At("transfer")).Result);
        Assert.DoesNotContain(notDestination.Requests, r => r.Method == "POST");
        // A job reply without transfer-request fails the call. Waiting on the task wraps the
        // failure, so its inner exception is the one checked.
        var error = Record.Exception(() => executor.NotifyMediaWillSoonBeUsed(badReply.At("transfer")).Wait());
        Assert.IsType<InvalidDataException>(error.InnerException);
      }
    }
  }
}
