/*
 * Tests MseConnection and its model against MseTestServer and a raw TCP stub. The tests cover
 * reading and editing elements, choosing unique child names, and reconnecting on a synchronous
 * connection. They also cover commands queued before connecting on an asynchronous one, and its
 * refresh after the server comes back. Other tests check how replies are matched to commands and
 * the wire words for copy, move and schedule. Checks on sync connections run right after each
 * call. Async ones pump a QueueDispatcher until a condition holds or the wait runs out.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.MseClient.Protocol.Commands;
using Selroto.Mse.MseClient.XmlBindings;
using Xunit;

namespace Selroto.Tests.Mse
{
  [Collection("Mse")]
  public class MseConnectionTests
  {
    /// <summary>
    /// Capabilities list only timetrigger, so every other capability reads as false. Config holds a
    /// (attribute k = v, text "text") and an empty x.
    /// </summary>
    const string Seed = "<entry name='/'><entry name='system'><entry name='capabilities'><entry name='timetrigger'/></entry></entry>"
      + "<entry name='config'><entry name='a' k='v'>text</entry><entry name='x'/></entry></entry>";

    /// <summary>
    /// A reply with no payload reaches the callback as null bytes, and this keeps that as null.
    /// </summary>
    static string Xml(byte[] bytes) { return bytes == null ? null : Encoding.UTF8.GetString(bytes); }

    public class Watched : NotifyPropertyChangedBase
    {
      string k;
      [BindAttribute("k")] public string K { get { return k; } set { Set(ref k, value); } }
    }

    [Fact]
    public void SyncConnectionRunsThePepTalkCommands()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        Assert.Equal(ConnectionState.Connected, mse.ConnectionState);
        Assert.True(mse.Capabilities.TimeTrigger);
        Assert.False(mse.Capabilities.ClearRead);
        Assert.True(mse.Capabilities.IsComplete);

        string got = null;
        mse.GetXmlAt("/config/a", (p, x) => got = Xml(x));
        Assert.Equal("<entry name=\"a\" k=\"v\">text</entry>", got);

        mse.SetAttribute("/config/a", "k", "w");
        mse.SetChildText("/config/a", "new text");
        Assert.Equal("<entry name=\"a\" k=\"w\">new text</entry>", server.Get("/config/a"));

        string actual = null;
        // A child named "a" already exists, so the server names the new one "a#2" and the callback
        // receives that name.
        mse.MseConnectionModel.AddChild("/config", "<entry name='a'/>", n => actual = n);
        Assert.Equal("a#2", actual);
        mse.InsertChildFirst("/config", "<entry name='f'/>");
        mse.InsertChildAt("/config", "<entry name='b'/>", "x", true);
        mse.EnsurePathExists("/config/deep/er");
        mse.ReplaceWithXml("/config/x", "<entry name='x' r='1'/>");
        // The result shows where each call put its child. f went first. b went just before x,
        // since the last argument is true. a#2 and deep were appended at the end in call order,
        // and x was replaced in place.
        Assert.Equal("<entry name=\"config\"><entry name=\"f\"/><entry name=\"a\" k=\"w\">new text</entry><entry name=\"b\"/>"
          + "<entry name=\"x\" r=\"1\"/><entry name=\"a#2\"/><entry name=\"deep\"><entry name=\"er\"/></entry></entry>", server.Get("/config"));

        mse.RemovePath("/config/b");
        bool? exists = null;
        // The answer arrives through the callback, which has run by the time the call returns on a
        // synchronous connection.
        mse.IsPathExisting("/config/b", e => exists = e);
        Assert.False(exists);
        mse.IsPathExisting("/config/a", e => exists = e);
        Assert.True(exists);
      }
    }

    [Fact]
    public void SyncConnectionConnectsAgainAfterADisconnect()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        mse.Disconnect();
        mse.Connect(server.Host);
        Assert.Equal(ConnectionState.Connected, mse.ConnectionState);
        string got = null;
        mse.GetXmlAt("/config/a", (p, x) => got = Xml(x));
        Assert.Equal("<entry name=\"a\" k=\"v\">text</entry>", got);
      }
    }

    [Fact]
    public void AsyncConnectionSendsQueuedCommandsAfterTheHandshakeAndRefreshesAfterAReconnect()
    {
      // The server is disposed partway through, so it is not in a using block. Its port is kept so
      // a second server can take the same address.
      var server = new MseTestServer(Seed);
      var port = server.Socket.Port;
      var disp = new QueueDispatcher();
      var mse = new MseConnection(disp);
      var states = new List<ConnectionState>();
      mse.ConnectionChanged += (s, e) => { lock (states) states.Add(e.State); };
      var watched = new Watched();
      // Load and SetAttribute are called before Connect. They are queued and sent once the
      // handshake is done, so the set appears as command 2.
      mse.Load(watched, "/config/a", true);
      mse.SetAttribute("/config/x", "q", "1");
      mse.Connect(server.Host);
      Assert.True(disp.PumpUntil(() => watched.K == "v" && mse.ConnectionState == ConnectionState.Connected));
      server.WaitFor("2 set attribute /config/x q 1");

      // Dropping the server makes the connection report Disconnected without a call from the test.
      server.Dispose();
      Assert.True(disp.PumpUntil(() => { lock (states) return states.Contains(ConnectionState.Disconnected); }));
      // The new server's k is "w", so watched.K can only change to "w" through the refresh after
      // the automatic reconnect. The wait is longer here to cover that reconnect.
      using (new MseTestServer(Seed.Replace("k='v'", "k='w'"), port))
      {
        Assert.True(disp.PumpUntil(() => watched.K == "w" && mse.ConnectionState == ConnectionState.Connected, 15000));
        lock (states) Assert.Contains(ConnectionState.Refreshing, states);
      }
      mse.Disconnect();
    }

    [Fact]
    public void RepliesSkipUnansweredCommandsAndABareErrorGivesNoPayload()
    {
      // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      // Each line the client sends gets the next queued reply, in order. The asserts show the
      // effect: /a's callback gets null from the bare error, /b's never runs, and /c's gets
      // "<c/>".
      var replies = new Queue<string>(new[] { "1.handshake peptalk", "0 error", "2 ok <b/>", "2 ok <c/>" });
      // The accept thread is a background thread, so a test that fails before the client connects
      // does not keep the process alive.
      var thread = new Thread(() =>
      {
        using (var client = listener.AcceptTcpClient())
        using (var reader = new StreamReader(client.GetStream()))
        {
          var stream = client.GetStream();
          // The stub stops when its replies run out or the client closes the stream.
          while (replies.Count > 0 && reader.ReadLine() != null)
          {
            var bytes = Encoding.UTF8.GetBytes(replies.Dequeue() + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
          }
        }
      }) { IsBackground = true };
      thread.Start();
      try
      {
        // The model is driven directly, without MseConnection, connecting to the stub's host:port.
        var model = new Selroto.Mse.MseClient.Model.MseConnectionModel(new SyncPlainTalk());
        model.Connect("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        var got = new Dictionary<string, string>();
        model.GetXml("/a", (p, x) => got[p] = Xml(x));
        model.GetXml("/b", (p, x) => got[p] = Xml(x));
        model.GetXml("/c", (p, x) => got[p] = Xml(x));
        Assert.Null(got["/a"]);
        Assert.False(got.ContainsKey("/b"));
        Assert.Equal("<c/>", got["/c"]);
      }
      finally { listener.Stop(); }
    }

    [Fact]
    public void MoveAndCopySendTheWireWordsOfTheirPositions()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var model = mse.MseConnectionModel;
        // Copy with LastChild keeps the source name under the target (/config/x/a) and sends
        // "last". CopyTo gives the copy the name c and sends "before x", using the sibling's name
        // rather than its path.
        model.Copy("/config/a", "/config/x", Where.LastChild, null);
        model.CopyTo("/config/a", "/config/c", Where.Previous, "/config/x");
        // The move makes x the first child of /system and takes it out of /config, which leaves a
        // and c.
        model.Move("/config/x", "/system", Where.FirstChild, null);
        Assert.Equal("<entry name=\"config\"><entry name=\"a\" k=\"v\">text</entry><entry name=\"c\" k=\"v\">text</entry></entry>", server.Get("/config"));
        Assert.Equal("<entry name=\"x\"><entry name=\"a\" k=\"v\">text</entry></entry>", server.Get("/system/x"));
        Assert.Equal("1 copy /config/a /config/x/a last", server.WaitFor("1 copy /config/a /config/x/a last"));
        Assert.Equal("2 copy /config/a /config/c before x", server.WaitFor("2 copy /config/a /config/c before x"));
      }
    }

    [Fact]
    public void ScheduleSendsTheContextAsKeyValueFields()
    {
      // The command id is set by hand because there is no connection to number it. The expected
      // bytes put the context pair k v after the path as plain fields.
      var schedule = new Schedule("p", null, new Dictionary<string, string> { { "k", "v" } }) { CommandId = "0" };
      Assert.Equal("0 schedule p {0} schedule 0 {0} k v\r\n", Encoding.UTF8.GetString(schedule.ToPepTalk().ToBytes()));
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        // Only the command's start is checked, so the empty context value just has to not stop the
        // send.
        mse.ScheduleXml(new XElement("entry", new XAttribute("name", "e")), new Dictionary<string, string> { { "k", "v" }, { "empty", "" } });
        Assert.StartsWith("1 schedule-xml", server.WaitFor("1 schedule-xml"));
      }
    }
  }
}
