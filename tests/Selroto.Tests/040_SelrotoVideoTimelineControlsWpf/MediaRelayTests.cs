using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Selroto.VideoTimeline.Controls.Wpf.MediaPlayer;
using Xunit;

namespace Selroto.Tests.VideoTimeline
{
  /// <summary>The player's loopback media relay, against a media origin played by an HttpListener on 127.0.0.1.</summary>
  public class MediaRelayTests
  {
    /// <summary>Serves "video-bytes" (or <see cref="Status"/>) and records the headers of each request.</summary>
    sealed class Origin : IDisposable
    {
      readonly HttpListener listener = new HttpListener();
      public readonly List<WebHeaderCollection> Requests = new List<WebHeaderCollection>();
      public int Status = 200;

      public Origin()
      {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(async () =>
        {
          while (listener.IsListening)
          {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); } catch { return; }
            lock (Requests) Requests.Add((WebHeaderCollection)context.Request.Headers);
            var body = Encoding.ASCII.GetBytes("video-bytes");
            context.Response.StatusCode = Status;
            context.Response.ContentType = "video/mp4";
            context.Response.ContentLength64 = body.Length;
            context.Response.AddHeader("ETag", "\"v1\"");
            context.Response.AddHeader("X-Origin-Only", "1");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
          }
        });
      }

      public string Url { get; private set; }

      public void Dispose() { listener.Close(); }
    }

    static HttpWebResponse Get(Uri url)
    {
      var request = (HttpWebRequest)WebRequest.Create(url);
      request.Timeout = 10000;
      // Mono's listener can write a kept-alive relay response twice; one request per connection.
      request.KeepAlive = false;
      try { return (HttpWebResponse)request.GetResponse(); }
      catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
    }

    static string Body(HttpWebResponse response)
    {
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
      using (var origin = new Origin())
      using (var proxy = new PilotVideoPlayerHttpProxy())
      {
        var media = new Uri(origin.Url + "clips/a b.mp4?rendition=low");
        var proxyUrl = proxy.GetProxyUrl(media);
        Assert.Equal("localhost", proxyUrl.Host);
        Assert.Equal("/get", proxyUrl.AbsolutePath);

        var response = Get(proxyUrl);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("video/mp4", response.ContentType);
        Assert.Equal("\"v1\"", response.Headers["ETag"]);
        Assert.Null(response.Headers["X-Origin-Only"]);
        Assert.Equal("video-bytes", Body(response));

        var other = new UriBuilder(proxyUrl) { Query = Uri.EscapeDataString(origin.Url + "other.mp4") }.Uri;
        Assert.Equal(HttpStatusCode.NotFound, Get(other).StatusCode);
        Assert.Single(origin.Requests);
      }
    }

    [Theory]
    [InlineData("bytes=0-99", "bytes=0-99")]
    [InlineData("bytes=0-9,x-5", "bytes=0-9")]
    [InlineData("bytes=abc", null)]
    [InlineData("bytes=9-0", null)]
    public void PassesRangesOnUntilTheFirstMalformedPart(string sent, string expected)
    {
      using (var origin = new Origin())
      using (var proxy = new PilotVideoPlayerHttpProxy())
      {
        var proxyUrl = proxy.GetProxyUrl(new Uri(origin.Url + "a.mp4"));
        RawGet(proxyUrl, "Range: " + sent);
        Assert.Equal(expected, origin.Requests[0]["Range"]);
      }
    }

    [Fact]
    public void PassesOnlyAllowedHeadersAndRelaysUpstreamErrors()
    {
      using (var origin = new Origin { Status = 404 })
      using (var proxy = new PilotVideoPlayerHttpProxy())
      {
        var proxyUrl = proxy.GetProxyUrl(new Uri(origin.Url + "gone.mp4"));
        var status = RawGet(proxyUrl, "Accept-Language: nb", "X-Secret: s");
        Assert.Equal("HTTP/1.1 404 Not Found", status);
        Assert.Equal("nb", origin.Requests[0]["Accept-Language"]);
        Assert.Null(origin.Requests[0]["X-Secret"]);
      }
    }
  }
}
