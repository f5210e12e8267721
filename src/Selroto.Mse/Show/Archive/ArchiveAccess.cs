/*
 * Reads the files of an MSE show archive through one abstract interface with three backings: an
 * in-memory dictionary of file name to XML text, a Tar file whose entries are the archive files,
 * and a single XML file that exposes only an "elements.xml" view. Callers ask for a file by its
 * name in the archive and get a VdomParser, a string or bytes, with most lookups of an absent name
 * returning null. Each backing also supplies the show's storage path and a "key = value" parameter
 * text. Each one also locates the "elements" node, whose path is used to cut the elements subtree
 * out of the document. The Tar and XML-file backings keep file streams open until Dispose is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.Show;

namespace Selroto.Mse.Show.Archive
{
    /// <summary>Provides focused read and update access to an MSE show archive.</summary>
    public abstract class ArchiveAccess
    {
        /// <summary>
        /// Storage path of the show; only the string backing accepts a new value, the other two
        /// setters throw NotSupportedException.
        /// </summary>
        public abstract string ShowPath { get; set; }
        public abstract string ElementsPath { get; }

        /// <summary>
        /// Exact, case-sensitive match against the full file list; the string backing overrides it
        /// with a direct key lookup.
        /// </summary>
        public virtual bool HasFile(string fileNameInArchive)
            {
                return GetArchiveFileList().ToList().Exists(filename => filename == fileNameInArchive);
            }

        public abstract VdomParser GetParserForFile(string fileNameInArchive);

        public abstract string GetParameters();

        public abstract string GetArchiveFileAsString(string fileNameInArchive);

        public abstract byte[] GetArchiveFileAsBytes(string fileNameInArchive);

        public abstract string[] GetArchiveFileList();

        /// <summary>
        /// Follows the first-child chain down from the parser's current node until it reaches a
        /// node named "elements". A bookmark is set before each step, so on exit it marks the
        /// elements node's parent. Throws NotFoundException when a node without children is reached
        /// first.
        /// </summary>
        protected static string ExtractShowPathFromParser(VdomParser parser)
        {
            VdomParserBookmark bookmark = null;
            while (parser.NodeName != "elements")
            {
                // Since we are about to get the child node return to get the attribute we are looking for
                bookmark = parser.SetBookmark();
                if (!parser.GetChild())
                {
                    throw new ArchiveImporter.NotFoundException("The 'elements' node was not found.");
                }
            }
            // The parser is left on the parent of the elements node, and its path becomes the show
            // path.
            parser.GotoBookmark(bookmark);
            var elementsPath = parser.Path;

            // The show path is the parent's path with a leading prefix one character shorter than
            // "/archive/vdom" removed and a slash appended.
            return elementsPath.Remove(0, "/archive/vdom".Length - 1) + "/";

        }
    }

    /// <summary>Provides read access to a show archive stored in a string of XML declaration.</summary>
    public class ArchiveAccessString : ArchiveAccess
    {
        /// <summary>
        /// Archive file name mapped to its full XML text; the class has no loader of its own, so
        /// callers fill it through Items.
        /// </summary>
        private readonly Dictionary<string, string> items = new Dictionary<string, string>();
        /// <summary>
        /// Cached path of the "elements" node inside elements.xml, computed on the first read of
        /// ElementsPath.
        /// </summary>
        private string elementsPath;

        public override string ShowPath { get; set; }

        public override string ElementsPath
        {
            get
            {
                // A null or empty cache triggers extraction, which throws NotFoundException if
                // elements.xml or its elements node is missing.
                if (string.IsNullOrEmpty(elementsPath))
                {
                    ExtractElementsPath();
                }
                return elementsPath;
            }
        }

        public Dictionary<string, string> Items { get { return items; } }

        /// <summary>
        /// Runs the shared walk on a fresh parser over the given XML, so the walk starts at the
        /// parser's initial node.
        /// </summary>
        public static string ExtractShowPath(string elementsXml)
        {
            var parser = VdomParser.Create(elementsXml);
            return ExtractShowPathFromParser(parser);
        }

        public override VdomParser GetParserForFile(string fileNameInArchive)
        {
            return HasFile(fileNameInArchive) ? VdomParser.Create(items[fileNameInArchive]) : null;
        }

        public override string GetParameters()
        {
            // Builds the same "storage_path = value" form that the Tar backing parses out of
            // parameters.txt; ShowPath is used exactly as set, with no slash added.
            return "storage_path = " + ShowPath;
        }

        public override string GetArchiveFileAsString(string fileNameInArchive)
        {
            // For elements.xml only the elements subtree is returned, not the stored document. The
            // dictionary lookup runs before ElementsPath, so a missing elements.xml fails there
            // instead of returning null.
            if (fileNameInArchive == "elements.xml")
            {
                var parser = VdomParser.Create(items[fileNameInArchive]);
                parser.GotoPath(ElementsPath);
                return parser.GetOuterXml();
            }
            return HasFile(fileNameInArchive) ? items[fileNameInArchive] : null;
        }

        public override byte[] GetArchiveFileAsBytes(string fileNameInArchive)
        {
            // Encodes the string form, so for elements.xml the bytes are the UTF-8 of the subtree
            // only.
            return HasFile(fileNameInArchive) ? Encoding.UTF8.GetBytes(GetArchiveFileAsString(fileNameInArchive)) : null;
        }

        public override string[] GetArchiveFileList()
        {
            return items.Keys.ToArray();
        }

        public override bool HasFile(string fileNameInArchive)
        {
            return items.Keys.Contains(fileNameInArchive);
        }

        /// <summary>
        /// Unlike the shared base walk, this stores the path of the elements node itself rather
        /// than its parent's.
        /// </summary>
        private void ExtractElementsPath()
        {
            if (!items.ContainsKey("elements.xml"))
            {
                throw new ArchiveImporter.NotFoundException("Unable to extract the elements path because the elements.xml file is not found");
            }

            var content = items["elements.xml"];
            var parser = VdomParser.Create(content);
            while (parser.NodeName != "elements")
            {
                if (!parser.GetChild())
                {
                    throw new ArchiveImporter.NotFoundException("The 'elements' node was not found.");
                }
            }
            elementsPath = parser.Path;
        }
    }

    /// <summary>Provides read and update access to an MSE Show archive in the Tar format.</summary>
    public class ArchiveAccessTarFile : ArchiveAccess, IDisposable
    {
        /// <summary>
        /// The stream and archive are opened in the constructor and released together in Dispose; a
        /// null tarArchive marks the object as disposed.
        /// </summary>
        private TarArchive tarArchive;
        private FileStream fileStream;
        /// <summary>
        /// Stays null when parameters.txt is absent or has no storage_path line, so every read of
        /// ShowPath retries the scan.
        /// </summary>
        private string showPath;

        public ArchiveAccessTarFile(string fileName)
        {
            fileStream = File.OpenRead(fileName);
            tarArchive = new TarArchive(fileStream);
        }

        public override string ShowPath
        {
            get
            {
                if (string.IsNullOrEmpty(showPath))
                {
                    GetShowPathFromArchive();
                }
                return showPath;
            }

            set
            {
                throw new NotSupportedException("Setting the show path of a Tar archive is not supported");
            }
        }

        /// <summary>
        /// Fixed for this format rather than read from the archive.
        /// </summary>
        public override string ElementsPath { get { return "/elements"; } }

        public override VdomParser GetParserForFile(string fileNameInArchive)
        {
            var tarFile = tarArchive[fileNameInArchive];
            return tarFile == null ? null : VdomParser.Create(tarFile.GetStream());
        }

        public override string GetParameters()
        {
            return GetArchiveFileAsString("parameters.txt");
        }

        public override string GetArchiveFileAsString(string fileNameInArchive)
        {
            var tarFile = tarArchive[fileNameInArchive];
            return tarFile == null ? null : tarFile.GetString(Encoding.UTF8);
        }

        public override byte[] GetArchiveFileAsBytes(string fileNameInArchive)
        {
            var tarFile = tarArchive[fileNameInArchive];
            return tarFile == null ? null : tarFile.GetBytes();
        }

        public override string[] GetArchiveFileList()
        {
            return tarArchive.List.Select(file => file.Name).ToArray();
        }

        /// <summary>
        /// True when the archive has an entry named exactly "elements.xml".
        /// </summary>
        public bool IsContextEnabled()
        {
            return tarArchive.List.Exists(file => file.Name == ("elements.xml"));
        }

        public void Dispose()
        {
            // This guard makes a second Dispose a no-op.
            if (tarArchive == null)
            {
                return;
            }

            tarArchive = null;
            fileStream.Close();
            fileStream = null;
        }

        /// <summary>
        /// Scans every line of parameters.txt, and the last line starting with "storage_path" wins.
        /// Example: "storage_path = /shows/a" splits at '=' into " /shows/a", trims to "/shows/a"
        /// and gains a slash, giving "/shows/a/". Only the text between the first and second '=' is
        /// kept.
        /// </summary>
        private void GetShowPathFromArchive()
        {
            var tarFile = tarArchive[("parameters.txt")];
            if (tarFile == null)
            {
                return;
            }

            var reader = new StreamReader(tarFile.GetStream());
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("storage_path"))
                {
                    showPath = line.Split('=')[1].Trim();
                    if (!showPath.EndsWith("/"))
                    {
                        showPath += "/";
                    }
                }
            }
        }
    }

    /// <summary>Provides read and update access to an MSE Show archive in the xml format.</summary>
    public class ArchiveAccessXmlFile : ArchiveAccess, IDisposable
    {
        private readonly string fileName;
        /// <summary>
        /// 0.0 for a layout with "pages" first, the archive's version attribute, or -1.0 when
        /// neither is found; anything below 1.0 takes the legacy branch when paths are extracted.
        /// </summary>
        private readonly double xmlArchiveFormatVersion;
        private string showPath;
        private string parameters;
        private string elementsPath;
        /// <summary>
        /// Streams handed out with parsers from GetParserForFile; they stay open after that call
        /// returns and are closed only in Dispose.
        /// </summary>
        private readonly List<FileStream> fileStreams = new List<FileStream>();

        public ArchiveAccessXmlFile(string fileName)
        {
            this.fileName = fileName;
            // The version must be read first because path extraction branches on it; each step
            // reopens the file.
            xmlArchiveFormatVersion = GetArchiveFormatVersion();
            ExtractShowAndElementsPath();
        }


        public override string ShowPath
        {
            get { return showPath; }
            set { throw new NotSupportedException("Setting show path not supported"); }
        }

        public override string ElementsPath { get { return elementsPath; } }

        public override VdomParser GetParserForFile(string fileNameInArchive)
        {
            // Only elements.xml exists here. The parser gets its own tracked stream because it is
            // used after this method returns.
            return fileNameInArchive == "elements.xml" ? VdomParser.Create(GetNewFileStream()) : null;
        }

        public override string GetParameters()
        {
            // Built on the first call and cached after that.
            if (string.IsNullOrEmpty(parameters))
            {
                UpdateParameters();
            }
            return parameters;
        }

        public override string GetArchiveFileAsString(string fileNameInArchive)
        {
            if (fileNameInArchive != "elements.xml")
            {
                return null;
            }

            using (var fileStream = File.OpenRead(fileName))
            {
                var parser = VdomParser.Create(fileStream);
                // Returns null, rather than throwing, when elementsPath cannot be reached.
                return parser.GotoPath(elementsPath) ? parser.GetOuterXml() : null;
            }
        }

        public override byte[] GetArchiveFileAsBytes(string fileNameInArchive)
        {
            if (fileNameInArchive != "elements.xml")
            {
                return null;
            }

            using (var fileStream = File.OpenRead(fileName))
            {
                var parser = VdomParser.Create(fileStream);
                return parser.GotoPath(elementsPath) ? parser.GetOuterXmlAsBytes() : null;
            }
        }

        public override string[] GetArchiveFileList()
        {
            // Exactly one name is listed, so the inherited HasFile is true only for
            // "elements.xml".
            return new[] { "elements.xml" };
        }

        public void Dispose()
        {
            // Closes streams from the front until the list is empty, so a later Dispose finds
            // nothing to close.
            while (fileStreams.Count > 0)
            {
                fileStreams[0].Close();
                fileStreams.RemoveAt(0);
            }
        }

        private void ExtractShowAndElementsPath()
        {
            using (var fileStream = File.OpenRead(fileName))
            {
                var parser = VdomParser.Create(fileStream);
                if (xmlArchiveFormatVersion < 1.0)
                {
                    // In the legacy layout the path attribute holds the full elements path, and
                    // the show path is everything before its last "/elements". For example,
                    // "/shows/a/elements" gives "/shows/a", with no trailing slash, unlike the
                    // newer branch.
                    parser.GetChild();
                    elementsPath = "/pages";
					var elementsPathFromArchive = parser.GetAttributeValue("path");
					showPath = elementsPathFromArchive.Remove(elementsPathFromArchive.LastIndexOf("/elements", StringComparison.Ordinal));
                }
                else
                {
                    // The shared helper moves the parser, so the start position is bookmarked and
                    // restored before the second descent.
                    var bookmark = parser.SetBookmark();
                    showPath = ExtractShowPathFromParser(parser);
                    parser.GotoBookmark(bookmark);

                    // Descends through first children until "elements"; if the chain ends first,
                    // the check below throws.
                    while (parser.GetChild())
                    {
                        if (parser.NodeName == "elements")
                        {
                            break;
                        }
                    }
                    if (parser.NodeName != "elements")
                    {
                        throw new ArchiveImporter.NotFoundException("The elements node was not found");
                    }
                    elementsPath = parser.Path;
                }
            }
        }

        private void UpdateParameters()
        {
            using (var fileStream = File.OpenRead(fileName))
            {
                var parser = VdomParser.Create(fileStream);
                parser.GetChild();
                // Produces two lines, "version = ..." and "storage_path = ...". The version comes
                // from the same node whose name decided the format version.
                parameters = "version = " + parser.GetAttributeValue("version") + "\nstorage_path = " + ShowPath;
            }
        }

        private FileStream GetNewFileStream()
        {
            var fileStream = File.OpenRead(fileName);
            fileStreams.Add(fileStream);
            return fileStream;
        }

        private double GetArchiveFormatVersion()
        {
            using (var fileStream = File.OpenRead(fileName))
            {
                var parser = VdomParser.Create(fileStream);
                parser.GetChild();

                if (parser.NodeName == "pages")
                {
                    return 0.0;
                }

                if (parser.NodeName == "archive")
                {
                    // Parsed with invariant culture so that a value like "1.5" reads the same
                    // under any system decimal separator.
                    return double.Parse(parser.GetAttributeValue("version"), System.Globalization.CultureInfo.InvariantCulture);
                }

                return -1.0;
            }
        }
    }
}
