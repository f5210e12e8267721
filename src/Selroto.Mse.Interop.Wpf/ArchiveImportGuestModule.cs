/*
 * Exposes archive import and merge operations to COM callers, reading show content from tar
 * archives, from standalone XML files, or from XML strings held in memory. Each public method
 * opens its source, hands it to ArchiveImporter, and returns or discards the result. Page and
 * template queries use static ArchiveImporter helpers, while merging and importing use the
 * instance that Init stores in the importer field. So Init must run before any Merge or Import
 * call. The string-based methods load the XML into an in-memory archive under fixed file names and
 * derive the items to import from which strings are non-empty, while the tar-based methods derive
 * them from boolean flags. Every public method writes any exception to the trace log and rethrows
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Selroto.Mse.Show.Archive;
using Selroto.Utilities.Logging;



namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// The fixed Guid gives the class a stable COM identity, so changing it breaks clients
    /// registered against the current value.
    /// </summary>
    [ComVisible(true)]
    [Guid("871C587E-A53C-4C9D-A50B-35D9AD7030AB")]
    public class ArchiveImportGuestModule : MseGuestModuleBase, IArchiveImport
    {
        #region Fields

        /// <summary>
        /// Assigned only by Init and read by the Merge and Import methods, which throw a
        /// NullReferenceException if Init has not completed first.
        /// </summary>
        private ArchiveImporter importer;

        #endregion

        #region COM interface methods

        public void Init(string host, string globalSettingsPath)
        {
            try
            {
                // If SetMseHost or the ArchiveImporter constructor throws, the assignment below
                // does not happen and importer keeps its previous value, which is null on a first
                // call.
                SetMseHost(host);
                importer = new ArchiveImporter(Mse, globalSettingsPath);
            }
            catch (Exception e)
            {
                // The error is traced and then rethrown with a bare throw, which keeps the
                // original stack trace and still reports the failure to the caller; every public
                // method below repeats this pattern.
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public bool IsContextEnabled(string archiveFilename)
        {
            try
            {
                // A new tar handle is opened for each query and disposed by the using block before
                // the result is returned, so no file stays open between calls.
                using (var archive = new ArchiveAccessTarFile(archiveFilename))
                    return archive.IsContextEnabled();
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string ArchiveFileList(string archiveFilename)
        {
            try
            {
                // The archive's entry names are joined with commas. For example, entries a.xml and
                // b.xml give "a.xml,b.xml", and an archive with no entries gives an empty string.
                using (var archive = new ArchiveAccessTarFile(archiveFilename))
                    return string.Join(",", archive.GetArchiveFileList());
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetFileAsStringFromArchive(string archiveFilename, string fileNameInArchive)
        {
            try
            {
                using (var archive = new ArchiveAccessTarFile(archiveFilename))
                    return archive.GetArchiveFileAsString(fileNameInArchive);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetFileAsStringFromXmlFile(string xmlFilename, string fileNameInArchive)
        {
            try
            {
                // Same lookup as the tar version above, but the source is a single XML file opened
                // through ArchiveAccessXmlFile.
                using (var archive = new ArchiveAccessXmlFile(xmlFilename))
                    return archive.GetArchiveFileAsString(fileNameInArchive);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetShowPathFromArchive(string archiveFilename)
        {
            try
            {
                using (var archive = new ArchiveAccessTarFile(archiveFilename))
                    return archive.ShowPath;
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetShowPathFromXmlFile(string xmlFilename)
        {
            try
            {
                using (var archive = new ArchiveAccessXmlFile(xmlFilename))
                    return archive.ShowPath;
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetShowPathFromXmlString(string xml)
        {
            try
            {
                // Works directly on the string through a static call, so no archive object is
                // created and there is nothing to dispose.
                return ArchiveAccessString.ExtractShowPath(xml);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetParametersFromArchive(string archiveFilename)
        {
            try
            {
                using (var archive = new ArchiveAccessTarFile(archiveFilename))
                    return archive.GetParameters();
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetParametersFromXmlFile(string xmlFilename)
        {
            try
            {
                using (var archive = new ArchiveAccessXmlFile(xmlFilename))
                    return archive.GetParameters();
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetPagesFromArchive(string archiveFilename)
        {
            try
            {
                // Uses the static ArchiveImporter helper rather than the importer field, so this
                // query works even if Init has never been called.
                using (var archive = new ArchiveAccessTarFile(archiveFilename))
                    return ArchiveImporter.GetPagesFromArchive(archive);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetTemplatesFromArchive(string archiveFilename)
        {
            try
            {
                using (var archive = new ArchiveAccessTarFile(archiveFilename))
                    return ArchiveImporter.GetTemplatesFromArchive(archive);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetPagesFromXmlFile(string xmlFilename)
        {
            try
            {
                using (var archive = new ArchiveAccessXmlFile(xmlFilename))
                    return ArchiveImporter.GetPagesFromArchive(archive);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetPagesFromXmlString(string xmlString)
        {
            try
            {
                // Null or empty input short-circuits to a fixed "<entry/>" result without building
                // an archive or calling the importer.
                if (string.IsNullOrEmpty(xmlString))
                    return "<entry/>";
                // Stores the caller's XML under the "elements.xml" name, so the shared page helper
                // reads it as if it were an archive's elements file.
                ArchiveAccess archive = new ArchiveAccessString
                                            {
                                                Items =
                                                    {
                                                        ["elements.xml"] = xmlString
                                                    }
                                            };
                return ArchiveImporter.GetPagesFromArchive(archive);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string GetTemplatesFromXmlString(string xmlString)
        {
            try
            {
                if (string.IsNullOrEmpty(xmlString))
                    return "<entry/>";
                // Same wrapping as the pages variant, but the string goes under
                // "mastertemplates.xml" for the template helper.
                ArchiveAccess archive = new ArchiveAccessString
                                        {
                                            Items =
                                                {
                                                    ["mastertemplates.xml"] = xmlString
                                                }
                                        };
                return ArchiveImporter.GetTemplatesFromArchive(archive);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void MergeArchive(string archiveFileName, string showPath, IPageList interopPageList,
            string masterTemplateNames, string elementNames, int elementOffset, bool importViews, bool importMacros, 
            bool importKeymap, bool importScripts, bool importVtwTemplates, bool importDatabases, bool importVariables,
            bool importPlaylists)
        {
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                // Master templates and elements are passed as false here because a merge selects
                // them by name through the two lists built below rather than through flags.
                ImportItems[] itemsToImport = MakeImportItemsArray(false, false, importViews, importMacros, importKeymap,
                    importScripts, importVtwTemplates, importDatabases, importVariables, importPlaylists);
                // A null names string yields a null list, which is passed through to the importer
                // unchanged.
                List<string> masterTemplatesToUpdate = CommaSeparatedToList(masterTemplateNames);
                List<string> elementsToImport = CommaSeparatedToList(elementNames);
                // The interop page list must be a PageListInterop. Any other implementation raises
                // InvalidCastException, and a null argument raises NullReferenceException on the
                // PageList access; both are traced and rethrown below.
                Show.PageList pageList = ((PageListInterop) interopPageList).PageList;
                // The tar file is disposed as soon as the merge returns, before the timing is
                // logged.
                using (var archive = new ArchiveAccessTarFile(archiveFileName))
                    importer.MergeArchive(archive, showPath, pageList, masterTemplatesToUpdate, elementsToImport,
                        elementOffset, itemsToImport);
                // Reached only when the merge succeeds. The elapsed time includes opening and
                // closing the archive as well as the merge itself.
                AppLog.Debug("Merging archive used {0} milliseconds", watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void MergeXmlFile(string xmlFileName, string showPath, IPageList interopPageList, 
            string elementNames, int elementOffset)
        {
            try
            {
                var watch = Stopwatch.StartNew();
                Show.PageList pageList = ((PageListInterop)interopPageList).PageList;
                List<string> elementsToImport = CommaSeparatedToList(elementNames);
                // Unlike the tar merge, no master template names are passed. The item array has
                // one element holding ImportItems' default value instead of flag-derived items.
                using (var archive = new ArchiveAccessXmlFile(xmlFileName))
                    importer.MergeArchive(archive, showPath, pageList, null,
                        elementsToImport, elementOffset, new ImportItems[1]);
                AppLog.Debug("Merging XML file used {0} milliseconds", watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void MergeXmlString(string showPath, string oldShowPath, IPageList interopPageList, 
            string masterTemplateNames, string elementNames, int elementOffset,
            string masterTemplatesXml, string sceneSelectorsXml, string sceneInfosXml, string elementsXml,
            string environmentXml, string viewsXml, string macrosXml, string keymapXml, string scriptsXml,
            string vtwTemplatesXml, string databasesXml, string globalDatabasesXml, string variablesXml, string playlistsXml)
        {
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                // The in-memory archive reports oldShowPath as its show path, while showPath is
                // passed separately to the importer as the target.
                var archive = new ArchiveAccessString
                {
                    ShowPath = oldShowPath
                };
                List<string> masterTemplatesToUpdate = CommaSeparatedToList(masterTemplateNames);
                List<string> elementsToImport = CommaSeparatedToList(elementNames);
                Show.PageList pageList = ((PageListInterop)interopPageList).PageList;
                // Here the items to import come from which XML strings are non-empty, not from
                // flags. For example, passing only elementsXml and viewsXml gives [Elements,
                // Views].
                ImportItems[] itemsToImport = FillArchiveAccessString(archive,
                    masterTemplatesXml, sceneSelectorsXml, sceneInfosXml, elementsXml,
                    environmentXml, viewsXml, macrosXml, keymapXml, scriptsXml,
                    vtwTemplatesXml, databasesXml, globalDatabasesXml, variablesXml, playlistsXml);
                // The string archive is not wrapped in a using block; it lives only in memory for
                // this call.
                importer.MergeArchive(archive, showPath, pageList, masterTemplatesToUpdate, 
                    elementsToImport, elementOffset, itemsToImport);
                AppLog.Debug("Merging XML string used {0} milliseconds", watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }
        
        public void ImportArchive(string archiveFileName, string showPath, bool importMasterTemplates, bool importElements, 
            bool importViews, bool importMacros, bool importKeymap, bool importScripts, bool importVtwTemplates, bool importDatabases,
            bool importVariables, bool importPlaylists)
        {
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                // The flags map to items in a fixed order. For example, importViews and
                // importScripts set to true give [Views, Scripts]; all flags false give an empty
                // array.
                ImportItems[] itemsToImport = MakeImportItemsArray(importMasterTemplates, importElements,
                    importViews, importMacros, importKeymap, importScripts, importVtwTemplates, importDatabases, importVariables, importPlaylists);
                using (var archive = new ArchiveAccessTarFile(archiveFileName))
                    importer.ImportArchive(archive, showPath, itemsToImport);
                AppLog.Debug("Importing archive used {0} milliseconds", watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void ImportXmlFile(string xmlFileName, string showPath)
        {
            try
            {
                var watch = Stopwatch.StartNew();
                // Passes the same one-element default-valued item array as MergeXmlFile, rather
                // than a flag-derived list.
                using (var archive = new ArchiveAccessXmlFile(xmlFileName))
                    importer.ImportArchive(archive, showPath, new ImportItems[1]);
                AppLog.Debug("Importing XML file used {0} milliseconds", watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void ImportXmlString(string showPath, string oldShowPath, string masterTemplatesXml, string sceneSelectorsXml,
            string sceneInfosXml, string elementsXml, string environmentXml, string viewsXml, string macrosXml, string keymapXml, string scriptsXml,
            string vtwTemplatesXml, string databasesXml, string globalDatabasesXml, string variablesXml, string playlistsXml)
        {
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                var archive = new ArchiveAccessString
                {
                    ShowPath = oldShowPath
                };
                // Builds the same archive contents and item list as MergeXmlString. The only
                // differences are that there are no page list or name filters, and the importer's
                // ImportArchive is called instead of MergeArchive.
                ImportItems[] itemsToImport = FillArchiveAccessString(archive, masterTemplatesXml,
                    sceneSelectorsXml, sceneInfosXml, elementsXml, environmentXml, viewsXml,
                    macrosXml, keymapXml, scriptsXml, vtwTemplatesXml, databasesXml, globalDatabasesXml,
                    variablesXml, playlistsXml);
                importer.ImportArchive(archive, showPath, itemsToImport);
                AppLog.Debug("Importing XML string used {0} milliseconds", watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Stores each non-empty XML string in the archive under its fixed file name and appends
        /// the matching ImportItems value in call order. The returned array therefore both
        /// describes what was stored and lists what the importer should process.
        /// </summary>
        private static ImportItems[] FillArchiveAccessString(ArchiveAccessString archive,
            string masterTemplatesXml, string sceneSelectorsXml, string sceneInfosXml, 
            string elementsXml, string environmentXml, string viewsXml, string macrosXml, string keymapXml, 
            string scriptsXml, string vtwTemplatesXml, string databasesXml, string globalDatabasesXml,
            string variablesXml, string playlistsXml)
        {
            var itemsToImport = new List<ImportItems>();
            // Scene selectors and scene infos are stored only when master templates XML is given.
            // They are stored even if they themselves are null or empty, and they add no item of
            // their own.
            if (!string.IsNullOrEmpty(masterTemplatesXml))
            {
                AddItemToArchiveAccessString(archive, masterTemplatesXml, "mastertemplates.xml",
                    ImportItems.MasterTemplates, itemsToImport);
                archive.Items["sceneselectors.xml"] = sceneSelectorsXml;
                archive.Items["sceneinfos.xml"] = sceneInfosXml;
            }
            // Elements are stored independently of master templates, so an elements-only string
            // still yields [Elements].
            AddItemToArchiveAccessString(archive, elementsXml, "elements.xml", ImportItems.Elements, itemsToImport);
            // Environment XML is placed in the archive when present but adds nothing to the item
            // list.
            if (!string.IsNullOrEmpty(environmentXml))
                archive.Items["environment.xml"] = environmentXml;
            AddItemToArchiveAccessString(archive, viewsXml, "views.xml", ImportItems.Views, itemsToImport);
            AddItemToArchiveAccessString(archive, macrosXml, "macros.xml", ImportItems.Macros, itemsToImport);
            AddItemToArchiveAccessString(archive, keymapXml, "keymap.xml", ImportItems.Keymap, itemsToImport);
            AddItemToArchiveAccessString(archive, scriptsXml, "scripts.xml", ImportItems.Scripts, itemsToImport);
            AddItemToArchiveAccessString(archive, vtwTemplatesXml, "vtw_templates.xml",
                ImportItems.VtwTemplates, itemsToImport);
            AddItemToArchiveAccessString(archive, databasesXml, "databases.xml",
                ImportItems.Databases, itemsToImport);
            // Global databases map to Databases as well, so supplying both database strings
            // puts Databases in the list twice.
            AddItemToArchiveAccessString(archive, globalDatabasesXml, "global_databases.xml",
                ImportItems.Databases, itemsToImport);
            AddItemToArchiveAccessString(archive, variablesXml, "variables.xml", 
                ImportItems.Variables, itemsToImport);
            AddItemToArchiveAccessString(archive, playlistsXml, "playlists.xml", 
                ImportItems.Playlists, itemsToImport);
            // With masterTemplatesXml, databasesXml and playlistsXml set, the result is
            // [MasterTemplates, Databases, Playlists], and the archive holds five entries,
            // counting the two scene files.
            return itemsToImport.ToArray();
        }

        /// <summary>
        /// Both the archive entry and the list entry are skipped together for null or empty XML, so
        /// the returned item list always matches what was stored through this helper.
        /// </summary>
        private static void AddItemToArchiveAccessString(ArchiveAccessString archive,
            string xml, string fileNameInArchive, ImportItems importItem, ICollection<ImportItems> importItemsList)
        {
            if (string.IsNullOrEmpty(xml))
                return;
            archive.Items[fileNameInArchive] = xml;
            importItemsList.Add(importItem);
        }

        /// <summary>
        /// Each flag adds at most one item, in the fixed order checked below, regardless of the
        /// order the caller thinks of them in.
        /// </summary>
        private static ImportItems[] MakeImportItemsArray(bool importMasterTemplates, bool importElements,
            bool importViews, bool importMacros, bool importKeymap, bool importScripts, bool importVtwTemplates,
            bool importDatabases, bool importVariables, bool importPlaylists)
        {
            var list = new List<ImportItems>();
            if (importMasterTemplates)
                list.Add(ImportItems.MasterTemplates);
            if (importElements)
                list.Add(ImportItems.Elements);
            if (importViews)
                list.Add(ImportItems.Views);
            if (importMacros)
                list.Add(ImportItems.Macros);
            if (importKeymap)
                list.Add(ImportItems.Keymap);
            if (importScripts)
                list.Add(ImportItems.Scripts);
            if (importVtwTemplates)
                list.Add(ImportItems.VtwTemplates);
            if (importDatabases)
                list.Add(ImportItems.Databases);
            if (importVariables)
                list.Add(ImportItems.Variables);
            if (importPlaylists)
                list.Add(ImportItems.Playlists);
            return list.ToArray();
        }

        /// <summary>
        /// A null input returns null instead of an empty list. An empty string gives a list holding
        /// one empty string, and items are not trimmed, so "a, b" gives "a" and " b".
        /// </summary>
        private static List<string> CommaSeparatedToList(string elementNames)
        {
            return elementNames?.Split(',').ToList();
        }
        #endregion
    }
}
