// Verbs of Selroto.VizProtocol: a query to a Viz engine through VizClient.
using System;
using Selroto.VizProtocol;

namespace Host
{
  internal static class VizProtocolVerbs
  {
    /// <summary>Sends one query to the engine at host:port and prints its reply.</summary>
    [Verb("viz", "<host:port> <command>")]
    static int Viz(string[] args)
    {
      var colon = args[0].LastIndexOf(':');
      using (var client = VizClient.Connect(args[0].Substring(0, colon), int.Parse(args[0].Substring(colon + 1))))
      {
        Console.WriteLine(client.QueryVizAsync(string.Join(" ", args, 1, args.Length - 1)).GetAwaiter().GetResult());
      }
      return 0;
    }
  }
}
