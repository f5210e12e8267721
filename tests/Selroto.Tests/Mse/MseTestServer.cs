/*
 * Hosts a PepTalk socket server on the loopback address for tests and records each processed
 * command as one space-joined string. It also provides a dispatcher whose queued work runs only
 * when a test pumps it. The constructor starts the server asynchronously and blocks until its
 * Running signal is set. WaitFor polls the recorded commands under the same lock the
 * MessageProcessed handler takes, and Get reads a path straight from the server's in-memory tree
 * without going through the socket. QueueDispatcher runs Invoke at once but holds BeginInvoke work
 * in a queue that only PumpUntil drains, so those callbacks run on the test's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.MseClient.Protocol.SocketServer;
using Selroto.Utilities.General;

namespace Selroto.Tests.Mse
{
  /// <summary>The project's own Mse stand-in on 127.0.0.1, port 0, recording every processed command.</summary>
  internal sealed class MseTestServer : IDisposable
  {
    public readonly PepTalkSocketServer Socket;
    /// <summary>
    /// Appended from the server's processing thread, so each access here locks the list itself.
    /// </summary>
    public readonly List<string> Commands = new List<string>();

    /// <summary>
    /// A null xml starts the server with its default tree; otherwise the given XML seeds it.
    /// </summary>
    public MseTestServer(string xml = null, int port = 0)
    {
      Socket = xml == null ? new PepTalkSocketServer() : new PepTalkSocketServer(xml);
      Socket.Hostname = "127.0.0.1";
      Socket.Port = port;
      Socket.MessageProcessed += (cmd, result) => { lock (Commands) Commands.Add(string.Join(" ", cmd.ToStringArray())); };
      // The server runs on its own thread, so the constructor waits on Running instead of assuming
      // it is already listening.
      Socket.AsynchronousRun();
      // Fails construction if the server has not signalled within five seconds, instead of letting
      // tests connect to a dead host.
      Assert(Socket.Running.WaitOne(5000), "server did not start");
    }

    /// <summary>
    /// Reads Socket.Port when called, so it gives whatever port the server holds at that moment
    /// rather than the value passed in.
    /// </summary>
    public string Host { get { return "127.0.0.1:" + Socket.Port; } }

    public PepTalkServer Vdom { get { return Socket.Server; } }

    /// <summary>Waits until a processed command contains the text and returns it.</summary>
    public string WaitFor(string text, int ms = 5000)
    {
      // Polls every 10 ms until the deadline and returns the first recorded command, in arrival
      // order, that contains the text.
      var until = DateTime.UtcNow.AddMilliseconds(ms);
      while (DateTime.UtcNow < until)
      {
        lock (Commands)
          foreach (var c in Commands)
            if (c.Contains(text)) return c;
        Thread.Sleep(10);
      }
      throw new TimeoutException("no command " + text + " in: " + string.Join(" | ", Commands));
    }

    /// <summary>
    /// Takes the third field of the server's reply to a get as the node's value.
    /// </summary>
    public string Get(string path) { return Vdom.ProcessMessage("0", "get", path)[2]; }

    public void Dispose() { Socket.Stop(); }

    static void Assert(bool ok, string what) { if (!ok) throw new InvalidOperationException(what); }
  }

  /// <summary>A dispatcher whose queue the test pumps on its own thread.</summary>
  internal sealed class QueueDispatcher : IPortableDispatcher
  {
    readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

    /// <summary>
    /// Handlers are dropped, so this event never reaches a subscriber.
    /// </summary>
    public event PortableUnhandledExceptionEventHandler UnhandledException { add { } remove { } }

    /// <summary>
    /// Only enqueues; the delegate runs later, when PumpUntil takes it, on the pumping thread.
    /// </summary>
    public void BeginInvoke(Delegate dlg, params object[] arguments) { queue.Add(() => dlg.DynamicInvoke(arguments)); }

    /// <summary>
    /// Runs synchronously on the caller's thread, bypassing the queue.
    /// </summary>
    public void Invoke(Delegate dlg, params object[] arguments) { dlg.DynamicInvoke(arguments); }

    /// <summary>
    /// Always true, so callers treat every thread as the dispatcher thread.
    /// </summary>
    public bool CheckAccess() { return true; }

    /// <summary>Runs queued work until the condition holds; false on timeout.</summary>
    public bool PumpUntil(Func<bool> done, int ms = 5000)
    {
      var until = DateTime.UtcNow.AddMilliseconds(ms);
      // The condition is checked before each item, so a condition that already holds returns true
      // without running any queued work.
      while (!done())
      {
        // Example: with ms 5000 and 30 ms already elapsed, left is 4970, and each wait is capped
        // at 20 ms, so done is rechecked at least every 20 ms even when the queue stays empty.
        var left = (int)(until - DateTime.UtcNow).TotalMilliseconds;
        if (left <= 0) return false;
        Action a;
        if (queue.TryTake(out a, Math.Min(left, 20))) a();
      }
      return true;
    }
  }
}
