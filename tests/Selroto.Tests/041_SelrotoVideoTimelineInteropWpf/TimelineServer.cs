using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Selroto.Tests.VideoTimelineInterop
{
  /// <summary>
  /// The asset service, timeline store, update service and data server in one HttpListener on
  /// 127.0.0.1: <see cref="Answer"/> maps (method, path) to (status, body); every request is recorded.
  /// </summary>
  sealed class TimelineServer : IDisposable
  {
    public sealed class Request
    {
      public string Method, Path, ContentType;
      public byte[] Body;
    }

    readonly HttpListener listener = new HttpListener();
    public readonly List<Request> Requests = new List<Request>();
    public Func<string, string, Tuple<int, string>> Answer = (method, path) => Tuple.Create(404, "");

    public TimelineServer()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
      probe.Stop();
      listener.Prefixes.Add(BaseUrl);
      listener.Start();
      Task.Run(async () =>
      {
        while (listener.IsListening)
        {
          HttpListenerContext context;
          try { context = await listener.GetContextAsync(); } catch { return; }
          var body = new MemoryStream();
          context.Request.InputStream.CopyTo(body);
          var request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath, ContentType = context.Request.ContentType, Body = body.ToArray() };
          lock (Requests) Requests.Add(request);
          var answer = Answer(request.Method, request.Path);
          var bytes = Encoding.UTF8.GetBytes(answer.Item2);
          context.Response.StatusCode = answer.Item1;
          context.Response.ContentType = "application/atom+xml";
          context.Response.ContentLength64 = bytes.Length;
          context.Response.OutputStream.Write(bytes, 0, bytes.Length);
          context.Response.Close();
        }
      });
    }

    public string BaseUrl { get; private set; }

    public Uri At(string path) { return new Uri(BaseUrl + path); }

    public void Dispose() { listener.Close(); }
  }
}
