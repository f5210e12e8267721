using System.Xml.Linq;

namespace Selroto.Utilities.General
{
    public static class XDocumentTools
    {
        /// <summary>
        /// Returns the value a child of parentElement that has a 'name' attribute equal to the name parameter
        /// </summary>
        public static string GetChildTextOf(XElement parentElement, string name)
        {
            // A null parent yields an empty string rather than throwing, so callers can chain
            // lookups without null checks.
            if (parentElement == null)
            {
                return string.Empty;
            }
            
            // Only direct children are searched, and the first match wins, so later duplicates
            // with the same name attribute are ignored.
            foreach (XElement element in parentElement.Elements())
            {
                // A child without a name attribute compares as "", so passing an empty name
                // matches the first such child.
                if (ValueOrEmptyString(element, "name") == name)
                {
                    return element.Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds a child element of parent element named tag
        /// If create is true a new element of this type is created and added as a child of parentElement
        /// </summary>
        public static XElement GetChild(this XElement parentElement, XName tag, bool create = false)
        {
            // Unlike the other helpers here, a null parentElement throws rather than returning a
            // default.
            XElement element = parentElement.Element(tag);
            
            if ((element == null) && create)
            {
                element = new XElement(tag);
                // The new element is appended as the last child, so repeated calls with create set
                // return that same element rather than adding another.
                parentElement.Add(element);
            }

            return element;
        }

        /// <summary>
        /// If el is not null and has the specified attribute, returns the attributes value
        /// Else if element is not null returns its element value as a string
        /// Otherwise returns ""
        /// </summary>
        public static string ValueOrEmptyString(this XElement el, string attributeName = null)
        {
            if (el == null)
            {
                return string.Empty;
            }

            if (attributeName == null)
            {
                return el.Value;
            }

            XAttribute attribute = el.Attribute(attributeName);

            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Value;
        }
        
        /// <summary>
        /// Removes the xml declaration from the start of the supplied xml string
        /// </summary>
        public static string RemoveXmlDeclaration(string xml)
        {
            // Throws if the text is not well-formed XML; the output is reformatted by XDocument,
            // so whitespace may differ from the input.
            var doc = XDocument.Parse(xml);
            doc.Declaration = null;
            return doc.ToString();
        }
    }
}
