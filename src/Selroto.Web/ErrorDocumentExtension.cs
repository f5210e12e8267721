/*
 * Wraps one XML element from another namespace so it can sit in an error document's extension list
 * and round-trip through XmlSerializer. An instance is built from a name, namespace and content,
 * from a reader on an element, or from an existing XElement. ReadXml and WriteXml move the element
 * in and out during serialization. ErrorDocument.Validate checks each instance through the nested
 * attribute, which rejects any element tree that uses the error document's own namespace.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selroto.Web
{
    [XmlRoot]
    public class ErrorDocumentExtension : IXmlSerializable
    {
        private XElement extensionElement;

        public ErrorDocumentExtension(string elementName, string elementNamespace, object content)
        {
            XNamespace ns = elementNamespace;
            // Content follows XElement constructor rules, so a string becomes text and nested
            // XElement or XAttribute objects become children or attributes.
            this.extensionElement = new XElement(ns + elementName, content);
        }

        public ErrorDocumentExtension(XmlReader reader)
        {
            extensionElement = XElement.Load(reader);
        }

        public ErrorDocumentExtension(XElement other)
        {
            extensionElement = other;
        }

        /// <summary>
        /// Leaves the element null until ReadXml or the setter fills it; WriteXml needs it set.
        /// </summary>
        protected ErrorDocumentExtension()
        {
        }

        [VizErrorXmlNamespace(ErrorMessage = "The element Extensions collection only contain elements not in the http://selroto.com/2012/selroto-error namespace")]
        public XElement ExtensionElement
        {
            get { return extensionElement; }
            set { extensionElement = value; }
        }


        /// <summary>
        /// Handled by XmlSerializer
        /// </summary>
        /// <returns>Schema as XmlSchema, or null if no schema is available</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Handled by XmlSerializer
        /// </summary>
        /// <param name="reader">The Reader.</param>
        public void ReadXml(XmlReader reader)
        {
            // The subtree reader is bounded to the current element, so loading it cannot consume
            // following siblings.
            using (var element = reader.ReadSubtree())
            {
                extensionElement = XElement.Load(element);
            }

            // Skips that end tag and any following text or whitespace until the next element
            // start, the parent's end tag or the end of input.
            reader.Read();
            while (!reader.EOF && reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement)
            {
                reader.Read();
            }
        }

        /// <summary>
        /// Handled by XmlSerializer
        /// </summary>
        /// <param name="writer">The Writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            ((IXmlSerializable)extensionElement).WriteXml(writer);
        }

        private class VizErrorXmlNamespaceAttribute : ValidationAttribute
        {
            public override bool IsValid(object value)
            {
                XNamespace vizErrorNamespace = "http://selroto.com/2012/selroto-error";

                var testElement = value as XElement;
                var result = true;

                if (testElement != null)
                {
                    // Only element names are checked, for the root and every descendant. A child b
                    // in the error namespace under a root in urn:x makes the value invalid, while
                    // attributes are never examined. Null or non-XElement values pass.
                    var vizErrorNamespaceUsed = testElement.DescendantsAndSelf().Select(e => e.Name.Namespace).Contains(vizErrorNamespace);
                    result = !vizErrorNamespaceUsed;
                }
                return result;
            }
        }
    }
}
