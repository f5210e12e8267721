/*
 * Tests HttpTools, UriGetter, CachingUriGetter and CustomRequestUriGetter against an HttpStandIn.
 * xunit builds a new instance of this class for each test, so each test gets a fresh server, and
 * Dispose closes it. Answer serves fixed paths. Seen flattens the recorded requests into "method
 * path accept-encoding token body" lines, so a missing header shows as an empty field. The request
 * counts in these lines prove where caching skipped the network.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Selroto.Tests.Web;
using Selroto.Utilities.General;
using Xunit;

namespace Selroto.Tests.Utilities
{
  public class HttpGetterTests : IDisposable
  {
    private readonly HttpStandIn http = new HttpStandIn(Answer);
    private readonly string baseUri;

    public HttpGetterTests()
    {
      baseUri = http.Base.ToString();
    }

    public void Dispose()
    {
      http.Dispose();
    }

    /// <summary>Answers /text, /gzip (compressed), /echo (the posted body) and anything else with 404.</summary>
    private static Reply Answer(Request request)
    {
      switch (request.Path)
      {
        case "/text":
          // The non-ASCII character checks that the body is written and read back as UTF-8.
          return new Reply(200, null, "hello ø");
        case "/gzip":
          var packed = new MemoryStream();
          // The GZipStream must be disposed before ToArray so the compressed data is flushed.
          // MemoryStream.ToArray still works after the stream is closed.
          using (var zip = new GZipStream(packed, CompressionMode.Compress))
          {
            var raw = Encoding.UTF8.GetBytes("zipped text");
            zip.Write(raw, 0, raw.Length);
          }
          // Raw Bytes replace the null Body, and the Content-Encoding header tells the client to
          // decompress them.
          return new Reply(200, null, null) { Bytes = packed.ToArray() }.With("Content-Encoding", "gzip");
        case "/echo":
          return new Reply(200, null, "got " + request.Text);
        default:
          return new Reply(404, null, "nope");
      }
    }

    private string[] Seen()
    {
      // The NameValueCollection indexer gives null for a missing header, which joins in as an
      // empty field.
      return http.Requests.Select(r => r.Method + " " + r.Path + " " + r.Headers["Accept-Encoding"] + " " + r.Headers["X-Token"] + " " + r.Text).ToArray();
    }

    [Fact]
    public void HttpToolsDecodesGzipAndPostsTheBody()
    {
      Assert.Equal("zipped text", HttpTools.FetchUrlAsString(baseUri + "gzip", null, true));
      Assert.Equal("got a=1&b=2", HttpTools.FetchUrlAsString(baseUri + "echo", "a=1&b=2", false));
      // The 404 gives null. The count of four requests below shows that /missing was requested
      // twice.
      Assert.Null(HttpTools.FetchUrlAsString(baseUri + "missing", null, false, 2));

      var requests = Seen();
      // With decompression on, the request carries "gzip,deflate". The two trailing spaces are the
      // empty token and body fields.
      Assert.Equal("GET /gzip gzip,deflate  ", requests[0]);
      // A POST without decompression sends no Accept-Encoding, which leaves three spaces before
      // the body.
      Assert.Equal("POST /echo   a=1&b=2", requests[1]);
      Assert.Equal(4, requests.Length);
    }

    [Fact]
    public void HttpToolsReturnsNullWhenAPostCannotConnect()
    {
      // The port is free and is stopped at once, so nothing listens there and the connection is
      // refused.
      var closed = new TcpListener(IPAddress.Loopback, 0);
      closed.Start();
      var port = ((IPEndPoint)closed.LocalEndpoint).Port;
      closed.Stop();

      HttpStatusCode status;
      Assert.Null(HttpTools.FetchUrlAndProcess("http://127.0.0.1:" + port + "/echo", "a=1", false, s => new StreamReader(s).ReadToEnd(), false, out status));
      // A connection failure is expected to be reported as InternalServerError together with a
      // null result.
      Assert.Equal(HttpStatusCode.InternalServerError, status);
    }

    [Fact]
    public void UriGetterExpandsRelativePathsAndReportsErrors()
    {
      var getter = new UriGetter { BaseUri = baseUri };
      // The relative path is joined to BaseUri, as RequestUri shows below.
      var result = getter.GetUri("text");
      Assert.Equal("hello ø", result.Content);
      Assert.Equal(HttpStatusCode.OK, result.Status);
      Assert.Equal(baseUri + "text", result.RequestUri);

      var missing = getter.GetUri(baseUri + "missing");
      // By default a 404 gives null content, while UriGetter(true) returns the error page's body.
      Assert.Null(missing.Content);
      Assert.Equal(HttpStatusCode.NotFound, missing.Status);
      Assert.Equal("nope", new UriGetter(true).GetUri(baseUri + "missing").Content);

      var download = getter.DownloadData(baseUri + "missing");
      // DownloadData reports a 404 as BadRequest and keeps the WebException.
      Assert.Equal(HttpStatusCode.BadRequest, download.Status);
      Assert.IsType<WebException>(download.Exception);
    }

    [Fact]
    public void CachingUriGetterServesRepeatsFromItsCache()
    {
      var getter = new CachingUriGetter();
      Assert.Equal("hello ø", getter.GetUri(baseUri + "text").Content);
      Assert.Equal("hello ø", getter.GetUri(baseUri + "text").Content);
      Assert.Equal(HttpStatusCode.NotFound, getter.GetUri(baseUri + "missing").Status);
      getter.GetUri(baseUri + "missing");
      getter.DownloadData(baseUri + "echo");
      Assert.Equal(Encoding.UTF8.GetBytes("got "), getter.DownloadData(baseUri + "echo").ByteContent);
      // Only three requests reached the server, one each for /text, /missing and /echo. Repeats,
      // including the 404 and the downloads, came from the cache.
      Assert.Equal(3, Seen().Length);

      // With OnlyLookInCache, a URI that is not cached gives NotFound without sending any request,
      // so the count stays at three.
      getter.OnlyLookInCache = true;
      getter.AddToCache(baseUri + "seeded", "from cache");
      Assert.Equal("from cache", getter.GetUri(baseUri + "seeded").Content);
      Assert.Equal(HttpStatusCode.NotFound, getter.GetUri(baseUri + "gzip").Status);
      Assert.Equal(3, Seen().Length);
    }

    [Fact]
    public void CustomRequestUriGetterSendsTheRequestsItIsGiven()
    {
      var getter = new CustomRequestUriGetter(uri =>
      {
        var request = (HttpWebRequest)WebRequest.Create(uri);
        request.Headers["X-Token"] = "t1";
        return request;
      });
      var data = getter.DownloadData(baseUri + "text");
      Assert.Equal(HttpStatusCode.OK, data.Status);
      Assert.Equal(Encoding.UTF8.GetBytes("hello ø"), data.ByteContent);
      Assert.Equal("zipped text", getter.GetUri(baseUri + "gzip").Content);
      // A malformed URI is expected to give BadRequest without reaching the server, so Assert.All
      // sees only the two real requests.
      Assert.Equal(HttpStatusCode.BadRequest, getter.DownloadData("not a uri").Status);
      // The gzip request carries the token as well, so GetUri also builds its request through the
      // factory.
      Assert.All(Seen(), line => Assert.Contains(" t1 ", line));
    }
  }
}
