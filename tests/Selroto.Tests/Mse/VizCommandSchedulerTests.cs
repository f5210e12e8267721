/*
 * Tests VizCommandScheduler against the test Mse server and on its own. In the round trip the
 * scheduler creates a temporary node for its request id and schedules that node's run_node. The
 * test then reads the viz element, writes a reply as the renderer would through a second,
 * synchronous connection, and pumps the dispatcher until AnswerAvailable fires. After that, the
 * scheduler deletes the temporary node. Without a connection, only the timeout can answer, and it
 * gives an error text.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using System.Xml.Linq;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.Profile;
using Xunit;

namespace Selroto.Tests.Mse
{
  [Collection("Mse")]
  public class VizCommandSchedulerTests
  {
    [Fact]
    public void VizCommandRoundTripsThroughTheMse()
    {
      using (var server = new MseTestServer())
      {
        var disp = new QueueDispatcher();
        var mse = new MseConnection(disp);
        mse.Connect(server.Host);
        Assert.True(disp.PumpUntil(() => mse.ConnectionState == ConnectionState.Connected));
        var scheduler = new VizCommandScheduler(mse, "/config/profiles/p1", "A", "RENDERER GET");
        string answer = null;
        scheduler.AnswerAvailable += s => answer = s.Answer;
        // The temporary path is built from the machine name and the scheduler's request id.
        var temp = "/temp/temp" + Environment.MachineName + "/viz_cmd" + scheduler.ReqId;
        // The scheduled command ends with the run_node path, "schedule 0" and the request id.
        Assert.EndsWith("schedule " + temp + "/run_node  schedule 0  reqid " + scheduler.ReqId, server.WaitFor(" schedule " + temp));

        // The Mse runs the node: the viz command goes to the channel, and get_response writes the reply.
        var viz = XElement.Parse(server.Get(temp + "/run_node")).Descendants("viz").Single();
        // The viz element's logic attribute names the get_response node under the same temporary
        // path.
        Assert.Equal(temp + "/get_response", (string)viz.Attribute("logic"));
        var other = new MseConnection(new SyncPlainTalk());
        other.Connect(server.Host);
        // The reply carries the [__RESPONSE__] prefix, and the answer asserted below arrives
        // without it.
        other.SetChildText(temp + "/response/answer", VizResponse("result of " + viz.Value));
        // The answer arrives only when the work queued on disp runs, so the test pumps until it is
        // set.
        Assert.True(disp.PumpUntil(() => answer != null));
        Assert.Equal("result of RENDERER GET", answer);
        // Waits for the scheduler to delete its temporary tree before disconnecting.
        server.WaitFor("delete " + temp + "/");
        mse.Disconnect();
      }
    }

    static string VizResponse(string reply) { return "[__RESPONSE__]" + reply; }

    [Fact]
    public void ATimeoutGivesAnErrorText()
    {
      // The connection is never connected, so no reply can come back.
      var scheduler = new VizCommandScheduler(new MseConnection(new QueueDispatcher()), "/p", "A", "CMD", 50);
      string answer = null;
      // A nested WPF dispatcher frame runs this thread's dispatcher until AnswerAvailable ends it;
      // the five-second guard timer also ends it, so a missing answer cannot hang the test.
      var frame = new DispatcherFrame();
      scheduler.AnswerAvailable += s => { answer = s.Answer; frame.Continue = false; };
      var guard = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
      guard.Tick += (s, e) => frame.Continue = false;
      guard.Start();
      Dispatcher.PushFrame(frame);
      guard.Stop();
      Assert.Equal("ERROR: failed to run command CMD for channel A in profile /p.", answer);
    }
  }
}
