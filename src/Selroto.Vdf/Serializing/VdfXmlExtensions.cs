using System.Linq;
using System.Xml.Linq;

namespace Selroto.Vdf.Serializing
{
    /// <summary>
    /// Extensions used by both model and payload XML parsing.
    /// </summary>
    public static class VdfXmlExtensions
    {
        /// <summary>
        /// Get the name attribute.
        /// </summary>
        /// <param name="element">The element to read from.</param>
        /// <returns>The attribute value if present, or empty string if not.</returns>
        public static string NameAttribute(this XElement element)
        {
            // Returns empty string rather than null when absent, so callers can treat a missing
            // name as an empty one.
            return element.AttrIfExists("name", string.Empty);
        }

        /// <summary>
        /// Get the named attribute if specified
        /// </summary>
        /// <param name="element">The element to read from.</param>
        /// <param name="attrName">The name of the attribute to read.</param>
        /// <param name="defaultValue">The value to return of attribute doesn't exist.</param>
        /// <returns>The attribute value (or default value).</returns>
        public static string AttrIfExists(this XElement element, XName attrName, string defaultValue = null)
        {
            var attr = element.Attribute(attrName);
            if (attr != null)
            {
                return attr.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Get the child's string value if it exists.
        /// </summary>
        /// <param name="parent">The parent element to look from.</param>
        /// <param name="childTag">The name of the child element to look for.</param>
        /// <param name="defaultValue">The value to return of child doesn't exist.</param>
        /// <returns>The child value (or default value).</returns>
        public static string ChildValueIfExists(this XElement parent, XName childTag, string defaultValue = null)
        {
            var child = parent.Element(childTag);
            if (child != null)
            {
                return child.Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Get the child's XML string value if it exists.
        /// </summary>
        /// <param name="parent">The parent element to look from.</param>
        /// <param name="childTag">The name of the child element to look for.</param>
        /// <returns>The child's XML string or null.</returns>
        public static string ChildValueAsXmlStringIfExists(this XElement parent, XName childTag)
        {
            var child = parent.Element(childTag);
            // Returns null when the child holds zero or several elements; only exactly one child
            // element is serialized.
            if (child != null && child.Elements().Count() == 1)
            {
                return child.Elements().Single().ToString();
            }
            return null;
        }

        /// <summary>
        /// Get the child's string or XML value according to need.
        /// </summary>
        /// <param name="parent">The parent element to look from.</param>
        /// <param name="childTag">The name of the child element to look for.</param>
        /// <param name="isXml">Set to indicate if content is in XML format.</param>
        /// <returns>The child's value or null.</returns>
        public static string ChildValueAsStringOrXmlStringIfExists(this XElement parent, XName childTag, out bool isXml)
        {
            var child = parent.Element(childTag);
            // HasElements decides the mode; a child with text and several elements reports isXml
            // true but yields null from the XML path.
            isXml = child != null && child.HasElements;
            if (isXml)
            {
                return parent.ChildValueAsXmlStringIfExists(childTag);
            }
            return parent.ChildValueIfExists(childTag);
        }

        /// <summary>
        /// Get the named child or create if it doesn't exist yet. The parent is reused.
        /// </summary>
        /// <param name="parent">The parent element.</param>
        /// <param name="childTag">The tag of the child element.</param>
        public static XElement GetOrCreateChild(this XElement parent, XName childTag)
        {
            // Only the first child with the tag is reused; a second call adds nothing when it
            // already exists.
            var child = parent.Element(childTag);
            if (child == null)
            {
                child = new XElement(childTag);
                parent.Add(child);
            }
            return child;
        }
    }
}
