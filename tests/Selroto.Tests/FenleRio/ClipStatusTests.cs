/*
 * Tests clip-status feedback from a simulated engine. The engine is primed with canned replies, a
 * listener or monitor registers a UDP endpoint with it, and datagrams sent to that endpoint become
 * status messages. The monitor tests check three things: a wait cues the clip from the stage
 * position, a wait ends either on a reported frame or on its timeout, and no cue follows once a
 * wait has ended.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selroto.FenleRio.Client;
using Selroto.Utilities.Logging;
using Xunit;

namespace Selroto.Tests.FenleRio
{
  /// <summary>Clip-status feedback: UDP datagrams from the engine, and waiting for cued clips.</summary>
  public class ClipStatusTests
  {
    /// <summary>
    /// Reads endPoint as an address and a port separated by a space, ignoring any later words, and
    /// sends the message UTF-8 encoded with a trailing NUL as a single datagram.
    /// </summary>
    static void Send(string endPoint, string message)
    {
      var parts = endPoint.Split(' ');
      using (var udp = new UdpClient())
      {
        var bytes = Encoding.UTF8.GetBytes(message + "\0");
        udp.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1])));
      }
    }

    /// <summary>A started monitor whose engine has a clip on channel 3 and none on channel 4.</summary>
    static ClipStatusMonitor StartMonitor(VizCommanderTests.Engine engine, Func<string, string> position, out string endPoint)
    {
      // Channel 3 answers as a texture target with a named clip and channel 4 as having no target,
      // so channel 3 is the one with a clip to cue.
      engine.Mock.RespondExact("RENDERER*TARGA3200*CHANNEL3*TARGET GET", "TEXTURE");
      engine.Mock.RespondExact("RENDERER*TARGA3200*CHANNEL3*CLIP_IN GET", "00:00:00:00");
      engine.Mock.RespondExact("RENDERER*TARGA3200*CHANNEL3*CLIP_NAME GET", "my clip");
      engine.Mock.RespondExact("RENDERER*TARGA3200*CHANNEL4*TARGET GET", "NONE");
      // Stage position replies come from the position callback on each request, so a test can
      // change the reported time between waits.
      engine.Mock.RespondRegex("RENDERER\\*STAGE GET_POSITION$", position);
      var monitor = new ClipStatusMonitor(engine.Connect(), new Logger());
      monitor.Start();
      // The endpoint is everything after the third space of the fourth command the engine
      // received; Send reads only its first two words.
      endPoint = engine.Received(4)[3].Split(new[] { ' ' }, 4)[3];
      return monitor;
    }

    [Fact]
    public void DatagramBecomesAStatusMessage()
    {
      var engine = new VizCommanderTests.Engine();
      var commander = engine.Connect();
      var listener = commander.StartClipStatusListener();
      var endPoint = listener.ListeningEndPointString;
      var received = new TaskCompletionSource<ClipStatusMessage>();
      // TrySetResult keeps later datagrams from throwing once the first message has completed the
      // task.
      listener.StatusChanged += m => received.TrySetResult(m);

      Send(endPoint, "my clip 10 250 25");

      Assert.True(received.Task.Wait(5000));
      Assert.Equal("my clip 10 250 25", received.Task.Result.ToString());
      // Starting the listener registers its endpoint for CLIPSTATUS feedback, and stopping it
      // removes that client.
      Assert.Contains("-1 FEEDBACK*COMMAND ADD " + endPoint + " CLIPSTATUS", engine.Received(6));
      commander.StopClipStatusListener(listener);
      Assert.Contains("-1 FEEDBACK*CLIENT REMOVE " + endPoint, engine.Received(9));
    }

    [Fact]
    public void WaitingForClipsCuesThemAndEndsWhenInPlaceOrTimedOut()
    {
      var engine = new VizCommanderTests.Engine();
      var position = "2.0";
      string endPoint;
      var monitor = StartMonitor(engine, c => position, out endPoint);

      // The engine reports the clip's frame over and over; at 2 s and 25 fps frame 49 is in place.
      var waited = Stopwatch.StartNew();
      // A datagram every 50 ms keeps the wait fed until it returns; an elapsed time under 15 s,
      // against a 20 s timeout, shows that the frame ended the wait.
      var wait = Task.Run(() => monitor.WaitForVideoClips(CancellationToken.None, 20000));
      while (!wait.Wait(50)) Send(endPoint, "my clip 49 250 25");
      Assert.True(waited.ElapsedMilliseconds < 15000, "ended by the clip in place, not by the timeout");
      // The 2.0 s position is cued as timecode 00:00:02:00 on channel 3.
      Assert.Contains("-1 RENDERER*TARGA3200*CHANNEL3*CLIP_CUE SET 00:00:02:00", engine.Received(13));

      // The lambda reads position on each call, so the stage now reports 8 s; with no datagrams
      // sent, the wait runs its full 300 ms.
      position = "8.0";
      waited.Restart();
      monitor.WaitForVideoClips(CancellationToken.None, 300);
      Assert.True(waited.ElapsedMilliseconds >= 300);
      monitor.Stop();
    }

    [Fact]
    public void AWaitThatEndedCuesNoLaterClip()
    {
      var engine = new VizCommanderTests.Engine();
      string endPoint;
      var monitor = StartMonitor(engine, c => "2.0", out endPoint);

      // No datagram arrives during this 100 ms wait, so it ends by timeout before the status below
      // is sent.
      monitor.WaitForVideoClips(CancellationToken.None, 100);
      Send(endPoint, "my clip 10 250 25");
      Thread.Sleep(1000);

      // No CLIP_CUE is sent at all, so here a status message that arrives after the wait triggers
      // no cue.
      Assert.DoesNotContain(engine.Received(), c => c.Contains("CLIP_CUE"));
      monitor.Stop();
    }
  }
}
