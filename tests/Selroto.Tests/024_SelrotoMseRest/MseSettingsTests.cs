using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Selroto.Mse.Rest;
using Selroto.Vdf.Serializing;
using Xunit;

namespace Selroto.Tests.MseRest
{
  public class MseSettingsTests
  {
    /// <summary>An HttpListener Mse on 127.0.0.1 keeping one preview-server setting.</summary>
    sealed class SettingsServer : IDisposable
    {
      readonly HttpListener listener = new HttpListener();
      public readonly string Root;
      public string Link = "settings";
      public string CollectionTitle = "MSE settings collection";
      public string Payload = "<payload xmlns='http://www.selroto.com/types'><field name='other'><value>x</value></field></payload>";
      public string PutContentType;

      public SettingsServer()
      {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/mse/";
        probe.Stop();
        listener.Prefixes.Add(Root);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
      }

      void Serve()
      {
        while (listener.IsListening)
        {
          HttpListenerContext ctx;
          try { ctx = listener.GetContext(); } catch (Exception) { return; }
          var path = ctx.Request.Url.AbsolutePath;
          string body = "";
          if (ctx.Request.HttpMethod == "PUT" && path == "/mse/settings/preview-server")
          {
            PutContentType = ctx.Request.ContentType;
            Payload = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
          }
          else if (path == "/mse/service")
            body = "<service xmlns='http://www.w3.org/2007/app' xmlns:atom='http://www.w3.org/2005/Atom'><workspace><atom:title>MSE</atom:title>"
              + "<collection href='" + Link + "'><atom:title>" + CollectionTitle + "</atom:title></collection></workspace></service>";
          else if (path == "/mse/settings")
            body = "<feed xmlns='http://www.w3.org/2005/Atom'><id>s</id><title>settings</title><updated>2020-01-01T00:00:00Z</updated>"
              + "<entry><id>p</id><title>preview-server</title><updated>2020-01-01T00:00:00Z</updated><content type='application/xml'>" + Payload + "</content></entry></feed>";
          var bytes = Encoding.UTF8.GetBytes(body);
          ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
          ctx.Response.Close();
        }
      }

      public string Stored(string path)
      {
        return VdfSerializer.ReadPayload(XmlReader.Create(new StringReader(Payload))).GetFieldValue(path);
      }

      public void Dispose() { listener.Close(); }
    }

    [Fact]
    public void PreviewServerUrlIsPutIntoTheSettingsPayload()
    {
      using (var server = new SettingsServer())
      {
        Assert.True(MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), new Uri("http://ps:54000/")).Wait(10000));
        Assert.Equal("http://ps:54000/", server.Stored("preview-server/host"));
        Assert.Equal("x", server.Stored("other"));
        Assert.Equal("application/vnd.selroto.payload+xml", server.PutContentType);

        server.Link = server.Root + "settings";
        Assert.True(MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), null).Wait(10000));
        Assert.True(string.IsNullOrEmpty(server.Stored("preview-server/host")));
      }
    }

    [Fact]
    public void WithoutTheSettingsCollectionNothingIsPut()
    {
      using (var server = new SettingsServer { CollectionTitle = "Other" })
      {
        Assert.Throws<AggregateException>(() => MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), null).Wait(10000));
        Assert.Null(server.PutContentType);
      }
    }
  }
}
