// Verbs of Selroto.Mse.Interop.Wpf: the guest module the host gets for one Mse profile
// (ProfileGuestModule), driven over the host's own Mse connection as the host does; the
// connection's events run on the host loop that the verb pumps.
using System;
using System.Collections.Concurrent;
using System.Linq;
using Selroto.Mse.Interop.Wpf;
using Selroto.Mse.MseClient;
using Selroto.Mse.Profile;
using Selroto.Mse.Profile.PlayoutSlots;
using Selroto.Utilities.General;

namespace Host
{
  internal static class MseInteropVerbs
  {
    /// <summary>The host's UI thread: work dispatched to it runs on the thread that pumps it.</summary>
    private sealed class HostDispatcher : IPortableDispatcher
    {
      private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
      public event PortableUnhandledExceptionEventHandler UnhandledException { add { } remove { } }
      public void BeginInvoke(Delegate dlg, params object[] arguments) { queue.Add(() => dlg.DynamicInvoke(arguments)); }
      public void Invoke(Delegate dlg, params object[] arguments) { dlg.DynamicInvoke(arguments); }
      public bool CheckAccess() { return true; }
      public bool PumpUntil(Func<bool> done, int ms)
      {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        Action action;
        while (!done())
        {
          var left = (int)(until - DateTime.UtcNow).TotalMilliseconds;
          if (left <= 0) return false;
          if (queue.TryTake(out action, Math.Min(left, 20))) action();
        }
        return true;
      }
    }

    private sealed class Listener : IProfileCommandResponseListener
    {
      public string Answer;
      public void ReceivedResponse(int reqId, string answer) { Answer = answer; Console.WriteLine("response {0}: {1}", reqId, answer); }
    }

    /// <summary>
    /// Loads the profile and prints its channels with their outputs, sets the Viz program or the Viz
    /// outputs of a channel, asks for the handler status of a channel, or sends a Viz request to a
    /// channel and prints the answer.
    /// </summary>
    [Verb("profile", "<mse host:port> <profile> channels|set-viz-outputs <channel> <hosts>|set-viz-program <channel>|status <channel>|viz-request <channel> <command>")]
    static int Profile(string[] args)
    {
      var disp = new HostDispatcher();
      var mse = new MseConnection(disp);
      var profiles = Profiles.Create(mse);
      mse.Connect(args[0]);
      if (!disp.PumpUntil(() => profiles.IsComplete && profiles.Handlers.IsComplete, 10000))
      {
        Console.Error.WriteLine("profiles not loaded from " + args[0]);
        return 1;
      }
      var profile = profiles.ProfilesList.FirstOrDefault(p => p.Name == args[1]);
      if (profile == null)
      {
        Console.Error.WriteLine("no profile " + args[1]);
        return 1;
      }
      var module = new ProfileGuestModule(profile, new ProfileMseLogic(mse), new PlayoutSlots(mse));
      int result = 0;
      switch (args[2])
      {
        case "channels":
          break;
        case "set-viz-outputs":
          module.SetVizOutputs(args[3], args.Length > 4 ? args[4] : string.Empty);
          break;
        case "set-viz-program":
          module.SetVizProgramChannel(args[3]);
          break;
        case "status":
          Console.WriteLine("{0} status: {1}", args[3], module.RequestStatus(args[3]) ? "good" : "not good");
          break;
        case "viz-request":
          var listener = new Listener();
          module.SendVizRequestToChannel(args[3], args[4], listener);
          result = disp.PumpUntil(() => listener.Answer != null, 15000) ? 0 : 1;
          break;
        default:
          Console.Error.WriteLine("unknown action " + args[2]);
          return 2;
      }
      // Changes go out through the connection; a short pump lets them reach the Mse.
      disp.PumpUntil(() => false, 300);
      Console.WriteLine("profile {0}: viz program {1}, viz preview {2}, video program {3}", module.GetName(),
        module.GetVizProgramChannel(), module.GetVizPreviewChannel(), module.GetVideoProgramChannel());
      foreach (var name in module.GetVizChannelNames().Split(',').Where(n => n.Length > 0))
        Console.WriteLine("viz channel {0}: outputs {1} handlers {2}", name, module.GetVizOutputs(name), module.GetVizHandlers(name));
      foreach (var name in module.GetVideoChannelNames().Split(',').Where(n => n.Length > 0))
        Console.WriteLine("video channel {0}: outputs {1}", name, module.GetVideoOutputs(name));
      mse.Disconnect();
      return result;
    }
  }
}
