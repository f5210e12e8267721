using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Show.Archive
{
    /// <summary>
    /// Imports archive parts into a show on the host through the MseConnection. The three
    /// collections hold state between the chained cleanup callbacks, each of which clears or fills
    /// them in turn, so overlapping cleanups on one instance would share them.
    /// </summary>
    public class ArchiveImporter
    {
        private readonly MseConnection mse;
        private readonly string globalSettingsPath;

        private readonly ICollection<string> sceneSelectorsCurrentlyUsed = new Collection<string>();
        private readonly ICollection<string> sceneInfosCurrentlyUsed = new Collection<string>();
        private readonly ICollection<string> redundantPaths = new Collection<string>();

        public ArchiveImporter(MseConnection mse, string globalSettingsPath)
        {
            this.mse = mse;
            // Normalised so that "databases/" can be appended directly when global databases are
            // merged.
            this.globalSettingsPath = EnsureTrailingSlash(globalSettingsPath);
        }

        /// <summary>
        /// Gets a XML string of all pages defined in the 'elements' node
        /// in an archive's 'elements.xml' document.
        /// Default implementation of <see cref="IArchive.GetPages"/>. 
        /// </summary>
        /// <param name="archive">The archive being queried.</param>
        public static string GetPagesFromArchive(ArchiveAccess archive)
        {
            // Returns "<entry/>" when the archive has no elements.xml or the elements path is not
            // found.
            return GetElementsFromParser(archive.GetParserForFile("elements.xml"), archive.ElementsPath);
        }

        /// <summary>
        /// Gets a XML string of all pages defined in the 'mastertemplates' node
        /// in an archive's 'mastertemplates.xml' document.
        /// Default implementation of <see cref="IArchive.GetTemplates"/>. 
        /// </summary>
        /// <param name="archive">The archive being queried.</param>
        public static string GetTemplatesFromArchive(ArchiveAccess archive)
        {
            return GetElementsFromParser(archive.GetParserForFile("mastertemplates.xml"), "mastertemplates");
        }

        /// <summary>
        /// Merges selected master templates and elements from an archive into a show,
        /// and imports the other selected parts of the archive.
        /// </summary>
        /// <param name="archive">The archive being imported.</param>
        /// <param name="showPath">The path of the show in the host.</param>
        /// <param name="pageList">Data structure for locating existing pages.</param>
        /// <param name="masterTemplateNames">The names of the master templates that will be merged.</param>
        /// <param name="elementNames">The names of the elements that will be merged.</param>
        /// <param name="elementOffset">Amount to offset the elements by.</param>
        /// <param name="importItems">The other parts of the archive to import.</param>
        public void MergeArchive(ArchiveAccess archive, string showPath, PageList pageList, ICollection<string> masterTemplateNames, ICollection<string> elementNames, int elementOffset = 0, params ImportItems[] importItems)
        {
            // Needs a trailing slash because file names are appended directly, and because it
            // replaces the archive's show path, which also ends in "/".
            showPath = EnsureTrailingSlash(showPath);

            // A null or empty name collection skips this merge.
            if (masterTemplateNames != null && masterTemplateNames.Count > 0)
            {
                MergeMasterTemplatesSceneSelectorsInfosFromArchive(archive, showPath, masterTemplateNames);
            }

            if (elementNames != null && elementNames.Count > 0)
            {
                MergeElementsFromArchive(archive, showPath, pageList, elementNames, elementOffset);
            }

            if (importItems.Contains(ImportItems.Databases))
            {
                MergeDatabasesFromArchive(archive, showPath);
            }

            // Playlists get the archive's show path rewritten to this show's path. Environment is
            // imported whatever importItems holds. A file missing from the archive is skipped
            // without error.
            ImportFileFromArchive(importItems.Contains(ImportItems.Playlists), archive, "playlists.xml", showPath + "playlists", archive.ShowPath, showPath);
            ImportFileFromArchive(true, archive, "environment.xml", showPath + "environment");
            ImportFileFromArchive(importItems.Contains(ImportItems.Views), archive, "views.xml", showPath + "views");
            ImportFileFromArchive(importItems.Contains(ImportItems.Macros), archive, "macros.xml", showPath + "macros");
            ImportFileFromArchive(importItems.Contains(ImportItems.Keymap), archive, "keymap.xml", showPath + "keymap");
            ImportFileFromArchive(importItems.Contains(ImportItems.Scripts), archive, "scripts.xml", showPath + "scripts");
            ImportFileFromArchive(importItems.Contains(ImportItems.VtwTemplates), archive, "vtw_templates.xml", showPath + "templates");
            ImportFileFromArchive(importItems.Contains(ImportItems.Variables), archive, "variables.xml", showPath + "variables");
        }

        /// <summary>
        /// Imports the selected parts of an archive into a show, replacing what is there.
        /// </summary>
        /// <param name="archive">The archive being imported.</param>
        /// <param name="showPath">The path of the show in the host.</param>
        /// <param name="importItems">The parts of the archive to import.</param>
        public void ImportArchive(ArchiveAccess archive, string showPath, params ImportItems[] importItems)
        {
            showPath = EnsureTrailingSlash(showPath);

            // Databases are merged here even in a full import, not replaced wholesale.
            if (importItems.Contains(ImportItems.Databases))
            {
                MergeDatabasesFromArchive(archive, showPath);
            }

            bool importElements = importItems.Contains(ImportItems.Elements);
            bool importMasterTemplates = importItems.Contains(ImportItems.MasterTemplates);

            // Each of these replaces the whole node in the show, with the archive's show path
            // rewritten to showPath.
            ImportFileFromArchive(importElements, archive, "elements.xml", showPath + "elements", archive.ShowPath, showPath);
            ImportFileFromArchive(importMasterTemplates, archive, "sceneinfos.xml", showPath + "sceneinfos", archive.ShowPath, showPath);
            ImportFileFromArchive(importMasterTemplates, archive, "sceneselectors.xml", showPath + "sceneselectors", archive.ShowPath, showPath);
            ImportFileFromArchive(importMasterTemplates, archive, "mastertemplates.xml", showPath + "mastertemplates", archive.ShowPath, showPath);
            ImportFileFromArchive(importItems.Contains(ImportItems.Playlists), archive, "playlists.xml", showPath + "playlists", archive.ShowPath, showPath);
            ImportFileFromArchive(true, archive, "environment.xml", showPath + "environment");
            ImportFileFromArchive(importItems.Contains(ImportItems.Views), archive, "views.xml", showPath + "views");
            ImportFileFromArchive(importItems.Contains(ImportItems.Macros), archive, "macros.xml", showPath + "macros");
            ImportFileFromArchive(importItems.Contains(ImportItems.Keymap), archive, "keymap.xml", showPath + "keymap");
            ImportFileFromArchive(importItems.Contains(ImportItems.Scripts), archive, "scripts.xml", showPath + "scripts");
            ImportFileFromArchive(importItems.Contains(ImportItems.VtwTemplates), archive, "vtw_templates.xml", showPath + "templates");
            ImportFileFromArchive(importItems.Contains(ImportItems.Variables), archive, "variables.xml", showPath + "variables");

            // Runs after elements.xml has been replaced, so it works on the imported pages.
            if (importElements)
            {
                CleanupLegacyPages(GetAllPagePathsFromArchive(archive, showPath));
            }
        }

        private static string EnsureTrailingSlash(string str)
        {
            // Example: "/show" gives "/show/", and "/show/" is unchanged. A null string throws.
            return str.EndsWith("/") ? str : str + "/";
        }

        private static string GetElementsFromParser(VdomParser parser, string collectionPath)
        {
            if (parser == null || !parser.GotoPath(collectionPath))
            {
                return "<entry/>";
            }
            return GenerateStrippedXml(parser);
        }

        private static string GenerateStrippedXml(VdomParser parser)
        {
            var topEntry = new XElement("entry");
            AddElements(parser, topEntry);
            return topEntry.ToString();
        }

        /// <summary>
        /// Walks the siblings at the current level. Groups nest recursively and keep their name and
        /// description. Any other node keeps only its tag and name, e.g. &lt;entry&gt;&lt;group
        /// name="G" description="d"&gt;&lt;element name="1"/&gt;&lt;/group&gt;&lt;/entry&gt;.
        /// </summary>
        private static void AddElements(VdomParser parser, XElement topEntry)
        {
            for (bool result = parser.GetChild(); result; result = parser.NextSibling())
            {
                if ("group".Equals(parser.NodeTag))
                {
                    var groupElement = new XElement("group",
                        new XAttribute("name", parser.NodeName),
                        new XAttribute("description", parser.GetAttributeValue("description"))
                    );
                    topEntry.Add(groupElement);
                    AddElements(parser, groupElement);
                }
                else
                {
                    topEntry.Add(new XElement(parser.NodeTag, new XAttribute("name", parser.NodeName)));
                }
            }
        }

        /// <summary>
        /// With equal lengths the input array is changed in place and returned. Otherwise a new
        /// array is returned. Callers must not expect the input to stay unchanged.
        /// </summary>
        public static byte[] Replace(byte[] array, byte[] find, byte[] replaceWith)
        {
            if (find.Length == replaceWith.Length)
            {
                ReplaceSameLength(array, find, replaceWith);
                return array;
            }
            return ReplaceDifferentLength(array, find, replaceWith);
        }

        /// <summary>
        /// Lengths differ, so this decodes the whole buffer as UTF-8, replaces every occurrence and
        /// encodes the result again.
        /// </summary>
        private static byte[] ReplaceDifferentLength(byte[] array, byte[] find, byte[] replaceWith)
        {
            string paddedPathToArchiveContentIn = System.Text.Encoding.UTF8.GetString(array);
            string pathToArchiveContent = System.Text.Encoding.UTF8.GetString(find);
            string padded = System.Text.Encoding.UTF8.GetString(replaceWith);
            return System.Text.Encoding.UTF8.GetBytes(paddedPathToArchiveContentIn.Replace(pathToArchiveContent, padded));
        }

        /// <summary>
        /// Overwrites each match in place. Because the lengths match, the buffer size never
        /// changes.
        /// </summary>
        private static void ReplaceSameLength(byte[] array, byte[] find, byte[] replaceWith)
        {
            for (int i = 0; i < array.Length - find.Length; i++)
            {
                if (array[i] == find[0])
                {
                    bool found = true;
                    for (int j = 1; j < find.Length; j++)
                    {
                        if (array[i + j] != find[j])
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                    {
                        for (int j = 0; j < replaceWith.Length; j++)
                        {
                            array[i + j] = replaceWith[j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges the master templates, scene selectors and scene infos from a bundle to a show.
        /// The children of nodes in arrays on the path root/id[cc1.sg1]/mastertemplates/<paramref name="masterTemplateNames"/> will be merged.
        /// This will also copy parents of the master templates according to the ref nodes in them.
        /// The parents will be added to the arrays at root/id[cc1.sg1]/sceneselectors.
        /// </summary>
        /// <param name="archive">The bundle archive being imported.</param>
        /// <param name="showPath">The elements with path 'paths.MasterTemplates' will be added to this path.</param>
        /// <param name="masterTemplateNames">The names of the master templates that will be copied.</param>
        private void MergeMasterTemplatesSceneSelectorsInfosFromArchive(ArchiveAccess archive, string showPath, ICollection<string> masterTemplateNames)
        {
            var showPathBytes = Encoding.UTF8.GetBytes(showPath);
            var archiveShowPathBytes = Encoding.UTF8.GetBytes(archive.ShowPath);

            // The files are checked one at a time. A missing sceneselectors.xml or sceneinfos.xml
            // throws only after the earlier items have already been written to the host.
            if (!archive.HasFile("mastertemplates.xml"))
            {
                throw new NotFoundException("File not found in archive: mastertemplates.xml");
            }

            // First step of a reference chain. Refs under "layers" in the chosen master templates
            // name the scene selectors to merge. Refs under "one_of" in those selectors then name
            // the scene infos.
            ICollection<string> currentlyUsedSceneSelectors = MergeItemsFromParser(
                showPath + "mastertemplates/",
                showPathBytes, archiveShowPathBytes,
                "layers", //refCollectionNodeName
                "sceneselectors", //refTargetName
                masterTemplateNames, // includeNames
                archive.GetParserForFile("mastertemplates.xml") //parser
            );

            if (!archive.HasFile("sceneselectors.xml"))
            {
                throw new NotFoundException("File not found in archive: sceneselectors.xml");
            }

            ICollection<string> currentlyUsedSceneInfos = MergeItemsFromParser(
                showPath + "sceneselectors/",
                showPathBytes, archiveShowPathBytes,
                "one_of", //refCollectionNodeName
                "sceneinfos", //refTargetName
                currentlyUsedSceneSelectors, // includeNames
                archive.GetParserForFile("sceneselectors.xml") //parser
            );

            if (!archive.HasFile("sceneinfos.xml"))
            {
                throw new NotFoundException("File not found in archive: sceneinfos.xml");
            }

            // Scene infos are the end of the chain, so no refs are collected.
            MergeItemsFromParser(
                showPath + "sceneinfos/",
                showPathBytes, archiveShowPathBytes,
                null, //refCollectionNodeName
                null, //refTargetName
                currentlyUsedSceneInfos, // includeNames
                archive.GetParserForFile("sceneinfos.xml") //parser
            );

            // Starts the callback chain that removes scene selectors and scene infos no longer
            // referenced by the show's master templates.
            CleanupSceneSelectorsAndInfos(showPath);
        }

        /// <summary>
        /// Merges the elements from a bundle, to a show.
        /// </summary>
        /// <param name="archive">The bundle archive being imported.</param>
        /// <param name="showPath">The elements with path '/elements' in the archive will be added at this path in the show.</param>
        /// <param name="pageList">Data structure for locating existing pages.</param>
        /// <param name="elementNames">Names of elements to be included.</param>
        /// <param name="offset">Amount to offset the elements by. Useful when 'appending' or 'inserting' pages.</param>
        private void MergeElementsFromArchive(ArchiveAccess archive, string showPath, PageList pageList, ICollection<string> elementNames, int offset)
        {
            var showPathBytes = Encoding.UTF8.GetBytes(showPath);
            // Given a trailing slash so the rewrite matches showPath, which also ends in "/".
            var archiveShowPathBytes = Encoding.UTF8.GetBytes(EnsureTrailingSlash(archive.ShowPath));
            var elementsParser = archive.GetParserForFile("elements.xml");
            // Places the parser at the elements collection so that the recursion starts at its
            // children.
            elementsParser.GotoPath(archive.ElementsPath);
            MergeElementsRecursively(showPath + "elements/", showPathBytes, archiveShowPathBytes, pageList, offset, elementNames, elementsParser);

            // Only pages whose last path segment is one of elementNames, e.g.
            // "/show/elements/G/12" for the name "12".
            CleanupLegacyPages(GetAllPagePathsFromArchive(archive, showPath)
                .Where(path => elementNames.Any(name => path.EndsWith("/" + name))));
        }

        /// <summary>
        /// Adds all 'ref' elements in all children of a node to a collection.
        /// </summary>
        /// <param name="parser">The xml parser.</param>
        /// <param name="basePath">The path of all ref nodes will be made relative to this path.</param>
        /// <param name="childNodeName">The node to parse the children of.</param>
        /// <param name="refNames">The collection the ref nodes are added to.</param>
        private void AddRefNames(VdomParser parser, string basePath, string childNodeName, ICollection<string> refNames)
        {
            // Records the depth so the parser can be brought back to this level afterwards,
            // letting the caller's NextSibling loop continue.
            int depthBefore = parser.Depth;
            parser.GotoPath(childNodeName);
            for (bool result = parser.GetChild(); result; result = parser.NextSibling())
            {
                if (parser.NodeTag == "ref")
                {
                    string refPath = parser.ChildText;
                    // The prefix is cut by length only and is not compared. Example: basePath
                    // "/show/sceneselectors/" and ref "/show/sceneselectors/Lower" give "Lower".
                    // Ref text shorter than basePath makes String.Remove throw.
                    refPath = refPath.Remove(0, basePath.Length);
                    // Duplicate refs are kept only once.
                    if (!refNames.Contains(refPath))
                    {
                        refNames.Add(refPath);
                    }
                }
            }
            while (parser.NextElement(depthBefore)) { }
        }

        /// <summary>
        /// Merges child elements of a XML document at a specified datapath, from an archive to a specified location in a show.
        /// </summary>
        /// <param name="destinationPath">Where the nodes are placed in the show.</param>
        /// <param name="showPath">Bytes of the path to the show, used by Replace method.</param>
        /// <param name="archiveShowPath">Bytes of the path to the show stored in the bundle, used by Replace method.</param>
        /// <param name="refCollectionNodeName">Used for finding all new nodes that should be created. Copies all ref targets from child nodes at this node name.</param>
        /// <param name="refTargetName">Used for relative parts of Paths in ref nodes.</param>
        /// <param name="includeNames">The names of the children of the node being parsed that will be replaced or added.</param>
        /// <param name="parser">The xml parser that should start at a node whose children should be parsed.</param>
        private ICollection<string> MergeItemsFromParser(
            string destinationPath, byte[] showPath, byte[] archiveShowPath,
            string refCollectionNodeName, string refTargetName,
            ICollection<string> includeNames, VdomParser parser)
        {
            var refNames = new Collection<string>();
            // Refs inside the archive still carry the archive's show path. Example: "/old/" and
            // "sceneselectors" give "/old/sceneselectors/".
            var refTargetNameWithSlash = Encoding.UTF8.GetString(archiveShowPath) + refTargetName + "/";

            // The first GetChild enters the file root, and the loop then walks that root's
            // children.
            parser.GetChild();

            for (bool result = parser.GetChild(); result; result = parser.NextSibling())
            {
                var nodeName = parser.NodeName;
                if (!includeNames.Contains(nodeName))
                {
                    continue;
                }

                var nodeDestinationPath = destinationPath + nodeName;

                // get XML text
                var updatedBytes = parser.GetOuterXmlAsBytes();

                if (!string.IsNullOrEmpty(refCollectionNodeName))
                {
                    // The names collected here become includeNames for the next level of the
                    // chain.
                    AddRefNames(parser, refTargetNameWithSlash, refCollectionNodeName, refNames);
                }

                // Replaces the whole node at its destination, with the archive's show path
                // rewritten.
                ReplaceInVdom(nodeDestinationPath, Replace(updatedBytes, archiveShowPath, showPath));
            }
            return refNames;
        }

        private void MergeElementsRecursively(string destinationPath, byte[] showPath, byte[] archiveShowPath, PageList pageList, int offset, ICollection<string> includeNames, VdomParser parser)
        {
            for (bool result = parser.GetChild(); result; result = parser.NextSibling())
            {
                // Eval if the current element should be added or replaced.
                string itemName = parser.NodeName;
                // The filter applies at every level, so a group must itself be named for any of
                // its children to be reached.
                if (!includeNames.Contains(itemName)) continue;

                if (parser.NodeTag == "group")
                {
                    MergeGroup(destinationPath, showPath, archiveShowPath, pageList, offset, includeNames, parser, itemName);
                }
                else
                {
                    ReplaceElement(destinationPath, showPath, archiveShowPath, pageList, offset, parser, itemName);
                }
            }
        }

        private void MergeGroup(string destinationPath, byte[] showPath, byte[] archiveShowPath, PageList pageList, int offset,
            ICollection<string> includeNames, VdomParser parser, string itemName)
        {
            // Defaults to a path under the destination. A group that pageList finds by name is
            // reused at its current path, which may be elsewhere.
            var groupPath = destinationPath + itemName;

            if (pageList != null)
            {
                PlaylistEntry group;
                if (pageList.Groups.TryGetValue(itemName, out group))
                {
                    groupPath = group.Path;
                    // An existing group keeps its children, and only its attributes are
                    // overwritten.
                    MergeGroupAttributes(parser, groupPath);
                }
                else
                {
                    // A new group is created empty. Its children arrive only through the
                    // recursion, and only if they are named.
                    CreateEmptyGroupCopy(parser, groupPath);
                }
            }
            else
            {
                CreateEmptyGroupCopy(parser, groupPath);
            }

            // Recurse.
            MergeElementsRecursively(groupPath + "/", showPath, archiveShowPath, pageList, offset, includeNames, parser);
        }

        private void ReplaceElement(string destinationPath, byte[] showPath, byte[] archiveShowPath, PageList pageList, int offset, VdomParser parser, string itemName)
        {
            //Replace element
            byte[] updatedBytes;
            // The offset renames only numerically named elements. Example: "7" with offset 3
            // becomes "10", while "intro" is unchanged.
            if (offset != 0)
            {
                int parsedName;
                if (int.TryParse(itemName, out parsedName))
                {
                    itemName = (parsedName + offset).ToString();
                    updatedBytes = GetOuterXmlWithNewName(parser, itemName);
                }
                else
                {
                    updatedBytes = parser.GetOuterXmlAsBytes();
                }
            }
            else
            {
                updatedBytes = parser.GetOuterXmlAsBytes();
            }

            if (pageList != null)
            {
                // Remove old Pages which will otherwise stay due to bugs in MSE.
                var oldPath = pageList.GetPath(itemName);
                if (!string.IsNullOrEmpty(oldPath))
                {
                    mse.RemovePath(oldPath, false);
                }
            }

            // Added as a child rather than replaced, so the destination's other pages stay.
            mse.AddChild(destinationPath, Replace(updatedBytes, archiveShowPath, showPath));
        }

        /// <summary>
        /// Gets the outer xml of an xml document, defined by parser, with a new name in the first node as bytes.
        /// </summary>
        /// <param name="parser">The xml document and locator.</param>
        /// <param name="newName">The name to be used in the first node.</param>
        /// <returns>The outer xml of the node the xml parser is currently in as bytes.</returns>
        private byte[] GetOuterXmlWithNewName(VdomParser parser, string newName)
        {
            // Builds the start tag by hand. Attribute values are escaped, but tag and attribute
            // names are copied as they are.
            var builder = new StringBuilder("<" + parser.NodeTag, parser.AttributeCount + 2);
            for (int i = 0; i < parser.AttributeCount; i++)
            {
                string name = parser.GetAttributeName(i);
                // Only the "name" attribute is replaced, and the others are copied.
                string value = SecurityElement.Escape(name == "name" ? newName : parser.GetAttributeValue(i));
                builder.Append(" " + name + "=\"" + value + "\"");
            }
            builder.Append(">" + parser.GetInnerXml() + "</" + parser.NodeTag + ">");
            return System.Text.Encoding.UTF8.GetBytes(builder.ToString());
        }

        /// <summary>
        /// Replaces whatever is at groupPath with the attributes alone, so any children already
        /// there are dropped.
        /// </summary>
        private void CreateEmptyGroupCopy(VdomParser parser, string groupPath)
        {
            // Replaces group, with all properties, but all children gone. 
            // This might result in defects if a group is included but one of it's children isn't, but this should be rare.
            var groupXml = new XElement("group");
            for (int attribute = 0; attribute < parser.AttributeCount; attribute++)
            {
                groupXml.Add(new XAttribute(parser.GetAttributeName(attribute), parser.GetAttributeValue(attribute)));
            }
            ReplaceInVdom(groupPath, System.Text.Encoding.UTF8.GetBytes(groupXml.ToString()));
        }

        private void MergeGroupAttributes(VdomParser parser, string groupPath)
        {
            // Only set attributes, to preserve any children.
            for (int attribute = 0; attribute < parser.AttributeCount; attribute++)
            {
                mse.SetAttribute(groupPath, parser.GetAttributeName(attribute), parser.GetAttributeValue(attribute));
            }
        }

        // The custom $databases property operators using <lookup type="database"/> find all
        // databases defined in the key /[cc1.sg1]/databases and /databases.
        // If we add our imported databases in the former we will get doubled pops-ups.
        // So we add the databases to 'databases.xml', while the property operators mentioned above
        // uses 'global_databases.xml', which is never automatically updated.
        private void MergeDatabasesFromArchive(ArchiveAccess archive, string showPath)
        {
            // Show databases are always taken when databases are selected. global_databases.xml is
            // optional. Each global database replaces its own node under the global settings path,
            // and no show path is rewritten.
            ImportFileFromArchive(true, archive, "databases.xml", showPath + "settings/databases");
            if (!archive.HasFile("global_databases.xml"))
            {
                return;
            }
            VdomParser parser = archive.GetParserForFile("global_databases.xml");
            parser.GotoPath("databases");
            for (bool result = parser.GetChild(); result; result = parser.NextSibling())
            {
                ReplaceInVdom(globalSettingsPath + "databases/" + parser.NodeName, parser.GetOuterXmlAsBytes());
            }
        }

        private void CleanupSceneSelectorsAndInfos(string showPath)
        {
            mse.GetXmlAt(showPath + "mastertemplates", MasterTemplatesXmlCallback);
        }

        /// <summary>
        /// Each path must be non-empty. An empty one throws, possibly after earlier pages have
        /// already been queued for checks. "templates" is removed only from pages that also have a
        /// "master_template".
        /// </summary>
        private void CleanupLegacyPages(IEnumerable<string> pagePaths)
        {
            foreach (string pagePath in pagePaths)
            {
                if (string.IsNullOrEmpty(pagePath))
                {
                    throw new ArgumentNullException("pagePaths", "Invalid page path.");
                }

                string pathToTemplates = pagePath + "/templates";
                string pathToTemplate = pagePath + "/master_template";

                mse.IsPathExisting(pathToTemplate, hasMasterTemplate =>
                {
                    if (hasMasterTemplate)
                    {
                        mse.IsPathExisting(pathToTemplates, hasTemplates =>
                        {
                            if (hasTemplates)
                            {
                                mse.RemovePath(pathToTemplates, false);
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Paths are relative to the show path. The list is cleared so that the next cleanup starts
        /// empty.
        /// </summary>
        private void DeleteRedundantPaths(string showPath)
        {
            foreach (string redundantPath in redundantPaths)
            {
                mse.RemovePath(showPath + redundantPath, true);
            }
            redundantPaths.Clear();
        }

        // Cleans up the host after importing new master templates:
        // At path 'showPath'/mastertemplates/'masterTemplateName' in the host is the only master template currently used, stored in /mastertemplates.
        // The source element of every child element in there has the path  'showPath'/sceneselectors/'source'.
        // In those elements there is a child element of name 'layers' with a child element of name 'ref', containing a path to a scene selector 
        // currently in use (/sceneselectors/'sceneselector').
        // A callback from the path of every scene selector in use is created, so children of the scene selectors are checked one by one.
        // In each of them, a node of name 'element' containing the sceneinfo is found with child node of name 'one_of', containing references
        // to a scene info in use (/sceneinfos/'sceneinfo').
        // A callback is created for every scene info in use, where a node of type 'element' containing the sceneinfo is found.
        // If this scene info is not currently in use by any scene selector, the path of the element is redundant.
        // All paths saved as redundant will be deleted.
        private void MasterTemplatesXmlCallback(string path, byte[] xml)
        {
            VdomParser parser = VdomParser.Create(xml);
            sceneSelectorsCurrentlyUsed.Clear();
            // Example: "/show/mastertemplates" gives "/show/sceneselectors/".
            var sceneSelectorPath = EnsureTrailingSlash(path.Replace("mastertemplates", "sceneselectors"));

            parser.GetChild(); // go to file root
            for (bool fileResult = parser.GetChild(); fileResult; fileResult = parser.NextSibling()) // go to list of source hs
            {
                if (parser.NodeTag == "element")
                {
                    AddRefNames(parser, sceneSelectorPath, "layers", sceneSelectorsCurrentlyUsed);
                }
            }
            mse.GetXmlAt(sceneSelectorPath, SceneSelectorsXmlCallback);
        }

        private void SceneSelectorsXmlCallback(string path, byte[] xml)
        {
            VdomParser parser = VdomParser.Create(xml);
            sceneInfosCurrentlyUsed.Clear();
            var sceneInfoPath = EnsureTrailingSlash(path.Replace("sceneselectors", "sceneinfos"));

            parser.GetChild(); // go to file root
            for (bool fileResult = parser.GetChild(); fileResult; fileResult = parser.NextSibling()) // go to list of source hs
            {
                if (parser.NodeTag == "element")
                {
                    // Unreferenced selectors are marked redundant, and only the referenced ones
                    // contribute scene infos.
                    if (sceneSelectorsCurrentlyUsed.Contains(parser.NodeName))
                    {
                        AddRefNames(parser, sceneInfoPath, "one_of", sceneInfosCurrentlyUsed);
                    }
                    else
                    {
                        redundantPaths.Add(parser.Path);
                    }
                }
            }

            mse.GetXmlAt(sceneInfoPath, SceneInfosXmlCallback);
        }

        private void SceneInfosXmlCallback(string path, byte[] xml)
        {
            VdomParser parser = VdomParser.Create(xml);

            parser.GetChild(); // go to file root
            for (bool fileResult = parser.GetChild(); fileResult; fileResult = parser.NextSibling()) // go to list of source hs
            {
                if (parser.NodeTag == "element" && !sceneInfosCurrentlyUsed.Contains(parser.NodeName))
                {
                    redundantPaths.Add(parser.Path);
                }
            }

            // Remove path to sceneinfos from callback path.
            DeleteRedundantPaths(path.Remove(path.Length - "/sceneinfos".Length));
        }

        /// <summary>
        /// The path is rewritten only when both archiveShowPath and showPath are given. A file the
        /// archive lacks returns null bytes and is skipped.
        /// </summary>
        private void ImportFileFromArchive(bool importThisFile, ArchiveAccess archive, string fileNameInArchive, string vdomPath, string archiveShowPath = null, string showPath = null)
        {
            if (!importThisFile) return;

            var bytes = archive.GetArchiveFileAsBytes(fileNameInArchive);
            if (bytes == null) return;

            if (!string.IsNullOrEmpty(archiveShowPath) && !string.IsNullOrEmpty(showPath))
            {
                archiveShowPath = EnsureTrailingSlash(archiveShowPath);
                bytes = Replace(bytes, Encoding.UTF8.GetBytes(archiveShowPath), Encoding.UTF8.GetBytes(showPath));
            }

            ReplaceInVdom(vdomPath, bytes);
        }

        private void ReplaceInVdom(string path, byte[] xmlBytes)
        {
            // The path is created first so that ReplaceWithXml has a node to replace.
            mse.EnsurePathExists(path);
            mse.ReplaceWithXml(path, xmlBytes);
        }
        
        private ICollection<string> GetAllPagePathsFromArchive(ArchiveAccess archive, string showPath)
        {
            var paths = new List<string>();
            var parser = archive.GetParserForFile("elements.xml");
            // With no elements.xml the list is empty.
            if (parser != null)
            {
                GetAllPagePathsFromParser(showPath, parser, paths);
            }
            return paths;
        }

        private void GetAllPagePathsFromParser(string path, VdomParser parser, ICollection<string> result)
        {
            // Names are appended directly, so the path must end with "/".
            if (string.IsNullOrEmpty(path) || !path.EndsWith("/"))
            {
                throw new ArgumentException("Path must end with '/'.", "path");
            }

            for (bool isChild = parser.GetChild(); isChild; isChild = parser.NextSibling() )
            {
                // The top-level "elements" node is descended like a group. Example: "/show/" gives
                // "/show/elements/5" for a page "5".
                if ("group".Equals(parser.NodeTag) || "elements".Equals(parser.Path))
                {
                    GetAllPagePathsFromParser(path + parser.NodeName + "/", parser, result);
                }
                else if ("element".Equals(parser.NodeTag))
                {
                    result.Add(path + parser.NodeName);
                }
            }
        }

        internal class NotFoundException : Exception
        {
            public NotFoundException() { }
            public NotFoundException(string message) : base(message) { }
            public NotFoundException(string format, params object[] args) : base(string.Format(format, args)) { }
            public NotFoundException(string message, Exception innerException) : base(message, innerException) { }
            public NotFoundException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
        }
    }
}
