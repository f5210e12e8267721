/*
 * Tests the query client against FakeViz, a local listener that splits incoming bytes at NUL into
 * messages and writes back whatever a per-test answer function returns. The client prefixes each
 * query with a numeric id and expects the reply to begin with the same id; commands go out with -1
 * and read nothing back. The tests cover text and icon replies, error replies, a mismatched id and
 * a connection closed by the server. Each call is wrapped in Within so a hung call fails instead
 * of blocking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selroto.VizProtocol;
using Xunit;

namespace Selroto.Tests.VizProtocol
{
  public class VizClientTests
  {
    /// <summary>
    /// A Viz engine on 127.0.0.1: records each NUL-terminated message and writes back what the answer
    /// gives for (connection number, message); null closes the connection.
    /// </summary>
    sealed class FakeViz : IDisposable
    {
      /// <summary>
      /// Port 0 lets the system pick a free port, read back through Port.
      /// </summary>
      readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      readonly Func<int, string, byte[]> answer;
      public readonly List<string> Received = new List<string>();

      public FakeViz(Func<int, string, byte[]> answer)
      {
        this.answer = answer;
        listener.Start();
        Task.Run(async () =>
        {
          // Accepts connections forever on a background task, numbering them from 0 so the answer
          // function can treat the first connection differently; each connection is served on its
          // own task.
          for (int connection = 0; ; connection++)
          {
            var client = await listener.AcceptTcpClientAsync();
            var n = connection;
            var _ = Task.Run(() => Serve(n, client));
          }
        });
      }

      public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

      void Serve(int connection, TcpClient client)
      {
        using (client)
        {
          var stream = client.GetStream();
          var message = new List<byte>();
          int b;
          // A byte of 0 ends a message; the bytes before it are gathered and decoded as UTF-8.
          while ((b = stream.ReadByte()) >= 0)
          {
            if (b != 0) { message.Add((byte)b); continue; }
            var text = Encoding.UTF8.GetString(message.ToArray());
            message.Clear();
            // Locked because several connections may be served at once.
            lock (Received) Received.Add(text);
            var reply = answer(connection, text);
            // A null reply leaves the using block, which closes the connection.
            if (reply == null) return;
            stream.Write(reply, 0, reply.Length);
          }
        }
      }

      public void Dispose() { listener.Stop(); }
    }

    static byte[] Text(string s) { return Encoding.UTF8.GetBytes(s); }

    /// <summary>
    /// The id is the text before the first space, where the client puts it.
    /// </summary>
    static string Id(string message) { return message.Substring(0, message.IndexOf(' ')); }

    static async Task<T> Within<T>(Task<T> task)
    {
      // Waits at most five seconds, then throws TimeoutException instead of hanging the test.
      if (await Task.WhenAny(task, Task.Delay(5000)) != task)
        throw new TimeoutException();
      return await task;
    }

    [Fact]
    public async Task TextQueryGivesThePayload()
    {
      using (var viz = new FakeViz((c, m) => Text(Id(m) + " 3.8.0 build 1\0")))
      using (var client = VizClient.Connect("127.0.0.1", viz.Port))
      {
        Assert.Equal("3.8.0 build 1", await Within(client.QueryVizAsync("MAIN VERSION")));
        // Query ids start at 1.
        Assert.Equal(new[] { "1 MAIN VERSION" }, viz.Received);
      }
    }

    [Fact]
    public async Task ErrorReplyThrowsAndTheNextQueryStillWorks()
    {
      // Replies are handed out in order whatever the message. The third carries id 9 while the
      // client sent id 3, which the client reports as a protocol violation.
      var replies = new Queue<string>(new[] { "1 ERROR no such scene\0", "2 ok\0", "9 late\0" });
      using (var viz = new FakeViz((c, m) => Text(replies.Dequeue())))
      using (var client = VizClient.Connect("127.0.0.1", viz.Port))
      {
        var error = await Assert.ThrowsAsync<VizException>(() => Within(client.QueryVizAsync("SCENE*x GET")));
        Assert.Equal("1", error.Response.Identifier);
        Assert.Equal("ERROR no such scene", error.Response.Content);
        Assert.Equal("ok", await Within(client.QueryVizAsync("MAIN VERSION")));
        await Assert.ThrowsAsync<ProtocolViolationException>(() => Within(client.QueryVizAsync("MAIN VERSION")));
      }
    }

    [Fact]
    public async Task CommandsGoOutWithoutIdsAndReadNoReply()
    {
      // Messages with id -1 get an empty reply, so nothing is written back for commands.
      using (var viz = new FakeViz((c, m) => Id(m) == "-1" ? new byte[0] : Text(Id(m) + " done\0")))
      using (var client = VizClient.Connect("127.0.0.1", viz.Port))
      {
        client.SendCommands("RENDERER*STAGE START", "RENDERER*STAGE STOP");
        Assert.Equal("done", await Within(client.QueryVizAsync("MAIN VERSION")));
        // Commands do not use up query ids: the first query still goes out as 1.
        Assert.Equal(new[] { "-1 RENDERER*STAGE START", "-1 RENDERER*STAGE STOP", "1 MAIN VERSION" }, viz.Received);
      }
    }

    [Fact]
    public async Task IconReplyGivesHeaderAndPixelsAndBadIconsThrow()
    {
      // Four header bytes followed by six further bytes, expected back unchanged.
      var icon = new byte[] { 0, 2, 0, 1 }.Concat(Enumerable.Range(1, 6).Select(i => (byte)i)).ToArray();
      // The second reply is a four-byte header with nothing after it, which the client rejects.
      // The text replies carry ids 3 and 4, so icon queries draw ids from the same counter as text
      // queries.
      var replies = new Queue<byte[]>(new[] { icon, new byte[] { 0, 0, 0, 5 }, Text("3 ERROR no icon\0"), Text("4 ok\0") });
      using (var viz = new FakeViz((c, m) => replies.Dequeue()))
      using (var client = VizClient.Connect("127.0.0.1", viz.Port))
      {
        Assert.Equal(icon, await Within(client.QueryVizIconAsync("SCENE*a ICON GET")));
        await Assert.ThrowsAsync<VizException>(() => Within(client.QueryVizIconAsync("SCENE*b ICON GET")));
        var error = await Assert.ThrowsAsync<VizException>(() => Within(client.QueryVizIconAsync("SCENE*c ICON GET")));
        Assert.Equal("ERROR no icon", error.Response.Content);
        Assert.Equal("ok", await Within(client.QueryVizAsync("MAIN VERSION")));
      }
    }

    [Fact]
    public async Task ClosedConnectionFaultsAndTheFactoryClientReconnects()
    {
      // The first connection, number 0, is closed as soon as its message arrives; later
      // connections answer normally.
      using (var viz = new FakeViz((c, m) => c == 0 ? null : Text(Id(m) + " back\0")))
      using (var client = new VizClient(Connectors.CreateTcpChannelConnector("127.0.0.1", viz.Port, CancellationToken.None)))
      {
        // The closed connection faults the pending query. The next query goes over a new
        // connection, and its id carries on from 2.
        await Assert.ThrowsAsync<EndOfStreamException>(() => Within(client.QueryVizAsync("MAIN VERSION")));
        Assert.Equal("back", await Within(client.QueryVizAsync("MAIN VERSION")));
        Assert.Equal(new[] { "1 MAIN VERSION", "2 MAIN VERSION" }, viz.Received);
      }
    }
  }
}
