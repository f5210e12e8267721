using System.Linq;
using System.Xml.Linq;

namespace Selroto.Pilot.Database
{
    /// <summary>
    /// XML comparison that ignores what does not change the meaning of a document: attribute
    /// order, whitespace between elements and around text values, and comments.
    /// </summary>
    internal static class XDocumentExtensions
    {
        /// <summary>
        /// Returns a copy with the attributes of every element sorted by name, text values trimmed
        /// and whitespace-only text, comments and processing instructions removed.
        /// </summary>
        public static XDocument Normalize(this XDocument document)
        {
            return new XDocument(Normalize(document.Root));
        }

        public static bool DeepEqualsWithNormalization(this XDocument document, XDocument other)
        {
            return XNode.DeepEquals(document.Normalize(), other.Normalize());
        }

        private static XElement Normalize(XElement element)
        {
            var result = new XElement(element.Name,
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.ToString()).Select(a => new XAttribute(a.Name, a.Value.Trim())));
            if (element.HasElements)
            {
                result.Add(element.Elements().Select(Normalize));
            }
            else if (!element.IsEmpty)
            {
                result.Value = element.Value.Trim();
            }
            return result;
        }
    }
}
