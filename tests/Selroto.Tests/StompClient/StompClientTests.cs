/*
 * Drives the StompClient against a StompBroker over loopback. The first test walks a whole
 * session: connect, subscribe, receive a MESSAGE, unsubscribe, and then the broker closes the
 * socket, which the client must report as an error disconnect. The second test expects an ERROR
 * reply to CONNECT to make Connect throw an IOException carrying the broker's message. It also
 * expects an ERROR that arrives after connecting to come through OnDisconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Stomp.Client;
using Xunit;

namespace Selroto.Tests.StompClient
{
  public class StompClientTests
  {
    [Fact]
    public void Client_ConnectsSubscribesReceivesMessagesAndHearsTheSocketDrop()
    {
      using (var broker = new StompBroker("Admin", "secret"))
      using (var client = new Stomp.Client.StompClient("Admin", "secret", "127.0.0.1", broker.Port))
      {
        var messages = new BlockingCollection<StompFrame>();
        var drops = new BlockingCollection<bool>();
        // The client's callbacks feed BlockingCollections, so the test can wait for them with a
        // timeout.
        client.OnMessageReceived += (id, frame) => messages.Add(frame);
        client.OnDisconnected += (id, isError, info) => drops.Add(isError);
        client.Connect();
        Assert.True(client.Connected);
        // The CONNECT frame has no destination, so the broker logs the bare command.
        Assert.Equal("CONNECT", broker.Next());
        client.Subscribe("changelog");
        Assert.Equal("SUBSCRIBE changelog", broker.Next());

        // The header names and values are arbitrary. The test only checks that the client's
        // received frame carries both of them unchanged.
        broker.Send("MESSAGE", new Dictionary<string, string> { { "Changed", "changelog" }, { "message-id", "ID:gh-1:2" } });
        StompFrame message;
        Assert.True(messages.TryTake(out message, TimeSpan.FromSeconds(10)));
        Assert.Equal("changelog", message.Headers["Changed"]);
        Assert.Equal("ID:gh-1:2", message.Headers["message-id"]);

        client.Unsubscribe("changelog");
        Assert.Equal("UNSUBSCRIBE changelog", broker.Next());
        broker.Drop();
        bool isErrorDrop;
        Assert.True(drops.TryTake(out isErrorDrop, TimeSpan.FromSeconds(10)));
        // Losing the socket without a DISCONNECT is expected to count as an error disconnect.
        Assert.True(isErrorDrop);
        Assert.False(client.Connected);
      }
    }

    [Fact]
    public void Client_TreatsAnErrorFrameAsRefusalBeforeAndDisconnectionAfterConnecting()
    {
      using (var broker = new StompBroker("Admin", "secret"))
      using (var client = new Stomp.Client.StompClient("Admin", "wrong", "127.0.0.1", broker.Port))
      {
        // The wrong passcode makes the broker reply ERROR with message "unauthorized", and the
        // expected exception text contains that message.
        Assert.Contains("unauthorized", Assert.Throws<IOException>(() => client.Connect()).Message);
        Assert.False(client.Connected);
      }
      using (var broker = new StompBroker("Admin", "secret"))
      using (var client = new Stomp.Client.StompClient("Admin", "secret", "127.0.0.1", broker.Port))
      {
        var drops = new BlockingCollection<string>();
        client.OnDisconnected += (id, isError, info) => drops.Add(isError + " " + info);
        client.Connect();
        broker.Send("ERROR", new Dictionary<string, string> { { "message", "shutdown" } });
        string drop;
        Assert.True(drops.TryTake(out drop, TimeSpan.FromSeconds(10)));
        // The callback's info is expected to be the ERROR frame's message header, so the line
        // reads "True shutdown".
        Assert.Equal("True shutdown", drop);
        Assert.False(client.Connected);
      }
    }
  }
}
