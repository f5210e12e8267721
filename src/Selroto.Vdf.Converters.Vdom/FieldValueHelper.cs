using System;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Converters.Vdom
{
    internal class FieldValueHelper
    {
        /// <summary>
        /// This method can be used to determine whether a field contains atom entry ('application/atom+xml;type=entry' as root) content,
        /// and extract that content.
        /// </summary>
        /// <param name="fieldContents">
        /// Field contents to use as input. This can also contain non-atom content.
        /// </param>
        /// <param name="atomEntryText">
        /// If no exception is thrown and the method returns true, atomEntryText should be in the state where it contains 
        /// a valid atom entry of type 'application/atom+xml;type=entry'. Otherwise atomEntryText will be set to an empty string.
        /// </param>
        /// <remarks>
        /// This method implements special logic to extract entries with a pipe ('|') at the end (this is a legacy
        /// from Viz Artist 3)
        /// </remarks>
        internal static bool TryExtractAtomEntryText(string fieldContents, out string atomEntryText)
        {
            if (fieldContents == null)
            {
                throw new ArgumentNullException("fieldContents");
            }
            // Set before any early return so the out value is empty on every false result.
            atomEntryText = String.Empty;

            var noWhitespace = fieldContents.Trim();
            // Leading whitespace is trimmed first, so " <entry" still counts as XML.
            if (!noWhitespace.StartsWith("<")) // can't be any kind of XML
            {
                return false;
            }

            // sometimes value has a pipe appended, and we don't want to interpret it as a field entry
            var pipeIndex = noWhitespace.LastIndexOf("|", StringComparison.Ordinal);
            // Cuts off a trailing "|" suffix only when no closing tag follows the last pipe, so a
            // pipe inside the XML body is kept. Example: "<e/>|x" becomes "<e/>". A pipe at index
            // 0 is never cut.
            if (pipeIndex > 0 && noWhitespace.IndexOf("</", pipeIndex, StringComparison.Ordinal)==-1)
            {
                noWhitespace = noWhitespace.Substring(0, pipeIndex);
            }

            XElement contentEl;

            try
            {
                contentEl = XElement.Parse(noWhitespace);
            }
            catch (Exception)
            {
                // Any parse failure means the contents are treated as non-atom rather than
                // raising.
                return false;
            }

            if (contentEl.Name != AtomEntryName)
            {
                return false;
            }

            // Returns the trimmed text with any pipe suffix removed, not the original input.
            atomEntryText = noWhitespace;
            return true;
        }

        private static readonly XName AtomEntryName = XName.Get("entry", "http://www.w3.org/2005/Atom");


        internal static bool TryUnwrapLegacyContent(string value, out string unwrapped)
        {
            try
            {
                // try to parse the value since it may contain atom elements (or something legacy)
                var entry = XElement.Parse(value);
                // A missing content element or type attribute throws a null reference error, which
                // the catch below turns into false.
                var content = entry.Element(XName.Get("content", "http://www.w3.org/2005/Atom"));

                if (content.Attribute("type").Value.StartsWith("application/vnd.selroto"))
                {
                    // the value is the unwrapped value for legacy types (such as application/vnd.selroto.richtext+xml with no entry)
                    unwrapped = content.Value;
                    return true;
                }
                unwrapped = null;
                return false;
            }
            catch (Exception)
            {
                unwrapped = null;
            }
            return false;
        }
    }
}
