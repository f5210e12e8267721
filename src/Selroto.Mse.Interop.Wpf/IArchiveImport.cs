/*
 * Declares the COM-visible contract for reading show content from three kinds of source and
 * bringing it into a show: an archive file, an XML file, or XML already held in memory as strings.
 * The query methods return what they find as strings. The Merge methods take a target interop page
 * list, element names and a numeric element offset. The Import methods instead take a show path
 * and one flag per content category. Init receives a host and a global settings path.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// The fixed Guid identifies this interface to COM, and InterfaceIsIUnknown makes clients bind
    /// by vtable slot, so member order and signatures must stay as they are for existing callers.
    /// </summary>
    [Guid("6DBB6173-B019-4A66-94C4-26116C467A64")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IArchiveImport
    {
        void Init(string host, string globalSettingsPath);

        bool IsContextEnabled(string archiveFilename);
        string ArchiveFileList(string archiveFilename);
        string GetFileAsStringFromArchive(string archiveFilename, string fileNameInArchive);
        string GetFileAsStringFromXmlFile(string xmlFilename, string fileNameInArchive);
        string GetShowPathFromArchive(string archiveFilename);
        string GetShowPathFromXmlFile(string xmlFilename);
        string GetShowPathFromXmlString(string xml);

        string GetParametersFromArchive(string archiveFilename);
        string GetParametersFromXmlFile(string xmlFilename);

        string GetPagesFromArchive(string archiveFilename);
        string GetTemplatesFromArchive(string archiveFilename);
        string GetPagesFromXmlFile(string xmlFilename);
        string GetPagesFromXmlString(string xmlString);
        string GetTemplatesFromXmlString(string xmlString);

        void MergeArchive(string archiveFileName, string showPath, IPageList interopPageList, string masterTemplateNames, String elementNames, int elementOffset, bool importViews, bool importMacros, bool importKeymap, bool importScripts, bool importVtwTemplates, bool importDatabases, bool importVariables, bool importPlaylists);
        void MergeXmlFile(String xmlFileName, String showPath, IPageList interopPageList, String elementNames, int elementOffset);
        /// <summary>
        /// Takes every show section as its own XML string, the same fourteen as ImportXmlString,
        /// plus the page list, master template names, element names and offset.
        /// </summary>
        void MergeXmlString(String showPath, String oldShowPath, IPageList interopPageList, String masterTemplateNames, String elementNames, int elementOffset, String masterTemplatesXml, String sceneSelectorsXml, String sceneInfosXml, String elementsXml, String environmentXml, String viewsXml, String macrosXml, String keymapXml, String scriptsXml, String vtwTemplatesXml, String databasesXml, String globalDatabasesXml, String variablesXml, String playlistsXml);

        void ImportArchive(string archiveFileName, string showPath, bool importMasterTemplates, bool importElements, bool importViews, bool importMacros, bool importKeymap, bool importScripts, bool importVtwTemplates, bool importDatabases, bool importVariables, bool importPlaylists);
        void ImportXmlFile(String xmlFileName, String showPath);
        void ImportXmlString(String showPath, String oldShowPath, String masterTemplatesXml, String sceneSelectorsXml, String sceneInfosXml, String elementsXml, String environmentXml, String viewsXml, String macrosXml, String keymapXml, String scriptsXml, String vtwTemplatesXml, String databasesXml, String globalDatabasesXml, String variablesXml, String playlistsXml);
    }
}
