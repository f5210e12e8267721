/*
 * Declares the contract for an archive importer. It reads each archive's object names, warns about
 * objects shared between archives, imports them, and finds and re-imports master-template scenes
 * that the import touched. Each stage reports through start, finish, progress and command-request
 * events, and ImportStatus gives the outcome those events carry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selroto.Mse.Playlist;
using Selroto.FenleRio;

namespace Selroto.Trio.Core
{
    public interface IImporterModel
    {
        event EventHandler<ImportEventArgs> ImportStarted;
        event EventHandler<ImportEventArgs> ImportFinished;
        event EventHandler<VizArchiveImporter.ImportProgressArgs> ImportProgress;
        event EventHandler<TrioMacroCommandEventArgs> CommandExecutionRequested;

        Task ImportAsync(Dictionary<string, List<string>> objectList, CancellationToken token);
        Task<Dictionary<string, List<string>>> FetchArchiveObjects(string[] filesToImport);
        string GetMessageOnPotentialConflictWithinArchives(Dictionary<string, List<string>> objectsDetail);
        Dictionary<string, string> GetMasterTemplatesScenesAffectedByImport(Dictionary<string, List<string>> objectsList, List<PlaylistMasterTemplate> masterTemplates);
        Task ReImportAffectedMasterTemplatesAsync(Dictionary<string, string> reimportCandidateTemplates, CancellationToken token, List<PlaylistMasterTemplate> masterTemplate);
    }

    /// <summary>
    /// In the implementation, Ongoing marks a start notice, while Success, Warning (used on
    /// cancellation) and Failure are final outcomes.
    /// </summary>
    public enum ImportStatus
    {
        Ongoing,
        Success,
        Warning,
        Failure
    }


}
