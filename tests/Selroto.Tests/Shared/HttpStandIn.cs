/*
 * Runs a small HTTP server for the tests. The constructor finds a free loopback port, starts an
 * HttpListener on it and starts a background thread that accepts connections. Each accepted
 * request goes to the thread pool. There Answer reads the body, adds a Request to a shared list
 * under a lock, asks the test's handler for a Reply and writes that reply back. Requests hands out
 * a copy of the list, so callers can enumerate it while more requests arrive.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Selroto.Tests.Web
{
  /// <summary>
  /// HTTP server on 127.0.0.1 (a free port) for the tests: records every request and answers it
  /// through the test's handler; a handler that returns null gives 404.
  /// </summary>
  internal sealed class HttpStandIn : IDisposable
  {
    private readonly HttpListener listener = new HttpListener();
    private readonly Func<Request, Reply> handler;
    private readonly List<Request> requests = new List<Request>();

    public HttpStandIn(Func<Request, Reply> handler)
    {
      this.handler = handler;
      // Port 0 makes the OS pick a free port. The probe is stopped straight away so that the
      // HttpListener below can register a prefix on that same port.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      Base = new Uri("http://127.0.0.1:" + port + "/");
      listener.Prefixes.Add(Base.ToString());
      listener.Start();
      // A background thread does not keep the test process alive after the tests finish.
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public Uri Base { get; private set; }

    public List<Request> Requests
    {
      // The list is copied under the same lock Answer uses, so callers get a snapshot that later
      // requests do not change.
      get { lock (requests) return new List<Request>(requests); }
    }

    public Uri At(string relative)
    {
      return new Uri(Base, relative);
    }

    public void Dispose()
    {
      // Closing the listener makes the blocked GetContext throw, and that ends the Serve loop.
      listener.Close();
    }

    private void Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          // Blocks until a request arrives. It throws once the listener is closed, and the catch
          // below turns that into the thread's exit.
          context = listener.GetContext();
        }
        catch (Exception)
        {
          return;
        }
        // Each request is answered on the thread pool, so a slow handler does not hold up
        // accepting the next one.
        ThreadPool.QueueUserWorkItem(_ => Answer(context));
      }
    }

    private void Answer(HttpListenerContext context)
    {
      var body = new MemoryStream();
      // The body is read in full before the handler runs, so Request.Body and Text can be read any
      // number of times.
      context.Request.InputStream.CopyTo(body);
      var request = new Request(context.Request.HttpMethod, context.Request.Url, context.Request.Headers, body.ToArray());
      // The request is recorded before the handler runs, so requests that end in 404 or 500 are
      // counted too.
      lock (requests) requests.Add(request);
      Reply reply;
      try
      {
        // A handler that returns null gets a 404 with the body "not found".
        reply = handler(request) ?? new Reply(404, "text/plain", "not found");
      }
      catch (Exception e)
      {
        // An exception in the handler becomes a 500 whose body is the exception text, so the test
        // sees the failure in the response.
        reply = new Reply(500, "text/plain", e.ToString());
      }
      try
      {
        context.Response.StatusCode = reply.Status;
        if (reply.ContentType != null) context.Response.ContentType = reply.ContentType;
        foreach (var header in reply.Headers) context.Response.AddHeader(header.Key, header.Value);
        // Raw Bytes take precedence over Body. A reply with neither sends an empty body.
        var bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Body ?? string.Empty);
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
      }
      catch (Exception)
      {
        // The client went away (a cancelled test); nothing to answer.
      }
    }
  }

  internal sealed class Request
  {
    public Request(string method, Uri url, NameValueCollection headers, byte[] body)
    {
      Method = method;
      Url = url;
      Headers = headers;
      Body = body;
      // ParseQueryString accepts the leading '?' of Url.Query, so Query holds the decoded
      // name/value pairs.
      Query = HttpUtility.ParseQueryString(url.Query);
    }

    public string Method { get; private set; }
    public Uri Url { get; private set; }
    public string Path { get { return Url.AbsolutePath; } }
    public NameValueCollection Query { get; private set; }
    public NameValueCollection Headers { get; private set; }
    public byte[] Body { get; private set; }
    /// <summary>
    /// Decodes the body as UTF-8 by default through StreamReader, and does so again on every read.
    /// </summary>
    public string Text { get { return new StreamReader(new MemoryStream(Body)).ReadToEnd(); } }
  }

  internal sealed class Reply
  {
    public Reply(int status, string contentType, string body)
    {
      Status = status;
      ContentType = contentType;
      Body = body;
      Headers = new Dictionary<string, string>();
    }

    public int Status { get; private set; }
    public string ContentType { get; private set; }
    public string Body { get; private set; }
    /// <summary>
    /// Settable so a handler can send binary content; Answer then ignores Body.
    /// </summary>
    public byte[] Bytes { get; set; }
    public Dictionary<string, string> Headers { get; private set; }

    /// <summary>
    /// Shortcut for a 200 reply with an Atom XML content type unless another type is given.
    /// </summary>
    public static Reply Xml(string body, string contentType = "application/atom+xml")
    {
      return new Reply(200, contentType, body);
    }

    public Reply With(string header, string value)
    {
      // The indexer replaces any earlier value for the same header. Returning this lets calls
      // chain after the constructor.
      Headers[header] = value;
      return this;
    }
  }
}
