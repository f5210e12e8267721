/*
 * Holds the options for one import run: the GHSQL and Oracle connection strings, an optional table
 * list, the mode, log path, session name and flags.
 */
using System.Collections.Specialized;

namespace Selroto.GH.Importer.Library
{
  public class ImporterSettings
  {
    public string GhsqlConnection;
    public string OracleConnection;
    public StringCollection OnlyIncludeTable;
    public ImportMode Mode;
    public string LogPath;
    public string SessionName = string.Empty;
    public bool Debug;
    public bool OnlyLibraryElements;
    public bool FromImportTool;

    public enum ImportMode
    {
      CleanSchema,
      SyncSequences,
      CopyTables,
      PilotCleanupTask,
      PilotIntegrityWork
    }

    /// <summary>
    /// FromImportTool is not set here and stays false unless assigned afterwards; sessionName and
    /// deb have defaults.
    /// </summary>
    public ImporterSettings(string ghsqlconn, string oracleconn, StringCollection onlyincludetables, ImportMode mode, bool libraryEl, string path, string sessionName = "Viz GH Pilot", bool deb = false)
    {
      GhsqlConnection = ghsqlconn;
      OracleConnection = oracleconn;
      OnlyIncludeTable = onlyincludetables;
      Mode = mode;
      LogPath = path;
      Debug = deb;
      SessionName = sessionName;
      OnlyLibraryElements = libraryEl;
    }

  }
}
