/*
 * Wraps one XML element as an extension and rejects any element in the VDF namespace. It exposes
 * the element's name, its text and a reader over it.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace Selroto.Vdf.Serializing
{
    public sealed class VdfElementExtension
    {
        private readonly XElement element;

        public VdfElementExtension(XmlReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            // Loads the element at the reader's current position and moves the reader past it.
            element = XElement.Load(reader);
            if (element.Name.NamespaceName == VdfConstants.VdfNs)
                throw new ArgumentException("Cannot create an extension element in the VDF namespace.", "reader");
        }

        public XName Name { get { return element.Name; } }

        public string Value { get { return element.Value; } }

        /// <summary>
        /// Each call creates a new reader over the stored element.
        /// </summary>
        public XmlReader Reader { get { return element.CreateReader(); } }
    }
}
