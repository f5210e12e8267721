// Verbs of Selroto: the Pilot database boundary the host creates through DatabaseBoundaryFactory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Selroto.Pilot.Database;
using Selroto.Pilot.Database.Boundary;
using Selroto.Pilot.Database.Entities;

namespace Host
{
  internal static class PilotDatabaseVerbs
  {
    /// <summary>The DATABASE keys of a config file of "key=value" lines.</summary>
    private sealed class FileConfiguration : IApplicationConfiguration
    {
      private readonly Dictionary<string, string> values;

      public FileConfiguration(string path)
      {
        values = File.ReadAllLines(path).Where(l => l.Contains("=") && !l.TrimStart().StartsWith("#"))
          .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
      }

      public string GetString(string section, string key)
      {
        string value;
        return section == "DATABASE" && values.TryGetValue(key, out value) ? value : null;
      }
    }

    /// <summary>Runs one job of the Pilot database on the back end(s) the config file names.</summary>
    [Verb("pilotdb", "<config-file> concepts|templates [concept]|generated <concept>|variants <template> <concept>|elements <template> <concept>|paged <template> <concept> <page> <size>|tags|categories|channels|playlists|scripts|config|providers|master <template>|element-xml <dnr>|save-element <template> <concept> <variant> <description> [content]|delete-element <dnr>|add-category <name>|add-tag <name>|add-channel <name>|export <template>|changelog [size]|listen <seconds>")]
    static int PilotDb(string[] args)
    {
      var config = new FileConfiguration(args[0]);
      var job = args[1];
      Func<int, int> n = i => int.Parse(args[i]);
      if (job == "listen")
      {
        var listener = DatabaseBoundaryFactory.CreateListeningConnection(config);
        var count = 0;
        listener.ChangeLogUpdated += (s, e) => Console.WriteLine("ChangeLogUpdated " + Interlocked.Increment(ref count));
        listener.StartSubscribing();
        Thread.Sleep(TimeSpan.FromSeconds(n(2)));
        listener.StopSubscribing();
        Console.WriteLine("{0} notification(s)", count);
        return 0;
      }
      if (job == "export")
      {
        var template = DatabaseBoundaryFactory.CreateArchiveConnection(config).ExportTemplate(n(2));
        Console.WriteLine("{0} {1} guid={2} concepts={3} bindings={4} scripts={5} tags={6}", template.Id, template.Name, template.Guid,
          template.TemplateConcepts.Count(), template.TemplateControlSceneBindings.Count(), template.ScriptUnits.Count(), string.Join(",", template.Tags));
        return 0;
      }
      using (var c = DatabaseBoundaryFactory.CreateConnection(config))
      {
        if (c == null)
        {
          Console.Error.WriteLine("no DATABASE connect key in " + args[0]);
          return 1;
        }
        switch (job)
        {
          case "concepts": Print(c.GetConcepts(true, false)); break;
          case "templates": Print(c.GetTemplateList(args.Length > 2 ? n(2) : -1, false)); break;
          case "generated": Print(c.GetGeneratedTemplates(n(2), false)); break;
          case "variants": Print(c.GetVariantDetailsForTemplate(n(2), n(3))); break;
          case "elements": Print(c.GetDataList(n(2), n(3), null, ElementFilter.OrderByDate, 0)); break;
          case "paged":
            bool more;
            Print(c.GetDataElementsPaged(n(3), n(2), DateTime.MinValue, DateTime.MaxValue, n(4), n(5), out more));
            Console.WriteLine("more pages: " + more);
            break;
          case "tags": Print(c.GetTags()); break;
          case "categories": Print(c.GetCategoryList()); break;
          case "channels": Print(c.GetChannelList()); break;
          case "playlists": Print(c.GetPlaylists()); break;
          case "scripts": Print(c.GetScriptUnits()); break;
          case "config": Print(c.GetConfigParameters()); break;
          case "providers": Print(c.GetSearchProviders()); break;
          case "master": Console.WriteLine(c.GetMasterTemplate(n(2))); break;
          case "element-xml": Console.WriteLine(c.GetDataElementXml(n(2))); break;
          case "save-element":
            var content = args.Length > 6 ? File.ReadAllText(args[6]) : null;
            Console.WriteLine("saved element " + c.SaveElement(new DataElement
            {
              TemplateIdentifier = { Identifier = n(2) },
              ConceptIdentifier = n(3),
              VariantIdentifier = n(4),
              Description = args[5],
              Content = new OptionalString { HasValue = content != null, Value = content }
            }));
            break;
          case "delete-element": c.DeleteDataElement(n(2)); Console.WriteLine("deleted element " + args[2]); break;
          case "add-category": c.AddCategory(args[2], -1); Print(c.GetCategoryList()); break;
          case "add-tag": Console.WriteLine("tag " + c.SaveTag(args[2])); break;
          case "add-channel": c.AddCustomChannel(args[2]); Print(c.GetChannelList()); break;
          case "changelog":
            var fragment = c.GetChangeLogFragment(-1, -1, args.Length > 2 ? n(2) : 20);
            Console.WriteLine("first {0} next {1}", fragment.FirstId, fragment.NextId);
            Print(fragment.Items);
            break;
          default:
            Console.Error.WriteLine("unknown job " + job);
            return 2;
        }
      }
      return 0;
    }

    /// <summary>Prints each entity of a list as its fields.</summary>
    private static void Print(object list)
    {
      foreach (var item in (IEnumerable)list)
      {
        Console.WriteLine(string.Join(" ", item.GetType().GetFields().Select(f => f.Name + "=" + Show(f.GetValue(item)))));
      }
    }

    private static string Show(object value)
    {
      if (value is IBlob)
      {
        return "[" + ((IBlob)value).Length + " bytes]";
      }
      if (value != null && value.GetType().Namespace == typeof(IdentifiedText).Namespace && value.GetType().IsValueType && !value.GetType().IsEnum)
      {
        return "{" + string.Join(" ", value.GetType().GetFields().Select(f => f.Name + "=" + Show(f.GetValue(value)))) + "}";
      }
      return value == null ? "null" : value.ToString();
    }
  }
}
