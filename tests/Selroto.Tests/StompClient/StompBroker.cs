/*
 * Plays the server side of a single STOMP connection on a loopback port chosen by the OS. A
 * background thread accepts one client, cuts the incoming text into frames at 0x04 or NUL, and
 * logs each frame's command and destination to Received. It answers CONNECT with CONNECTED or
 * ERROR, depending on the credentials. Tests read Received through Next, push frames with Send and
 * cut the socket with Drop. Send and Drop use the client field that the serving thread sets, so
 * they need a connection to have been accepted first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Stomp.Client;

namespace Selroto.Tests.StompClient
{
  /// <summary>
  /// A STOMP broker for the tests on 127.0.0.1 (port 0): checks login and passcode, records the
  /// SUBSCRIBE and UNSUBSCRIBE destinations and sends MESSAGE frames to the client. Frames end with
  /// 0x04 or NUL both ways, as the client writes them.
  /// </summary>
  public sealed class StompBroker : IDisposable
  {
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly string login;
    private readonly string passcode;
    /// <summary>
    /// Assigned by the serving thread when the client connects. It stays null until then, which
    /// Dispose checks for.
    /// </summary>
    private TcpClient client;

    public StompBroker(string login, string passcode)
    {
      this.login = login;
      this.passcode = passcode;
      listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public int Port
    {
      // Valid as soon as the constructor returns, because the listener is started there with port
      // 0.
      get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
    }

    /// <summary>Commands and destinations the client sent, e.g. "SUBSCRIBE changelog".</summary>
    public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

    public void Send(string command, Dictionary<string, string> headers)
    {
      // The body is just 0x04, so the serialised frame ends with a byte the client's reader treats
      // as a frame end.
      var bytes = new StompFrame(command, headers, "\u0004").ToUtf8Bytes();
      client.GetStream().Write(bytes, 0, bytes.Length);
    }

    /// <summary>Closes the client's socket.</summary>
    public void Drop()
    {
      client.Close();
    }

    public string Next()
    {
      string line;
      // Waits up to ten seconds, so a missing frame fails the test with a TimeoutException instead
      // of hanging it.
      if (!Received.TryTake(out line, TimeSpan.FromSeconds(10)))
      {
        throw new TimeoutException("the broker received nothing");
      }
      return line;
    }

    public void Dispose()
    {
      listener.Stop();
      if (client != null)
      {
        client.Close();
      }
    }

    private void Serve()
    {
      // Errors when Drop or Dispose closes the socket or listener end this thread quietly through
      // the catches below.
      try
      {
        // Only one client is ever accepted, and its socket is shared with Send and Drop.
        client = listener.AcceptTcpClient();
        var stream = client.GetStream();
        var pending = new StringBuilder();
        var buffer = new byte[4096];
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
          pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
          int end;
          // The inner loop handles several frames that arrive in one read. An unterminated tail
          // stays in pending until more bytes come.
          while ((end = pending.ToString().IndexOfAny(new[] { '\u0004', '\0' })) >= 0)
          {
            // Line breaks before the command, such as the newline after a previous terminator, are
            // stripped so the command parses cleanly.
            var frame = new StompFrame(pending.ToString(0, end).TrimStart('\r', '\n'));
            // Removes the frame together with its one-character terminator.
            pending.Remove(0, end + 1);
            string destination;
            frame.Headers.TryGetValue("destination", out destination);
            // A frame without a destination leaves destination null, and Trim removes the trailing
            // space. For example, CONNECT is logged as "CONNECT" and a subscription as "SUBSCRIBE
            // changelog".
            Received.Add((frame.Command + " " + destination).Trim());
            if (frame.Command == "CONNECT")
            {
              var ok = frame.Headers["login"] == login && frame.Headers["passcode"] == passcode;
              Send(ok ? "CONNECTED" : "ERROR", new Dictionary<string, string> { { "message", ok ? "welcome" : "unauthorized" } });
            }
          }
        }
      }
      catch (IOException)
      {
      }
      catch (ObjectDisposedException)
      {
      }
      catch (SocketException)
      {
      }
    }
  }
}
