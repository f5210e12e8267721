// Stand-in for the outside desktop host that loads the project's COM guest modules and libraries.
// The host itself is not rebuilt: this console program creates the project's classes as the host
// does and calls them, one verb a job. Each part adds its verbs in a file of its own here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Host
{
  /// <summary>Marks a static method <c>int Name(string[] args)</c> as the verb <see cref="Name"/>.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class VerbAttribute : Attribute
  {
    public VerbAttribute(string name, string usage) { Name = name; Usage = usage; }
    public string Name { get; }
    public string Usage { get; }
  }

  public static class Program
  {
    public static int Main(string[] args)
    {
      var verbs = typeof(Program).Assembly.GetTypes()
        .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .Select(m => new { Method = m, Verb = m.GetCustomAttribute<VerbAttribute>() })
        .Where(v => v.Verb != null)
        .ToDictionary(v => v.Verb.Name, StringComparer.OrdinalIgnoreCase);
      if (args.Length == 0 || !verbs.ContainsKey(args[0]))
      {
        Console.Error.WriteLine("usage: Host.exe <verb> [args]");
        foreach (var v in verbs.Values.OrderBy(v => v.Verb.Name))
          Console.Error.WriteLine("  " + v.Verb.Name + " " + v.Verb.Usage);
        return 2;
      }
      try
      {
        return (int)verbs[args[0]].Method.Invoke(null, new object[] { args.Skip(1).ToArray() });
      }
      catch (TargetInvocationException e)
      {
        Console.Error.WriteLine(e.InnerException);
        return 1;
      }
    }
  }
}
