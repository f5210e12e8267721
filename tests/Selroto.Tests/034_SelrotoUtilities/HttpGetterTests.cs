using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Selroto.Utilities.General;
using Xunit;

namespace Selroto.Tests.Utilities
{
  public class HttpGetterTests : IDisposable
  {
    private readonly HttpListener listener = new HttpListener();
    private readonly string baseUri;
    private readonly ConcurrentQueue<string> seen = new ConcurrentQueue<string>();

    public HttpGetterTests()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      baseUri = "http://127.0.0.1:" + port + "/";
      listener.Prefixes.Add(baseUri);
      listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
      listener.Close();
    }

    /// <summary>Answers /text, /gzip (compressed), /echo (the posted body) and anything else with 404.</summary>
    private void Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try { context = listener.GetContext(); }
        catch (Exception) { return; }
        var request = context.Request;
        string body;
        using (var reader = new StreamReader(request.InputStream))
        {
          body = reader.ReadToEnd();
        }
        seen.Enqueue(request.HttpMethod + " " + request.Url.AbsolutePath + " " + request.Headers["Accept-Encoding"] + " " + request.Headers["X-Token"] + " " + body);
        var response = context.Response;
        byte[] bytes;
        switch (request.Url.AbsolutePath)
        {
          case "/text":
            bytes = Encoding.UTF8.GetBytes("hello ø");
            break;
          case "/gzip":
            var packed = new MemoryStream();
            using (var zip = new GZipStream(packed, CompressionMode.Compress))
            {
              var raw = Encoding.UTF8.GetBytes("zipped text");
              zip.Write(raw, 0, raw.Length);
            }
            bytes = packed.ToArray();
            response.AddHeader("Content-Encoding", "gzip");
            break;
          case "/echo":
            bytes = Encoding.UTF8.GetBytes("got " + body);
            break;
          default:
            response.StatusCode = 404;
            bytes = Encoding.UTF8.GetBytes("nope");
            break;
        }
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
      }
    }

    private string[] Seen()
    {
      return seen.ToArray();
    }

    [Fact]
    public void HttpToolsDecodesGzipAndPostsTheBody()
    {
      Assert.Equal("zipped text", HttpTools.FetchUrlAsString(baseUri + "gzip", null, true));
      Assert.Equal("got a=1&b=2", HttpTools.FetchUrlAsString(baseUri + "echo", "a=1&b=2", false));
      Assert.Null(HttpTools.FetchUrlAsString(baseUri + "missing", null, false, 2));

      var requests = Seen();
      Assert.Equal("GET /gzip gzip,deflate  ", requests[0]);
      Assert.Equal("POST /echo   a=1&b=2", requests[1]);
      Assert.Equal(4, requests.Length);
    }

    [Fact]
    public void UriGetterExpandsRelativePathsAndReportsErrors()
    {
      var getter = new UriGetter { BaseUri = baseUri };
      var result = getter.GetUri("text");
      Assert.Equal("hello ø", result.Content);
      Assert.Equal(HttpStatusCode.OK, result.Status);
      Assert.Equal(baseUri + "text", result.RequestUri);

      var missing = getter.GetUri(baseUri + "missing");
      Assert.Null(missing.Content);
      Assert.Equal(HttpStatusCode.NotFound, missing.Status);
      Assert.Equal("nope", new UriGetter(true).GetUri(baseUri + "missing").Content);

      var download = getter.DownloadData(baseUri + "missing");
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
      Assert.Equal(3, Seen().Length);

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
      Assert.Equal(HttpStatusCode.BadRequest, getter.DownloadData("not a uri").Status);
      Assert.All(Seen(), line => Assert.Contains(" t1 ", line));
    }
  }
}
