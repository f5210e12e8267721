/*
 * Calls the web interop guest modules as the host does and checks what reaches the callback
 * interfaces. Each test instance installs a plain SynchronizationContext in its constructor and
 * restores the previous one on Dispose. Calls implements every callback interface by appending to
 * Seen and releasing a semaphore once per call, so a test can wait for an exact number of
 * callbacks before reading them. HttpStandIn servers decide per path what to answer, covering
 * credentials, slow replies, missing paths, transfer jobs and paged search providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Selroto.Tests.Web;
using Selroto.Web.Interop;
using Xunit;

namespace Selroto.Tests.WebInterop
{
  /// <summary>
  /// The web guest modules as the host calls them; the test installs the host's synchronization
  /// context (the plain one, which runs posts on the thread pool) and plays the callbacks.
  /// </summary>
  public class WebInteropTests : IDisposable
  {
    private const string Atom = "http://www.w3.org/2005/Atom";
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the context in place
    /// before the swap, and Dispose can put it back.
    /// </summary>
    private readonly SynchronizationContext previous = SynchronizationContext.Current;

    public WebInteropTests()
    {
      SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
    }

    public void Dispose()
    {
      SynchronizationContext.SetSynchronizationContext(previous);
    }

    private sealed class Calls : IAsyncDownloadCallbackListener, IVmeAvailabilityCallback, IAssetExecutingCallback, IAssetSearchCallbackListener
    {
      public readonly List<object> Seen = new List<object>();
      public readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
      /// <summary>
      /// Seen is filled under its own lock because callbacks may arrive on pool threads; each call
      /// releases Signal once.
      /// </summary>
      private void Add(object call) { lock (Seen) Seen.Add(call); Signal.Release(); }
      public void OnDownloadFinished(IAsyncDownloadOperation operation) { Add(operation.GetResult().GetString()); }
      public void VmeAvailable(bool available) { Add(available); }
      public void ReportError(string message) { Add("error: " + message); }
      public void ReportJobExecutingResult(ITransferRequestList result) { Add(result.ElementAt(0)); }
      public void ReportInitialResult(int totalResult) { Add(totalResult); }
      /// <summary>
      /// Recorded as title n/total, the form the search test compares.
      /// </summary>
      public void ReportPartialResultProgress(IAssetSearchItem item, int currentCount, int totalCount) { Add(item.Title + " " + currentCount + "/" + totalCount); }
      /// <summary>
      /// Persons are recorded with their description and current count only.
      /// </summary>
      public void ReportPersonSearchResultProgress(IPerson item, int currentCount, int totalCount) { Add("person " + item.Description + " " + currentCount); }
      /// <summary>
      /// Waits for count callbacks, up to five seconds each, and fails with the index of the first
      /// one missing.
      /// </summary>
      public void Wait(int count) { for (var i = 0; i < count; i++) Assert.True(Signal.Wait(5000), "callback " + i + " missing"); }
    }

    private static Reply Text(string body) { return new Reply(200, "text/plain", body); }

    [Fact]
    public void DotNetWeb_DownloadsWithTheCredentialsOfEachPrefix()
    {
      // Each path accepts only its own user:password pair.
      var users = new Dictionary<string, string> { { "/a/x", "ann:pw1" }, { "/b/x", "bob:pw2" } };
      using (var server = new HttpStandIn(r =>
      {
        string user;
        if (!users.TryGetValue(r.Path, out user)) return null;
        var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
        // The expected header is Basic plus the base64 of user:password in UTF-8. A wrong or
        // missing header gets 401 with a Basic challenge.
        return r.Headers["Authorization"] == expected ? Text("hello " + user.Split(':')[0]) : new Reply(401, "text/plain", "no").With("WWW-Authenticate", "Basic realm=\"r\"");
      }))
      using (var web = new DotNetWebGuestModule())
      {
        web.UpdateUriAuthentication(server.At("a/").ToString(), "ann", "pw1");
        // Registering the b/ prefix again with the right password replaces the wrong one, since
        // the download of b/x below succeeds.
        web.UpdateUriAuthentication(server.At("b/").ToString(), "bob", "wrong");
        web.UpdateUriAuthentication(server.At("b/").ToString(), "bob", "pw2");

        Assert.Equal("hello ann", web.Download(server.At("a/x").ToString(), false).GetString());
        Assert.Equal("hello bob", web.Download(server.At("b/x").ToString(), false).GetString());
        Assert.Null(web.Download(server.At("b/x").ToString(), true).ErrorMessage);
        // No path under c/ is handled, and the test expects the error message to contain 404.
        Assert.Contains("404", web.Download(server.At("c/x").ToString(), false).ErrorMessage);
      }
    }

    [Fact]
    public void DotNetWeb_DownloadAsyncCallsBackOnceUnlessCancelled()
    {
      var release = new ManualResetEventSlim();
      // The slow path blocks until release is set or five seconds pass.
      using (var server = new HttpStandIn(r => { if (r.Path == "/slow") release.Wait(5000); return Text("body of " + r.Path); }))
      using (var web = new DotNetWebGuestModule())
      {
        var calls = new Calls();
        var operation = web.DownloadAsync(server.At("fast").ToString(), calls);
        calls.Wait(1);
        Assert.Equal("body of /fast", operation.GetResult().GetString());

        var cancelled = new Calls();
        // The request is cancelled before the blocked reply is released. No callback may then
        // arrive within half a second, and the first listener must still hold only its single fast
        // result.
        web.DownloadAsync(server.At("slow").ToString(), cancelled).Cancel();
        release.Set();
        Assert.False(cancelled.Signal.Wait(500));
        Assert.Equal(new object[] { "body of /fast" }, calls.Seen);
      }
    }

    [Fact]
    public void VmeUtils_TellsWhetherTheServiceAnswers()
    {
      using (var server = new HttpStandIn(r => r.Path == "/service" ? Text("ok") : null))
      {
        var calls = new Calls();
        var vme = new VmeUtilsGuestModule();
        vme.CheckVmeAvailability(server.At("service").ToString(), 5000, calls);
        vme.CheckVmeAvailability(server.At("missing").ToString(), 5000, calls);
        calls.Wait(2);
        // The two checks may answer in either order, so the results are sorted before comparing.
        Assert.Equal(new[] { false, true }, calls.Seen.Cast<bool>().OrderBy(b => b));
      }
      var closed = new Calls();
      // A connection to port 1 on the loopback address is expected to fail, and that too must
      // report false.
      new VmeUtilsGuestModule().CheckVmeAvailability("http://127.0.0.1:1/service", 5000, closed);
      closed.Wait(1);
      Assert.Equal(false, closed.Seen.Single());
    }

    /// <summary>
    /// Each case gives the job elements of the POST reply and the expected State Progress Warning
    /// string. Active maps to Processing, and Completed maps to Done with progress 0 and an empty
    /// warning. A reply without a state is reported as an error string instead of a transfer
    /// request.
    /// </summary>
    [Theory]
    [InlineData("<mam:state>active</mam:state><mam:progress>40</mam:progress><mam:warning>slow</mam:warning>", "Processing 40 slow")]
    [InlineData("<mam:state>Completed</mam:state>", "Done 0 ")]
    [InlineData("<mam:progress>1</mam:progress>", "error")]
    public void AssetJobExecutor_ReportsTheTransferRequestsOfTheSoonUsedCollection(string job, string expected)
    {
      HttpStandIn server = null;
      // GET returns a transfer-destination feed with one soon-used collection at jobs/playout. Any
      // POST gets a job entry with self link jobs/1, the transfer-request category and the case's
      // job elements.
      server = new HttpStandIn(r => r.Method == "GET"
        ? Reply.Xml("<feed xmlns='" + Atom + "'><id>urn:t</id><title>t</title><updated>2020-01-01T00:00:00Z</updated>" +
            "<category scheme='http://www.selroto.com/types' term='transfer-destination'/><entry><id>urn:p</id><title>p</title>" +
            "<updated>2020-01-01T00:00:00Z</updated><mam:collection xmlns:mam='http://www.selroto.com/2010/mam' href='" + server.At("jobs/playout") +
            "'><category term='soon-used'/></mam:collection></entry></feed>")
        : Reply.Xml("<entry xmlns='" + Atom + "' xmlns:mam='http://www.selroto.com/2010/mam'><id>urn:job</id><title>job</title>" +
            "<updated>2020-01-01T00:00:00Z</updated><link rel='self' href='" + server.At("jobs/1") + "'/>" +
            "<category scheme='http://www.selroto.com/types' term='transfer-request'/>" + job + "</entry>"));
      using (server)
      {
        var calls = new Calls();
        var executor = new AssetJobExecutorGuestModule();
        executor.SetCallbackListener(calls);
        // The guest module takes the asset entry as an XML string and follows its transfer-media
        // link.
        executor.NotifyTheMediaWillSoonBeUsed("<entry xmlns='" + Atom + "'><id>urn:a</id><title>a</title><updated>2020-01-01T00:00:00Z</updated>" +
          "<link rel='transfer-media' href='" + server.At("transfer") + "'/></entry>");
        calls.Wait(1);

        // An error is reported as a string, so the cast gives null and the case expects error.
        var request = calls.Seen.Single() as ITransferRequest;
        Assert.Equal(expected, request == null ? "error" : request.State + " " + request.Progress + " " + request.Warning);
        if (request != null) Assert.Equal(server.At("jobs/1").ToString(), request.SelfLink);
        // Every case, including the error case, posts exactly once to the soon-used collection.
        Assert.Equal("/jobs/playout", server.Requests.Single(r => r.Method == "POST").Path);
      }
    }

    /// <summary>
    /// The tests set only SearchText, MaxResults and DuplicateItemRemover; the rest keep their
    /// defaults.
    /// </summary>
    private sealed class Params : ISearchParams
    {
      public string SearchText { get; set; }
      public DateTime FromDate { get; set; }
      public DateTime ToDate { get; set; }
      public ISearchTypeList SearchTypes { get; set; } = new Types();
      public IAssetKeywordList Keywords { get; set; }
      public IAssetKeywordList DisallowedKeywords { get; set; }
      public bool MustHaveAllTags { get; set; }
      public bool SearchForPortraits { get; set; }
      public int MaxResults { get; set; }
      public int StartIndex { get; set; }
      public bool IgnoreStartIndex { get; set; }
      public int Count { get; set; }
      public int PersonId { get; set; }
      public IDuplicateItemRemover DuplicateItemRemover { get; set; }
    }

    /// <summary>
    /// An empty search type list; ElementAt throws for any index.
    /// </summary>
    private sealed class Types : ISearchTypeList
    {
      public int Count() { return 0; }
      public SearchType ElementAt(int index) { throw new ArgumentOutOfRangeException(); }
    }

    /// <summary>
    /// Four records contain cat and one does not, so a search for cat totals 4 at each provider.
    /// </summary>
    private static readonly string[] Pets = { "asset|cat one|image", "asset|cat two|image", "person|cat person|person", "text|cat note|text", "asset|dog|video" };

    [Fact]
    public void AssetSearch_ReportsItemsAndPersonsOfEveryProviderAndPagesThem()
    {
      using (var first = AssetSearchTests.Provider(Pets))
      using (var second = AssetSearchTests.Provider(Pets))
      {
        var calls = new Calls();
        var search = new AssetSearchGuestModule();
        search.SetCallbackListener(calls);
        search.Configure(first.At("osd").ToString(), "", "");
        // Answered from the provider configured at osd: video is supported, audio is not.
        Assert.True(search.CheckIfProvidersSupportMediaType(SearchType.VideoSearch));
        Assert.False(search.CheckIfProvidersSupportMediaType(SearchType.AudioSearch));
        Assert.Equal("Pets", search.GetKeywords().ElementAt(0).Label);

        // One provider, two items a page: cat one and cat two (asset), cat person, cat note (text, not reported).
        search.Search(new Params { SearchText = "cat", MaxResults = 2 });
        calls.Wait(3);
        // The total 4 comes first, then the two items of the first page, each with its position
        // over the total.
        Assert.Equal(new object[] { 4, "cat one 1/4", "cat two 2/4" }, calls.Seen);
        Assert.True(search.HasNextResult);
        // The next page reports the total again and then the person, while the text note gives no
        // callback.
        search.GetNext();
        calls.Wait(2);
        Assert.Equal(new object[] { 4, "person cat person 1" }, calls.Seen.Skip(3));

        // Two providers: the totals add up; the same ids at the second provider are duplicates.
        search.Configure(second.At("osd").ToString(), null, null);
        calls.Seen.Clear();
        // Configuring again adds the second provider instead of replacing the first, so the total
        // is 4 + 4 = 8. The duplicate remover drops the second provider's copies, leaving three
        // progress calls, with the person at count 3 after the two items.
        search.Search(new Params { SearchText = "cat", DuplicateItemRemover = new DuplicateItemRemoverFactory().CreateDuplicateItemRemover() });
        calls.Wait(4);
        Assert.Equal(new object[] { 8, "cat one 1/8", "cat two 2/8", "person cat person 3" }, calls.Seen);
        // No further callback arrives for the dropped duplicates.
        Assert.False(calls.Signal.Wait(300));
      }
    }

    [Fact]
    public void AssetXmlParser_ReadsAnAssetEntry()
    {
      var xml = "<entry xmlns='" + Atom + "' xmlns:media='http://search.yahoo.com/mrss/'><id>urn:a1</id><title>Sunset</title><summary>red sky</summary>" +
        "<updated>2020-01-02T00:00:00Z</updated><category term='asset'/><category term='sky' scheme='http://www.selroto.com/tags' label='Sky'/>" +
        "<link href='http://assets/page'/><link rel='invoker' href='http://assets/any'/><link rel='invoker' type='application/vnd.selroto.easycut' href='http://assets/cut'/>" +
        "<link rel='self' href='http://assets/a1'/><link rel='crop_ingest' href='http://assets/crop'/>" +
        "<media:thumbnail url='http://assets/t1'/><media:content url='http://assets/m1' width='640' height='360'/>" +
        "<content type='image/png' src='http://assets/m1.png'/></entry>";

      var item = new AssetXmlParser().ParseAssetXml(xml);

      // MediaUri and MediaType come from the content element, with image/png reduced to image.
      // Duration is 00:00:00 when the entry gives none.
      Assert.Equal(new[] { "urn:a1", "Sunset", "red sky", "http://assets/m1.png", "image", "http://assets/a1", "http://assets/crop", "00:00:00" },
        new[] { item.ID, item.Title, item.Description, item.MediaUri, item.MediaType, item.AssetUri, item.CropIngestUri, item.Duration });
      Assert.Equal("640 x 360", item.MediaInfo.Dimensions);
      // Of the two invoker links, the one typed as easycut is chosen over the untyped one.
      Assert.Equal("http://assets/cut", item.EasycutInvokerUri);
      Assert.Equal("http://assets/t1", item.MediaInfo.Uri);
      Assert.Equal("Sky", item.Keywords.ElementAt(0).Label);
      // The source XML is kept unchanged on the item.
      Assert.Equal(xml, item.AssetXml);
      Assert.Null(item.LinkedPerson);
    }
  }
}
