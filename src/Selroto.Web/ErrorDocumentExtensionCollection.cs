using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Linq;

namespace Selroto.Web
{
    /// <summary>
    /// Extensions are kept in order of addition and are written after the debug entries.
    /// </summary>
    public class ErrorDocumentExtensionCollection : Collection<ErrorDocumentExtension>
    {
        /// <summary>
        /// Nothing is checked when adding. An element in the error namespace is only rejected later
        /// by Validate.
        /// </summary>
        public void Add(string elementName, string otherNamespace, object content)
        {
            Add(new ErrorDocumentExtension(elementName, otherNamespace, content));
        }

        /// <summary>
        /// Adds an XmlReader based extension to the ErrorDocument.
        /// </summary>
        /// <param name="xmlReader">The XmlReader to load an ErrorDocumentExtension instance from.</param>
        public void Add(XmlReader xmlReader)
        {
            Add(new ErrorDocumentExtension(xmlReader));
        }

        /// <summary>
        /// Adds an XElement based extension to the ErrorDocument.
        /// </summary>
        /// <param name="extensionElement">The XElement to create an ErrorDocumentExtension instance from.</param>
        public void Add(XElement extensionElement)
        {
            Add(new ErrorDocumentExtension(extensionElement));
        }
    }
}
