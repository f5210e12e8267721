/*
 * Parses an XML content string into two serialized fragments: the data entry, and a
 * default_alternatives entry. When default_alternatives is missing, one is built from the given
 * concept and variant names plus any key=value lines under active_layers.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Selroto.Pilot.Database
{
    internal class ContentParser
    {
        /// <summary>
        /// Null or empty content leaves both properties null without parsing; malformed XML makes
        /// XElement.Parse throw.
        /// </summary>
        public ContentParser(string content, string conceptName, string variantName)
        {
            // Reset parsed data
            if (string.IsNullOrEmpty(content))
            {
                this.DefaultAlternatives = null;
                this.ContentData = null;
                return;
            }

            // Xml parse content
            XElement x = XElement.Parse(content);

            // Get Default Alternatives
            DefaultAlternatives = GetDefaultAlternatives(x, conceptName, variantName);

            // Get Entire Content data
            ContentData = GetContentData(x);
        }

        public string ContentData { get; private set; }
        public string DefaultAlternatives { get; private set; }

        private string GetContentData(XElement element)
        {
            // Returns the first entry named data, serialized with its children, or null when there
            // is none.
            XElement x = element.XPathSelectElement("//entry[@name='data']");
            if (x == null)
                return null;
            return x.ToString();
        }

        private string GetDefaultAlternatives(XElement element, string conceptName, string variantName)
        {
            XElement x = element.XPathSelectElement("//entry[@name='default_alternatives']");
            // An existing default_alternatives entry is returned unchanged, and conceptName and
            // variantName go unused.
            if (x != null)
                return x.ToString();

            // Well, default alternatives can never be empty, so lets make em.
            XElement defaultAlternatives = new XElement("entry",
                                                        new XAttribute("name", "default_alternatives"));

            // Concept/Variant
            defaultAlternatives.Add(new XElement("entry", new XAttribute("name", "concept"), conceptName));
            defaultAlternatives.Add(new XElement("entry", new XAttribute("name", "variant"), variantName));
            
            // Find Active Layers
            x = element.XPathSelectElement("//entry[@name='active_layers']");
            // Without active_layers, the built entry holds only the concept and variant children.
            if (x != null)
            {
                ParseActiveLayers(x, defaultAlternatives);
                return defaultAlternatives.ToString();
            }

            return defaultAlternatives.ToString();
        }

        private void ParseActiveLayers(XElement node, XElement defaultAlternatives)
        {
            // Splits on newline characters only and drops empty lines.
            var values = node.Value.Split("\n".ToCharArray()
                            , StringSplitOptions.RemoveEmptyEntries
                            );
            foreach (var v in values)
            {
                // Only the first '=' splits, and leading spaces are trimmed first. For example, "
                // layer1=on" becomes entry name="layer1" with value "on", and "a=b=c" gives name
                // "a" and value "b=c". The value itself is not trimmed, and lines without '=' are
                // skipped.
                var key = v.TrimStart().Split(new char[]{'='}, 2);
                if (key.Length >= 2)
                {
                    XElement element = new XElement("entry",
                            new XAttribute("name", key[0].Trim()),
                            key[1]);
                    defaultAlternatives.Add(element);
                }
            }
        }
    }
}
