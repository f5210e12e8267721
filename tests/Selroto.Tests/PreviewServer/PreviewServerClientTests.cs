/*
 * Runs PreviewServerClient against an HttpStandIn playing the preview server. A snapshot answered
 * with an image gives one preview. An Atom feed gives one preview per entry, each fetched from its
 * alternate link. Other answers, or no server at all, become PreviewException error codes. Fetches
 * run on a task with a 20 s limit so that a hang fails the test instead of stalling the run. The
 * last test checks BuildRequestUrl with no server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Selroto.FenleRio.PreviewServer.Client;
using Selroto.Tests.Web;
using Selroto.Vdf;
using Selroto.XmlWrappers;
using Xunit;

namespace Selroto.Tests.PreviewServer
{
  /// <summary>Preview fetches from a preview server played by an HTTP stand-in on 127.0.0.1.</summary>
  public class PreviewServerClientTests
  {
    /// <summary>
    /// Answers /snapshot with <see cref="Snapshot"/> (status, content type, body) and /img/N with a
    /// one-byte image/png body N; records the query of each /snapshot request.
    /// </summary>
    sealed class Server : IDisposable
    {
      readonly HttpStandIn http;
      /// <summary>
      /// Tests replace this before fetching. The handler reads it on every request.
      /// </summary>
      public Tuple<int, string, string> Snapshot = Tuple.Create(200, "image/png", "PNG");

      public Server()
      {
        http = new HttpStandIn(request =>
        {
          // Substring(5) removes "/img/", so /img/1 answers with the body "1".
          var reply = request.Path.StartsWith("/img/") ? Tuple.Create(200, "image/png", request.Path.Substring(5)) : Snapshot;
          // {url} becomes the server's base address so that feed links point back to the same
          // server.
          return new Reply(reply.Item1, reply.Item2, reply.Item3.Replace("{url}", Url));
        });
      }

      public string Url { get { return http.Base.ToString(); } }

      /// <summary>
      /// Uri.Query keeps its leading '?'.
      /// </summary>
      public IEnumerable<string> Queries { get { return http.Requests.Where(r => r.Path == "/snapshot").Select(r => r.Url.Query); } }

      public static string Feed(params string[] entries)
      {
        return "<feed xmlns='http://www.w3.org/2005/Atom'>" + string.Concat(entries.Select(e => "<entry>" + e + "</entry>")) + "</feed>";
      }

      public void Dispose() { http.Dispose(); }
    }

    static readonly Payload Payload = Payload.Parse("<payload xmlns='http://www.selroto.com/types'><field name='title'><value>Hi</value></field></payload>");

    static PreviewRequest Request() { return new PreviewRequest().WithPayload(Payload); }

    static string Body(Preview preview)
    {
      // The whole image stream is read as text.
      return new StreamReader(preview.ImageStream).ReadToEnd();
    }

    static T Within<T>(Func<T> fetch)
    {
      // If the fetch throws, Wait throws AggregateException and the test fails with that.
      var task = Task.Run(fetch);
      Assert.True(task.Wait(20000), "no answer within 20 s");
      return task.Result;
    }

    static PreviewException ErrorOf(string url)
    {
      var task = Task.Run(() => new PreviewServerClient(new Uri(url)).FetchSingleSync(Request()));
      // A failed task makes Wait throw AggregateException. The inner exception must be a
      // PreviewException, or the cast throws.
      Assert.Throws<AggregateException>(() => task.Wait(20000));
      return (PreviewException)task.Exception.InnerException;
    }

    [Fact]
    public void OnePreviewIsFetched()
    {
      using (var server = new Server())
      {
        var snapshot = new SnapshotRequest();
        // The base path "any/path" is ignored: the request is still recorded under /snapshot.
        var preview = Within(() => new PreviewServerClient(new Uri(server.Url + "any/path")).FetchSingleSync(Request().WithScene("news/lower").WithSnapshotDetails(snapshot)));

        // A single preview has ImageSetIndex 0.
        Assert.Equal(new object[] { "image/png", "PNG", 0 }, new object[] { preview.MediaType, Body(preview), preview.ImageSetIndex });
        // The query is split into unescaped name/value pairs. Escaping keeps '&' and '=' out of
        // the values.
        var query = server.Queries.Single().TrimStart('?').Split('&').ToDictionary(p => p.Split('=')[0], p => Uri.UnescapeDataString(p.Split('=')[1]));
        // s carries the snapshot details as XML, sc the scene and p the payload.
        Assert.Equal(new[] { snapshot.ToXml(), "news/lower", Payload.ToString() }, new[] { query["s"], query["sc"], query["p"] });
      }
    }

    [Fact]
    public void FeedOfPreviewsComesInFeedOrder()
    {
      using (var server = new Server())
      {
        // The second entry lists a self link before its alternate one, so the client must choose
        // by rel, not by position.
        server.Snapshot = Tuple.Create(200, "application/atom+xml", Server.Feed("<link rel='alternate' href='{url}img/0'/>", "<link rel='self' href='x'/><link rel='alternate' href='{url}img/1'/>"));
        var previews = Within(() => new PreviewServerClient(new Uri(server.Url)).FetchSync(Request()));

        Assert.Equal(new[] { 0, 1 }, previews.Select(p => p.ImageSetIndex));
        Assert.Equal(new[] { "0", "1" }, previews.Select(Body));
      }
    }

    [Fact]
    public void EmptyFeedCompletesWithNoPreviews()
    {
      using (var server = new Server())
      {
        server.Snapshot = Tuple.Create(200, "application/atom+xml", Server.Feed());
        Assert.Empty(Within(() => new PreviewServerClient(new Uri(server.Url)).FetchSync(Request())));
      }
    }

    [Fact]
    public void ServerErrorDocumentIsReported()
    {
      using (var server = new Server())
      {
        // A 500 answer with an ErrorReport body gives ErrorReturnedByServer, with the server's
        // code and description.
        server.Snapshot = Tuple.Create(500, "text/xml", new ErrorReport("render", "42", "scene not found").ToXml());
        var error = ErrorOf(server.Url);

        Assert.Equal(PreviewErrorCode.ErrorReturnedByServer, error.ErrorCode);
        Assert.Equal(new[] { "42", "scene not found" }, new[] { error.ServerErrorReport.Code, error.ServerErrorReport.Description });
      }
    }

    [Theory]
    [InlineData(200, "text/plain", "hello", PreviewErrorCode.UnknownContentType)]
    [InlineData(200, "application/atom+xml", "<feed xmlns='http://www.w3.org/2005/Atom'><entry><link rel='self' href='{url}img/0'/></entry></feed>", PreviewErrorCode.MissingAlternateLink)]
    [InlineData(404, "text/html", "<html/>", PreviewErrorCode.MalformedErrorReportReceived)]
    public void OtherAnswersBecomeErrorCodes(int status, string contentType, string body, PreviewErrorCode code)
    {
      using (var server = new Server())
      {
        server.Snapshot = Tuple.Create(status, contentType, body);
        Assert.Equal(code, ErrorOf(server.Url).ErrorCode);
      }
    }

    [Fact]
    public void NoServerIsACommunicationError()
    {
      // Port 0 lets the system pick a free port. Stopping the listener again leaves nothing
      // listening on it.
      var closed = new TcpListener(IPAddress.Loopback, 0);
      closed.Start();
      var url = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/";
      closed.Stop();
      Assert.Equal(PreviewErrorCode.CommunicationError, ErrorOf(url).ErrorCode);
    }

    [Fact]
    public void RequestUrlFollowsItsLatestParts()
    {
      var client = new PreviewServerClient(new Uri("http://127.0.0.1:9/base"));
      // Here the payload is passed as a URL string rather than a Payload.
      var request = new PreviewRequest().WithPayload("http://127.0.0.1/atom/7/").WithScene("one");

      // The scene comes before the payload, and the payload's ':' and '/' are percent-escaped.
      Assert.Contains("&sc=one&p=http%3A%2F%2F127.0.0.1%2Fatom%2F7%2F", client.BuildRequestUrl(request).Query);
      // WithScene changes the request in place, and each BuildRequestUrl call reflects the latest
      // scene.
      request.WithScene("two");
      Assert.Contains("&sc=two&", client.BuildRequestUrl(request).Query);
      Assert.Equal("/snapshot", client.BuildRequestUrl(request).AbsolutePath);
      // A request with no payload throws ArgumentException.
      Assert.Throws<ArgumentException>(() => client.BuildRequestUrl(new PreviewRequest()));
    }
  }
}
