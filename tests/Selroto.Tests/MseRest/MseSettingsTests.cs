/*
 * Checks that MseSettings.SetPreviewServerUrl finds the MSE settings collection through an Atom
 * service document and PUTs back a payload with the preview server's host set. SettingsServer
 * answers over HttpStandIn: /mse/service lists one collection whose href and title a test may
 * change, /mse/settings returns a feed whose preview-server entry carries Payload, and a PUT to
 * /mse/settings/preview-server replaces Payload and records its Content-Type. Stored reads one
 * field back out of the current Payload, so each test sees what the client last wrote.
 */
using System;
using System.IO;
using System.Xml;
using Selroto.Mse.Rest;
using Selroto.Tests.Web;
using Selroto.Vdf.Serializing;
using Xunit;

namespace Selroto.Tests.MseRest
{
  public class MseSettingsTests
  {
    /// <summary>An Mse on 127.0.0.1 keeping one preview-server setting.</summary>
    sealed class SettingsServer : IDisposable
    {
      readonly HttpStandIn http;
      /// <summary>
      /// Written into the collection's href, first as a relative link and later as an absolute one.
      /// </summary>
      public string Link = "settings";
      /// <summary>
      /// Setting this to anything else makes the client find no settings collection, so nothing is
      /// put.
      /// </summary>
      public string CollectionTitle = "MSE settings collection";
      public string Payload = "<payload xmlns='http://www.selroto.com/types'><field name='other'><value>x</value></field></payload>";
      /// <summary>
      /// Stays null until a PUT arrives, which is how a test checks that none was sent.
      /// </summary>
      public string PutContentType;

      public SettingsServer()
      {
        http = new HttpStandIn(Answer);
      }

      public string Root { get { return http.At("mse/").ToString(); } }

      Reply Answer(Request request)
      {
        string body = "";
        // A PUT replaces the stored payload, and any other path not matched below gets an empty
        // body, all with status 200.
        if (request.Method == "PUT" && request.Path == "/mse/settings/preview-server")
        {
          PutContentType = request.Headers["Content-Type"];
          Payload = request.Text;
        }
        else if (request.Path == "/mse/service")
          body = "<service xmlns='http://www.w3.org/2007/app' xmlns:atom='http://www.w3.org/2005/Atom'><workspace><atom:title>MSE</atom:title>"
            + "<collection href='" + Link + "'><atom:title>" + CollectionTitle + "</atom:title></collection></workspace></service>";
        else if (request.Path == "/mse/settings")
          body = "<feed xmlns='http://www.w3.org/2005/Atom'><id>s</id><title>settings</title><updated>2020-01-01T00:00:00Z</updated>"
            + "<entry><id>p</id><title>preview-server</title><updated>2020-01-01T00:00:00Z</updated><content type='application/xml'>" + Payload + "</content></entry></feed>";
        return new Reply(200, null, body);
      }

      public string Stored(string path)
      {
        // Parses the payload again on each call and reads the field at path, where path names
        // nested fields joined by slashes.
        return VdfSerializer.ReadPayload(XmlReader.Create(new StringReader(Payload))).GetFieldValue(path);
      }

      public void Dispose() { http.Dispose(); }
    }

    [Fact]
    public void PreviewServerUrlIsPutIntoTheSettingsPayload()
    {
      using (var server = new SettingsServer())
      {
        // Wait gives true only if the task finishes within ten seconds.
        Assert.True(MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), new Uri("http://ps:54000/")).Wait(10000));
        Assert.Equal("http://ps:54000/", server.Stored("preview-server/host"));
        // The unrelated field other survives, so the client edits the fetched payload instead of
        // writing a fresh one.
        Assert.Equal("x", server.Stored("other"));
        Assert.Equal("application/vnd.selroto.payload+xml", server.PutContentType);

        server.Link = server.Root + "settings";
        // A null URL clears the host field.
        Assert.True(MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), null).Wait(10000));
        Assert.True(string.IsNullOrEmpty(server.Stored("preview-server/host")));

        // With an empty payload the client still produces one that holds the host.
        server.Payload = "";
        Assert.True(MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), new Uri("http://ps:54001/")).Wait(10000));
        Assert.Equal("http://ps:54001/", server.Stored("preview-server/host"));
      }
    }

    [Fact]
    public void EveryChangeInARowGoesOut()
    {
      using (var server = new SettingsServer())
      {
        // Three calls in a row must each reach the server, each value replacing the one before.
        for (var i = 1; i <= 3; i++)
        {
          Assert.True(MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), new Uri("http://ps" + i + ":54000/")).Wait(10000));
          Assert.Equal("http://ps" + i + ":54000/", server.Stored("preview-server/host"));
        }
      }
    }

    [Fact]
    public void WithoutTheSettingsCollectionNothingIsPut()
    {
      using (var server = new SettingsServer { CollectionTitle = "Other" })
      {
        // Without the collection the returned task faults, Wait throws it wrapped in an
        // AggregateException, and no PUT was ever sent.
        Assert.Throws<AggregateException>(() => MseSettings.SetPreviewServerUrl(new Uri(server.Root + "service"), null).Wait(10000));
        Assert.Null(server.PutContentType);
      }
    }
  }
}
