/*
 * Tests ProfileGuestModule, through which the host reads and changes the channels of a profile,
 * against a test Mse server seeded with one profile. Module connects as the host does and pumps
 * the queue dispatcher until profiles and handlers are loaded. Other opens a second, synchronous
 * connection that the tests use to write nodes as the renderer would. Every test disconnects its
 * client inside the using block, before the server is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Selroto.Mse.Interop.Wpf;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.Profile;
using Selroto.Mse.Profile.PlayoutSlots;
using Selroto.Tests.Mse;
using Xunit;

namespace Selroto.Tests.MseInterop
{
  /// <summary>A host listener that records what it is told.</summary>
  internal sealed class RecordingListener : IProfileCommandResponseListener, ILastElementChangedListener
  {
    /// <summary>
    /// Entries are "reqId answer" for responses and "channel element" for last-element changes.
    /// </summary>
    public readonly List<string> Calls = new List<string>();
    public void ReceivedResponse(int reqId, string answer) { Calls.Add(reqId + " " + answer); }
    public void LastElementChanged(string channel, string element) { Calls.Add(channel + " " + element); }
  }

  [Collection("Mse")]
  public class ProfileGuestModuleTests
  {
    /// <summary>
    /// Profile p1 has channel A on viz handler vh, channel V on video handler vv, and channel E
    /// with no output. Under the scheduler branch, vh has status good, renderer h1 and a
    /// state/last/element node, and vv has an error status.
    /// </summary>
    internal const string Seed = "<entry name='/'><entry name='config'><entry name='profiles'><entry name='p1'><entry name='execution_groups'>"
      + "<entry name='A'><entry name='o1'><entry name='viz'>vh</entry></entry></entry>"
      + "<entry name='V'><entry name='o1'><entry name='video'>vv</entry></entry></entry>"
      + "<entry name='E'/></entry></entry></entry></entry>"
      + "<entry name='scheduler'><handler name='vh' type='viz' status='good'><entry name='renderer'><entry name='h1'/></entry>"
      + "<entry name='state'><entry name='last'><entry name='element'/></entry></entry></handler>"
      + "<handler name='vv' type='video' status='error: jam'/></entry></entry>";

    /// <summary>Connects as the host does and waits until the profiles and handlers are loaded.</summary>
    static ProfileGuestModule Module(MseTestServer server, QueueDispatcher disp, out MseConnection mse)
    {
      mse = new MseConnection(disp);
      var profiles = Profiles.Create(mse);
      mse.Connect(server.Host);
      // Waits for exactly one profile, so ProfilesList[0] is p1.
      Assert.True(disp.PumpUntil(() => profiles.IsComplete && profiles.Handlers.IsComplete && profiles.ProfilesList.Count == 1));
      // The module works on p1 with its own logic and playout slots objects over the same
      // connection.
      return new ProfileGuestModule(profiles.ProfilesList[0], new ProfileMseLogic(mse), new PlayoutSlots(mse));
    }

    static MseConnection Other(MseTestServer server)
    {
      var other = new MseConnection(new SyncPlainTalk());
      other.Connect(server.Host);
      return other;
    }

    [Fact]
    public void TheHostReadsAndSetsTheChannelsOfAProfile()
    {
      using (var server = new MseTestServer(Seed))
      {
        var disp = new QueueDispatcher();
        MseConnection mse;
        var module = Module(server, disp, out mse);
        // Only A counts as a viz channel: V is on a video handler and E has no output.
        Assert.Equal("A", module.GetVizChannelNames());
        // h1 comes from the renderer entry under vh.
        Assert.Equal("h1", module.GetVizOutputs("A"));
        // RequestStatus follows the handler's status: vh is good and vv carries an error.
        Assert.True(module.RequestStatus("A"));
        Assert.False(module.RequestStatus("V"));
        // The list is comma-separated, and h2 is a host the seed did not know.
        module.SetVizOutputs("A", "h1,h2");
        Assert.Equal("h1,h2", module.GetVizOutputs("A"));
        // Read back through Profiles.Create over the same connection, the viz handlers are vh and
        // a new handler whose host is h2.
        Assert.Equal(new[] { "vh", "h2" }, Profiles.Create(mse).Handlers.VizHandlers.Select(h => h.Name == "vh" ? "vh" : h.Host));

        module.SetVizProgramChannel("A");
        Assert.Equal("A", module.GetVizProgramChannel());
        // An empty name clears the program channel, which then reads back as an empty string.
        module.SetVizProgramChannel("");
        Assert.Equal("", module.GetVizProgramChannel());
        mse.Disconnect();
      }
    }

    [Fact]
    public void WrongChannelsAreRefusedAndHostListsSplitOnSpacesCommasAndSemicolons()
    {
      using (var server = new MseTestServer(Seed))
      {
        var disp = new QueueDispatcher();
        MseConnection mse;
        var module = Module(server, disp, out mse);
        // V is not a viz channel, so setting it as program channel throws the module's
        // ChannelException, checked here by type name.
        Assert.Equal("ChannelException", Record.Exception(() => module.SetVizProgramChannel("V")).GetType().Name);
        // Adding an existing channel throws ArgumentException, and adding an empty name throws
        // ArgumentNullException.
        Assert.Throws<ArgumentException>(() => module.AddChannel("A"));
        Assert.Throws<ArgumentNullException>(() => module.AddChannel(""));
        // Asking for the outputs of an unknown channel throws ArgumentException.
        Assert.Throws<ArgumentException>(() => module.GetVizOutputs("nope"));
        module.CleanupChannel("E");
        // Cleaning E, which has no output, sends no cleanup command to the server. The list is
        // locked because the server thread appends to it.
        lock (server.Commands) Assert.DoesNotContain(server.Commands, c => c.Contains("cleanup"));

        module.AddChannel("B");
        // The entries are split on the semicolon and the space and stored comma-joined.
        module.SetVizOutputs("B", "h1; h3");
        Assert.Equal("h1,h3", module.GetVizOutputs("B"));
        mse.Disconnect();
      }
    }

    [Fact]
    public void LastElementListenersHearTheirChannel()
    {
      using (var server = new MseTestServer(Seed))
      {
        var disp = new QueueDispatcher();
        MseConnection mse;
        var module = Module(server, disp, out mse);
        var program = new RecordingListener();
        var perChannel = new RecordingListener();
        module.AddVizProgramLastElementChangedListener(program);
        // Per-channel listeners are refused for V, a video channel, and for E while it has no
        // output.
        Assert.Throws<ArgumentException>(() => module.AddLastElementChangedListener("V", perChannel));
        Assert.Throws<ArgumentException>(() => module.AddLastElementChangedListener("E", perChannel));
        // Removing a listener that was never added does not throw.
        module.RemoveLastElementChangedListener("A", new RecordingListener());

        // E gets its output, on the engine of A, while the module follows it.
        module.SetVizOutputs("E", "h1");
        module.AddLastElementChangedListener("E", perChannel);
        module.SetVizProgramChannel("E");
        // Writing the handler's last element through the second connection notifies both
        // listeners.
        Other(server).SetChildText("/scheduler/vh/state/last/element", "/storage/e1");
        Assert.True(disp.PumpUntil(() => perChannel.Calls.Count > 0 && program.Calls.Count > 1));
        // The program listener first hears "E " with an empty element when E becomes the program
        // channel, and then hears the update. The per-channel listener hears only the update.
        Assert.Equal(new[] { "E ", "E /storage/e1" }, program.Calls);
        Assert.Equal(new[] { "E /storage/e1" }, perChannel.Calls);
        mse.Disconnect();
      }
    }

    [Fact]
    public void AVizRequestIsAnsweredToItsListenerOnce()
    {
      using (var server = new MseTestServer(Seed))
      {
        var disp = new QueueDispatcher();
        MseConnection mse;
        var module = Module(server, disp, out mse);
        var listener = new RecordingListener();
        // The returned request id is the one the temporary path is built from, as in the scheduler
        // test.
        int reqId = module.SendVizRequestToChannel("A", "RENDERER GET", listener);
        var temp = "/temp/temp" + Environment.MachineName + "/viz_cmd" + reqId;
        server.WaitFor(" schedule " + temp);
        // The listener receives "ok" with the [__RESPONSE__] prefix removed.
        Other(server).SetChildText(temp + "/response/answer", "[__RESPONSE__]ok");
        Assert.True(disp.PumpUntil(() => listener.Calls.Count > 0));
        // The 200 ms pump is expected to time out, which shows no second answer arrives.
        Assert.False(disp.PumpUntil(() => listener.Calls.Count > 1, 200));
        Assert.Equal(new[] { reqId + " ok" }, listener.Calls);
        mse.Disconnect();
      }
    }
  }
}
