/*
 * Tests the player's local HTTP relay. Each media URL is registered through GetProxyUrl, which
 * gives a localhost URL, and a request to that URL is forwarded to the origin with its answer
 * passed back. The origin is an HttpStandIn that records every request, so the tests check both
 * what reaches it (request count, Range, allowed headers) and what the client sees (status,
 * headers, body). Requests go through HttpWebRequest, or over a raw socket when a header must go
 * out exactly as written.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Selroto.Tests.Web;
using Selroto.VideoTimeline.Controls.Wpf.MediaPlayer;
using Xunit;

namespace Selroto.Tests.VideoTimeline
{
  /// <summary>The player's loopback media relay, against a media origin played by an HttpListener on 127.0.0.1.</summary>
  public class MediaRelayTests
  {
    /// <summary>The media origin: serves "video-bytes" with <paramref name="status"/> and records each request.</summary>
    static HttpStandIn Origin(int status = 200)
    {
      // ETag is expected to pass through the relay and X-Origin-Only to be dropped.
      return new HttpStandIn(r => new Reply(status, "video/mp4", "video-bytes").With("ETag", "\"v1\"").With("X-Origin-Only", "1"));
    }

    static HttpWebResponse Get(Uri url)
    {
      var request = (HttpWebRequest)WebRequest.Create(url);
      request.Timeout = 10000;
      // Mono's listener can write a kept-alive relay response twice; one request per connection.
      request.KeepAlive = false;
      // A WebException that carries a response is an HTTP error status; that response is returned
      // so tests can check its status code instead of catching.
      try { return (HttpWebResponse)request.GetResponse(); }
      catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
    }

    static string Body(HttpWebResponse response)
    {
      // Disposing the response after reading closes its connection.
      using (response)
      using (var reader = new StreamReader(response.GetResponseStream()))
        return reader.ReadToEnd();
    }

    /// <summary>
    /// A raw HTTP/1.1 GET, so that headers HttpWebRequest guards (Range) go out as written;
    /// returns the status line.
    /// </summary>
    static string RawGet(Uri url, params string[] headerLines)
    {
      using (var client = new TcpClient())
      {
        client.Connect(url.Host, url.Port);
        client.ReceiveTimeout = 10000;
        var stream = client.GetStream();
        // Connection: close makes the server end the connection after its reply, so ReadToEnd
        // returns; the status line is everything before the first carriage return.
        var request = "GET " + url.PathAndQuery + " HTTP/1.1\r\nHost: " + url.Authority + "\r\nConnection: close\r\n" +
                      string.Concat(Array.ConvertAll(headerLines, h => h + "\r\n")) + "\r\n";
        var bytes = Encoding.ASCII.GetBytes(request);
        stream.Write(bytes, 0, bytes.Length);
        var response = new StreamReader(stream, Encoding.ASCII).ReadToEnd();
        return response.Substring(0, response.IndexOf('\r'));
      }
    }

    [Fact]
    public void RelaysRegisteredMediaAndRejectsOtherUrls()
    {
      using (var origin = Origin())
      using (var proxy = new PilotVideoPlayerHttpProxy())
      {
        // The space and the query string check that the whole media URL is carried through the
        // proxy URL intact.
        var media = new Uri(origin.Base + "clips/a b.mp4?rendition=low");
        var proxyUrl = proxy.GetProxyUrl(media);
        Assert.Equal("localhost", proxyUrl.Host);
        Assert.Equal("/get", proxyUrl.AbsolutePath);

        var response = Get(proxyUrl);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("video/mp4", response.ContentType);
        Assert.Equal("\"v1\"", response.Headers["ETag"]);
        Assert.Null(response.Headers["X-Origin-Only"]);
        Assert.Equal("video-bytes", Body(response));

        // Same proxy endpoint but with an unregistered media URL in the query. The relay answers
        // 404 itself, and the origin still has only the one earlier request.
        var other = new UriBuilder(proxyUrl) { Query = Uri.EscapeDataString(origin.Base + "other.mp4") }.Uri;
        Assert.Equal(HttpStatusCode.NotFound, Get(other).StatusCode);
        Assert.Single(origin.Requests);
      }
    }

    [Fact]
    public void RelaysCompressedMediaWithItsContentEncoding()
    {
      var gzip = new MemoryStream();
      // leaveOpen is true so the MemoryStream can still be read after the GZipStream is disposed,
      // which writes the end of the gzip data.
      using (var zip = new System.IO.Compression.GZipStream(gzip, System.IO.Compression.CompressionMode.Compress, true))
        zip.Write(Encoding.ASCII.GetBytes("video-bytes"), 0, 11);
      using (var origin = new HttpStandIn(r => new Reply(200, "video/mp4", null) { Bytes = gzip.ToArray() }.With("Content-Encoding", "gzip")))
      using (var proxy = new PilotVideoPlayerHttpProxy())
      {
        var request = (HttpWebRequest)WebRequest.Create(proxy.GetProxyUrl(new Uri(origin.Base + "a.mp4")));
        request.KeepAlive = false;
        // The client gets the plain text back only if the relay passes on both the compressed
        // bytes unchanged and the Content-Encoding header.
        request.AutomaticDecompression = DecompressionMethods.GZip;
        Assert.Equal("video-bytes", Body((HttpWebResponse)request.GetResponse()));
      }
    }

    /// <summary>
    /// Parts are forwarded up to the first malformed one: in bytes=0-9,x-5 only 0-9 is kept. A bad
    /// first part or a reversed range such as 9-0 leaves no Range header at all.
    /// </summary>
    [Theory]
    [InlineData("bytes=0-99", "bytes=0-99")]
    [InlineData("bytes=0-9,x-5", "bytes=0-9")]
    [InlineData("bytes=abc", null)]
    [InlineData("bytes=9-0", null)]
    public void PassesRangesOnUntilTheFirstMalformedPart(string sent, string expected)
    {
      using (var origin = Origin())
      using (var proxy = new PilotVideoPlayerHttpProxy())
      {
        var proxyUrl = proxy.GetProxyUrl(new Uri(origin.Base + "a.mp4"));
        // RawGet is used because HttpWebRequest does not let Range be set as an arbitrary string.
        RawGet(proxyUrl, "Range: " + sent);
        Assert.Equal(expected, origin.Requests[0].Headers["Range"]);
      }
    }

    [Fact]
    public void PassesOnlyAllowedHeadersAndRelaysUpstreamErrors()
    {
      using (var origin = Origin(404))
      using (var proxy = new PilotVideoPlayerHttpProxy())
      {
        var proxyUrl = proxy.GetProxyUrl(new Uri(origin.Base + "gone.mp4"));
        // Accept-Language should be forwarded and X-Secret held back; the origin's 404 comes
        // through as the relay's status line.
        var status = RawGet(proxyUrl, "Accept-Language: nb", "X-Secret: s");
        Assert.Equal("HTTP/1.1 404 Not Found", status);
        Assert.Equal("nb", origin.Requests[0].Headers["Accept-Language"]);
        Assert.Null(origin.Requests[0].Headers["X-Secret"]);
      }
    }
  }
}
