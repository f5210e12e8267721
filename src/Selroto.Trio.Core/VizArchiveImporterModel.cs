/*
 * Imports Viz Engine archives and re-imports master-template scenes they affect, turning each step
 * into events for a UI. The usual order is FetchArchiveObjects, then the conflict check, then
 * ImportAsync, then GetMasterTemplatesScenesAffectedByImport, then
 * ReImportAffectedMasterTemplatesAsync. They pass along one dictionary of archive path to object
 * names, and the affected-scenes step produces scene path to name. Archive work goes through one
 * shared VizArchiveImporter. A re-import is done by raising CommandExecutionRequested and reading
 * the reply that handlers leave on the event args.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.Playlist;
using Selroto.Trio.Core.TrioMonitor;
using Selroto.Utilities.Logging;
using Selroto.FenleRio;
using Selroto.VizProtocol;

namespace Selroto.Trio.Core
{
    public class VizArchiveImporterModel : IImporterModel
    {
        /// <summary>
        /// Outcome of one show:import_one reply, built only through Parse.
        /// </summary>
        private class ReImportResult
        {
            private ReImportResult(ImportStatus status, string templateId)
            {
                Status = status;
                TemplateId = templateId;
            }

            public ImportStatus Status { get; }
            public string TemplateId { get; }

            /// <summary>
            /// Expects at least two space-separated words. A first word starting with "Skipped"
            /// means Failure and anything else means Success; the second word is the template ID.
            /// For example, "Skipped abc" gives Failure with ID "abc".
            /// </summary>
            public static ReImportResult Parse(string result)
            {
                var parts = result.Split(' ');
                return new ReImportResult(parts[0].StartsWith("Skipped") ? ImportStatus.Failure : ImportStatus.Success, parts[1]);
            }
        }

        public event EventHandler<ImportEventArgs> ImportStarted;
        public event EventHandler<ImportEventArgs> ImportFinished;
        public event EventHandler<VizArchiveImporter.ImportProgressArgs> ImportProgress;
        public event EventHandler<TrioMacroCommandEventArgs> CommandExecutionRequested;

        private readonly VizArchiveImporter archiveImporter;

        public VizArchiveImporterModel(VizClient vizClient)
        {
            archiveImporter = new VizArchiveImporter(vizClient, 10);
        }

        /// <summary>
        /// Reads archives one after another, keyed by path. A repeated path makes Dictionary.Add
        /// throw. The "as" cast stores null if the importer returns something other than a
        /// List&lt;string&gt;.
        /// </summary>
        public async Task<Dictionary<string, List<string>>> FetchArchiveObjects(string[] filesToImport)
        {
            var objectLists = new Dictionary<string, List<string>>();
            foreach (var filePath in filesToImport)
            {
                var objects = await archiveImporter.GetObjectsFromArchive(filePath);
                objectLists.Add(filePath, objects as List<string>);
            }

            return objectLists;
        }

        /// <summary>
        /// Returns null when there are fewer than two archives or when no object name appears more
        /// than once; otherwise it returns a prompt listing the duplicates by kind.
        /// </summary>
        public string GetMessageOnPotentialConflictWithinArchives(Dictionary<string, List<string>> objectsDetail)
        {
            if (objectsDetail == null || objectsDetail.Count <= 1)
                return null;

            // Maps each object name to the archive file names that contain it. The Hashtable
            // indexer yields null for an unseen name, so ?? starts a fresh list. A name listed
            // twice in one archive also reaches a count of 2.
            var objectNameFromFileMap = new Hashtable();
            foreach (var fileWithObjects in objectsDetail)
            {
                foreach (var objectName in fileWithObjects.Value)
                {
                    List<string> relatedFiles = (List<string>)objectNameFromFileMap[objectName] ?? new List<string>();
                    relatedFiles.Add(System.IO.Path.GetFileName(fileWithObjects.Key));
                    objectNameFromFileMap[objectName] = relatedFiles;
                }
            }
            //get only the objects have duplicate (that exist across multiple archives)
            var duplicateObjects = objectNameFromFileMap
                .Cast<System.Collections.DictionaryEntry>()
                .Where(o => ((List<string>)o.Value).Count > 1)
                .ToDictionary(p => (string)p.Key, p => (List<string>)p.Value);
            if(duplicateObjects.Count <= 0)
                return null;

            // Groups duplicates by name prefix. "BASE_FONT*" does not start with "FONT*", so base
            // fonts and fonts never overlap.
            var duplicateScenes = duplicateObjects
                .Where(p => p.Key.StartsWith("SCENE*"))
                .ToDictionary(p => p.Key, p => p.Value);
            var duplicateFonts = duplicateObjects
                .Where(p => p.Key.StartsWith("FONT*"))
                .ToDictionary(p => p.Key, p => p.Value);
            var duplicateGeoms = duplicateObjects
                .Where(p => p.Key.StartsWith("GEOM*"))
                .ToDictionary(p => p.Key, p => p.Value);
            var duplicateBaseFonts = duplicateObjects
                .Where(p => p.Key.StartsWith("BASE_FONT*"))
                .ToDictionary(p => p.Key, p => p.Value);

            var message = new StringBuilder();
            message.Append("There are conflicting objects contained in archives: " + Environment.NewLine);
            AddDuplicateMessage(duplicateScenes, message, "Scene(s)");
            AddDuplicateMessage(duplicateFonts, message, "Font(s)");
            AddDuplicateMessage(duplicateGeoms, message, "Geom(s)");
            AddDuplicateMessage(duplicateBaseFonts, message, "Base Font(s)");

            message.Append(Environment.NewLine + "Do you want to continue?");
            return message.ToString();
        }

        /// <summary>
        /// Imports archives in dictionary order with one shared progress reporter and raises
        /// ImportFinished once at the end. Cancellation and VizException end the loop with a
        /// Warning or Failure notice naming the archive in progress. Any other exception propagates
        /// without a finish event.
        /// </summary>
        public async Task ImportAsync(Dictionary<string, List<string>> objectList, System.Threading.CancellationToken token)
        {
            var importingFileName = string.Empty;
            var totalObjectsToImport = objectList.Values.SelectMany(o => o).Count();
            var totalObjectsImporting = 0;
            try
            {
                // Progress<T> runs this callback on the synchronization context captured here. It
                // adds the current archive's count to the total already finished: with archives of
                // 3 and 5 objects, a report of 2 from the second becomes 5 of 8.
                var progress = new Progress<VizArchiveImporter.ImportProgressArgs>(args =>
                {
                    ImportProgress?.Invoke(this, new VizArchiveImporter.ImportProgressArgs
                    {
                        ImportedObjectCount = totalObjectsImporting + args.ImportedObjectCount,
                        TotalObjectCount = totalObjectsToImport
                    });
                    // The offset moves only when an archive reports itself complete, so later
                    // archives start counting after it.
                    if (args.TotalObjectCount == args.ImportedObjectCount)
                        totalObjectsImporting += args.TotalObjectCount;
                });

                foreach (var archiveWithDetail in objectList)
                {
                    var filePath = archiveWithDetail.Key;
                    importingFileName = Path.GetFileName(filePath);
                    ImportStarted?.Invoke(this,
                        new ImportEventArgs
                        {
                            Message = "Importing archive " + importingFileName,
                            Status = ImportStatus.Ongoing
                        });

                    await archiveImporter.ImportArchiveAsync(filePath, token, progress,
                        archiveWithDetail.Value);
                }

                ImportFinished?.Invoke(this, new ImportEventArgs
                {
                    Message = "Imported archive " + importingFileName,
                    Status = token.IsCancellationRequested ? ImportStatus.Warning : ImportStatus.Success
                });
            }
            catch (OperationCanceledException)
            {
                ImportFinished?.Invoke(this, new ImportEventArgs
                {
                    Message = "Aborted import of archive " + importingFileName,
                    Status = ImportStatus.Warning
                });
                AppLog.Error("User cancelled Viz Engine archive import for file " + importingFileName + ".");
            }
            catch (VizException)
            {
                ImportFinished?.Invoke(this, new ImportEventArgs
                {
                    Message = "Failed to import archive " + importingFileName,
                    Status = ImportStatus.Failure
                });
                AppLog.Error("Viz Engine archive import for file " + importingFileName + " failed.");
            }
        }

        /// <summary>
        /// Keys are scene paths and values are scene names, gathered from every alternative of
        /// every scene selector. A scene counts as affected when any imported object name contains
        /// its path as a substring, so "A/B" also matches "SCENE*A/B2". A path found again just
        /// rewrites the same key.
        /// </summary>
        public Dictionary<string, string> GetMasterTemplatesScenesAffectedByImport(Dictionary<string, List<string>> objectsList, List<PlaylistMasterTemplate> masterTemplates)
        {
            var affectedMasterTemplates = new Dictionary<string, string>();
            var allObjectsToImport = objectsList.Values.SelectMany(o => o).ToList();
            foreach (var template in masterTemplates)
            {
                foreach (var sceneInfo in template.SceneSelectors.SelectMany((ss) => ss.Alternatives).Select(alt => alt.SceneInfo).ToList())
                {
                    if (allObjectsToImport.Any(o => o.Contains(sceneInfo.ScenePath)))
                        affectedMasterTemplates[sceneInfo.ScenePath] = sceneInfo.Name;
                }
            };
            return affectedMasterTemplates;
        }

        /// <summary>
        /// Re-imports each candidate scene path one at a time. A VizException or a non-success
        /// reply marks that template failed and the loop goes on, while cancellation stops the
        /// remaining templates. Progress counts processed templates, and a single final
        /// ImportFinished reports Warning if cancelled, else Failure if any failed, else Success.
        /// </summary>
        public async Task ReImportAffectedMasterTemplatesAsync(Dictionary<string, string> reimportCandidateTemplates, System.Threading.CancellationToken token, List<PlaylistMasterTemplate> masterTemplates)
        {
            var totalObjectsToReImport = reimportCandidateTemplates.Count;
            var importingTemplateCount = 0;
            var templateName = string.Empty;
            var anyTemplateFailed = false;
            try
            {
                foreach (var template in reimportCandidateTemplates)
                {
                    // Shows only the last path segment of the scene name.
                    templateName = Path.GetFileName(template.Value);
                    ImportStarted?.Invoke(this, new ImportEventArgs() { Message = "Reimporting template " + templateName, Status = ImportStatus.Ongoing });
                    try
                    {
                        var importResult = await ExecuteImportOneCommandAsync(template.Key, token, false);
                        if(importResult.Status != ImportStatus.Success)
                        {
                            anyTemplateFailed = true;
                            AppLog.Error("Failed to re-import existing teample! Template ID: " + importResult.TemplateId);
                        }
                    }
                    catch (VizException)
                    {
                        ImportFinished?.Invoke(this, new ImportEventArgs() { Message = "Reimported template " + templateName, Status = ImportStatus.Failure });
                        anyTemplateFailed = true;
                        AppLog.Error("Template Import Failed for: " + Path.GetFileName(templateName));
                    }
                    importingTemplateCount++;
                    ImportProgress?.Invoke(this, new VizArchiveImporter.ImportProgressArgs
                    {
                        ImportedObjectCount = importingTemplateCount,
                        TotalObjectCount = totalObjectsToReImport,
                    });
                }
            }
            catch (OperationCanceledException)
            {
                AppLog.Error("User cancelled the Viz Engine Archive Import for template: " + Path.GetFileName(templateName));
            }
            ImportFinished?.Invoke(this, new ImportEventArgs() { Status = token.IsCancellationRequested ? ImportStatus.Warning : anyTemplateFailed ? ImportStatus.Failure : ImportStatus.Success});
        }

        /// <summary>
        /// Handlers run synchronously; ExecuteImportOneCommandAsync reads Result from these same
        /// args once they return.
        /// </summary>
        public void RequestCommandExecution(TrioMacroCommandEventArgs commandArgs)
        {
            CommandExecutionRequested?.Invoke(this, commandArgs);
        }

        #region helpers
        private static void AddDuplicateMessage(Dictionary<string, List<string>> duplicateObjects, StringBuilder message, string typeName)
        {
            // For example, scenes X and Y, each in a.via and b.via, give "2 Scene(s) available in
            // a.via, b.via" followed by a newline, since file names are deduplicated.
            if (duplicateObjects.Count <= 0) return;
            var duplicateSceneNames = string.Join(", ",
            duplicateObjects.Values.SelectMany(o => o).Distinct());

            message.Append(string.Format("{0} {1} available in {2} {3}", duplicateObjects.Count, typeName, duplicateSceneNames,
                Environment.NewLine));
        }

        private async Task<ReImportResult> ExecuteImportOneCommandAsync(string scenePath, System.Threading.CancellationToken token, bool initializeAfterImport)
        {
            // bool.ToString gives "True" or "False", so lowercasing sends "true" or "false".
            var initializeString = initializeAfterImport.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture);
            var importCommandArgs = new TrioMacroCommandEventArgs("show:import_one", "SCENE*" + scenePath, initializeString);
            // Checked before dispatch so that cancellation throws OperationCanceledException,
            // which the caller's outer catch handles.
            token.ThrowIfCancellationRequested();
            // The event is raised through the caller's synchronization context.
            // FromCurrentSynchronizationContext throws InvalidOperationException when the calling
            // thread has no context.
            await Task.Factory.StartNew(() => RequestCommandExecution(importCommandArgs),
                token, TaskCreationOptions.DenyChildAttach,
                TaskScheduler.FromCurrentSynchronizationContext());
            return ReImportResult.Parse(importCommandArgs.Result);
        }
        #endregion
    }
}
