// Verbs of Selroto.Mse: the project's own Mse stand-in, and one PepTalk command sent through an
// Mse connection as the host's modules do, printing the reply or the objects bound from the tree.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Selroto.Collections.Trees;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.MseClient.Protocol.SocketServer;
using Selroto.Mse.Profile;

namespace Host
{
  internal static class MseVerbs
  {
    /// <summary>Serves the seed tree on 127.0.0.1 until killed, printing each command it processes.</summary>
    [Verb("mse-serve", "<port> <seed.xml>")]
    static int MseServe(string[] args)
    {
      var server = new PepTalkSocketServer(File.ReadAllText(args[1])) { Hostname = "127.0.0.1", Port = int.Parse(args[0]) };
      server.MessageProcessed += (cmd, result) => Console.WriteLine("{0} -> {1}", string.Join(" ", cmd.ToStringArray()), string.Join(" ", result.ToStringArray()));
      server.AsynchronousRun();
      if (!server.Running.WaitOne(5000)) return 1;
      Console.WriteLine("mse stand-in on 127.0.0.1:" + server.Port);
      Thread.Sleep(Timeout.Infinite);
      return 0;
    }

    /// <summary>
    /// Sends one command: get, exists, set-attribute (value name=value), set-text, insert (value xml),
    /// replace, delete, ensure-path, copy/move (value target parent), schedule (value k=v,...), or prints
    /// the bound capabilities or profiles. After a change the element at the path is printed.
    /// </summary>
    [Verb("mse", "<host:port> get|exists|set-attribute|set-text|insert|replace|delete|ensure-path|copy|move|schedule|capabilities|profiles <path> [value]")]
    static int Mse(string[] args)
    {
      var mse = new MseConnection(new SyncPlainTalk());
      mse.Connect(args[0]);
      if (mse.ConnectionState != ConnectionState.Connected)
      {
        Console.Error.WriteLine("not connected to " + args[0]);
        return 1;
      }
      var path = args.Length > 2 ? args[2] : "/";
      var value = args.Length > 3 ? args[3] : string.Empty;
      switch (args[1])
      {
        case "get":
          break;
        case "exists":
          mse.IsPathExisting(path, e => Console.WriteLine(e ? "exists" : "inexistent"));
          return 0;
        case "set-attribute":
          mse.SetAttribute(path, value.Split('=')[0], value.Substring(value.IndexOf('=') + 1));
          break;
        case "set-text":
          mse.SetChildText(path, value);
          break;
        case "insert":
          mse.MseConnectionModel.AddChild(path, value, name => Console.WriteLine("inserted " + (name.Length > 0 ? name : "as named")));
          break;
        case "replace":
          mse.ReplaceWithXml(path, value);
          break;
        case "delete":
          mse.RemovePath(path);
          break;
        case "ensure-path":
          mse.EnsurePathExists(path);
          break;
        case "copy":
          mse.MseConnectionModel.Copy(path, value, Where.LastChild, null);
          path = value;
          break;
        case "move":
          mse.MseConnectionModel.Move(path, value, Where.LastChild, null);
          path = value;
          break;
        case "schedule":
          mse.Schedule(path, string.Empty, value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToDictionary(kv => kv.Split('=')[0], kv => kv.Substring(kv.IndexOf('=') + 1)));
          Console.WriteLine("scheduled " + path);
          return 0;
        case "capabilities":
          foreach (var p in typeof(MseCapabilities).GetProperties().Where(p => p.PropertyType == typeof(bool)).OrderBy(p => p.Name))
            Console.WriteLine("{0} = {1}", p.Name, p.GetValue(mse.Capabilities));
          return 0;
        case "profiles":
          foreach (var profile in Profiles.Create(mse).ProfilesList)
          {
            Console.WriteLine("profile {0} ({1})", profile.Name, profile.Path);
            foreach (var channel in profile.Channels)
              Console.WriteLine("  channel {0}: {1}", channel.Name, string.Join(", ", channel.Outputs.Select(o => string.Join(" ", o.Context.Select(kv => kv.Key + "=" + kv.Value)))));
          }
          return 0;
        default:
          Console.Error.WriteLine("unknown command " + args[1]);
          return 2;
      }
      string xml = null;
      mse.GetXmlAt(path, (p, bytes) => xml = bytes == null ? null : Encoding.UTF8.GetString(bytes));
      Console.WriteLine(xml ?? "inexistent: " + path);
      mse.Disconnect();
      return 0;
    }
  }
}
