using System;
using System.Linq;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Extensions
{
    public static class AtomExtensions
    {
        /// <summary>
        /// Wraps a string in an Atom entry envelope.
        /// </summary>
        /// <param name="value">The string to wrap.</param>
        /// <param name="contentType">The content type.</param>
        /// <returns>Returns a string containing the atom entry element with the given value and content type string.</returns>
        public static string WrapInAtomEntry(this string value, string contentType)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // The text is added as element content, so LINQ to XML escapes markup characters
            // instead of treating them as XML.
            return new XElement(VdfConstants.AtomNs + "entry",
                       new XElement(VdfConstants.AtomNs + "content",
                           new XAttribute(@"type", contentType), value)).ToString();
        }

        /// <summary>
        /// Extracts a value from an atom entry element.
        /// </summary>
        /// <param name="value">The string to extract the value from.</param>
        /// <param name="contentType">The content type to find.</param>
        /// <returns>Returns a string containing the value from the XML structure.</returns>
        public static string ExtractAtomContentValue(this string value, string contentType)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Invalid XML makes XDocument.Parse throw. If no matching content element exists, the
            // result is null rather than an exception.
            XElement contentNode = GetContentNode(XDocument.Parse(value), contentType);
            return contentNode == null ? null : contentNode.Value;
        }

        private static XElement GetContentNode(XDocument document, string contentType)
        {
            // Only the root entry element's direct content children are searched. The type must
            // match exactly, case-sensitive, and the first match wins.
            return
                document.Elements(VdfConstants.AtomNs + "entry").Elements(VdfConstants.AtomNs + "content")
                    .FirstOrDefault(
                        e => e.Attributes(@"type").Any(att => att.Value == contentType));
        }
    }
}
