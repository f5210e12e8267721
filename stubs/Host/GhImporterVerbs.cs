// Verbs of Selroto.GH.Importer.Library: one importer job (copy from the Pilot database into the
// GH store, clean, sync sequences) as the host's import tool runs it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Selroto.GH.Importer.Library;

namespace Host
{
  internal static class GhImporterVerbs
  {
    /// <summary>
    /// Runs the job a settings file of key=value lines names: GhsqlConnection, OracleConnection,
    /// Mode (CopyTables, CleanSchema, SyncSequences), LogPath (a folder ending in /), and optionally
    /// OnlyIncludeTable (comma-separated), OnlyLibraryElements and Overrule (true/false). Prints the
    /// status and progress events, then the result and the import history.
    /// </summary>
    [Verb("gh-import", "<settings-file>")]
    static int GhImport(string[] args)
    {
      var values = File.ReadAllLines(args[0]).Where(l => l.Contains("=") && !l.TrimStart().StartsWith("#"))
        .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
      Func<string, string> get = key => values.ContainsKey(key) ? values[key] : "";
      StringCollection tables = null;
      if (get("OnlyIncludeTable").Length > 0)
      {
        tables = new StringCollection();
        tables.AddRange(get("OnlyIncludeTable").Split(',').Select(t => t.Trim()).ToArray());
      }
      var settings = new ImporterSettings(get("GhsqlConnection"), get("OracleConnection"), tables,
        (ImporterSettings.ImportMode)Enum.Parse(typeof(ImporterSettings.ImportMode), get("Mode"), true),
        get("OnlyLibraryElements") == "true", get("LogPath"));
      var importer = new Importer();
      importer.UpdateStatusInfo += (s, e) => Console.WriteLine("status: " + e.GetStatusEvent());
      importer.SetTotalStepCount += (s, total) => Console.WriteLine("total steps: " + total);
      importer.ProgressDumper.UpdateProgressInfo += (s, e) =>
      {
        var p = e.GetProgressData();
        Console.WriteLine("  " + e.GetProgressEvent() + " " + p.name + " " + p.value + "/" + p.maxValue);
      };
      var init = importer.Init(settings, get("Overrule") == "true");
      Console.WriteLine("init: " + init);
      if (init != Importer.EImportTestError.NoError)
      {
        return 1;
      }
      var result = importer.StartImport();
      Console.WriteLine(result == 0 ? "import finished" : "import failed, see the log in " + settings.LogPath);
      foreach (var row in importer.GetImporterHistory())
      {
        Console.WriteLine(string.Join(" | ", row));
      }
      importer.Clear();
      return result == 0 ? 0 : 1;
    }
  }
}
