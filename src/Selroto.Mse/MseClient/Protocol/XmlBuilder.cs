/*
 * Serializes a DomNode tree to an XML string once, in the constructor, and exposes the result
 * through Xml. ToXml walks FirstChild/NextSibling links recursively. Below a depth limit it writes
 * a child count in place of the children, and it can indent with two spaces per level. The
 * constructor that takes an xml string walks that parsed document alongside the node tree and
 * emits only the children it names. AddXmlStart writes the opening tag and attributes and
 * self-closes a node that has neither children nor text. It returns true so callers skip the
 * content and AddXmlEnd. Text, attribute values and trailing text are escaped with
 * SecurityElement.Escape.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;

namespace Selroto.Mse.MseClient.Protocol
{
    /// <summary>
    /// This class is used to build a XML string from a VDOM tree of nodes.
    /// </summary>
    public class XmlBuilder
    {
        public string Xml { get; private set; }
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// The root is depth 0. With stopDepth 1, a root whose child A has 3 children yields
        /// "&lt;root&gt;&lt;A&gt;3 element&lt;/A&gt;&lt;/root&gt;".
        /// </summary>
        private int stopDepth = int.MaxValue;

        /// <summary>
        /// This constructor is used to build a complete VDOM tree to the depth wanted.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="depth"></param>
        public XmlBuilder(DomNode node, int depth) : this(node, depth, false)
        {            
        }

        //-----------------------------------------------------------------------------------

        public XmlBuilder(DomNode node) : this(node, int.MaxValue)
        {            
        }

        //-----------------------------------------------------------------------------------

        public XmlBuilder(DomNode node, int depth, bool pretty)
        {
            stopDepth = depth;
            ToXml(node, 0, pretty);
            // Xml is a snapshot taken after the whole walk. Nothing later appends to sb.
            Xml = sb.ToString();
        }

        //-----------------------------------------------------------------------------------

        /// <summary>
        /// This constructor is used to selectively add children of a node, typically to respond to a subscribe event.
        /// Unfortunately, the published XML needs to be parsed twice, once to inject the values into the VDOM and once
        /// to create an XML string of the requested nodes.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="xml"></param>
        public XmlBuilder(DomNode node, string xml)
        {
            var parser = XmlParser.VdomParser.Create(xml);
            // The first GetChild steps past the document root. The second tests whether there is a
            // nested element to select. If there is none, the node is serialized in full.
            parser.GetChild(); // Just to skip the root node...
            if (parser.GetChild())
            {
                // A node with no children and no text is written self-closed, so there is no
                // content to select.
                if (AddXmlStart(node))
                {
                    Xml = sb.ToString();
                    return;
                }
                // The node's own text goes before the selected children, as in ToXml.
                sb.Append(SecurityElement.Escape(node.ChildText));
                ToSubXml(parser, node);
                AddXmlEnd(node);
                Xml = sb.ToString();
            }
            else
            {
                ToXml(node, 0, false);
                Xml = sb.ToString();
            }
        }

        //-----------------------------------------------------------------------------------

        private void ToSubXml(XmlParser.VdomParser parser, DomNode node)
        {
            do
            {
                DomNode child;
                // Names in the parsed XML that have no matching entry in ChildMap are skipped.
                if (node.ChildMap.TryGetValue(parser.NodeName, out child))
                {
                    // If the parsed element has nested elements, only those are emitted. Otherwise
                    // the whole subtree of the matching child is written.
                    if (parser.GetChild())
                    {
                        if (!AddXmlStart(child))
                        {
                            sb.Append(SecurityElement.Escape(child.ChildText));
                            ToSubXml(parser, child);
                            AddXmlEnd(child);
                        }
                    }
                    else
                    {
                        // stopDepth stays at int.MaxValue here, so the child's subtree is written
                        // without a depth limit.
                        ToXml(child, 0, false);
                    }
                }
            } while (parser.NextSibling());
        }

        //-----------------------------------------------------------------------------------

        private void ToXml(DomNode node, int depth, bool pretty)
        {
            // The root gets no leading newline. A node at depth 2 is preceded by a newline and
            // four spaces.
            if (pretty && depth > 0)
            {
                sb.Append(Environment.NewLine).Append(' ', depth*2);
            }
            if (AddXmlStart(node))
            {
                return;
            }
            if (depth < stopDepth)
            {
                sb.Append(SecurityElement.Escape(node.ChildText));
                // Once a node has text, indentation is switched off for its whole subtree, so no
                // whitespace is inserted into mixed content.
                pretty &= string.IsNullOrEmpty(node.ChildText);
                for (DomNode child = node.FirstChild; child != null; child = child.NextSibling)
                {
                    ToXml(child, depth + 1, pretty);
                }
            }
            else
            {
                // Past the limit, the children are replaced by a count such as "3 element".
                sb.Append(node.ChildCount).Append(" element");
            }
            // The closing tag is put on its own line only when indentation is still on and
            // children were written.
            if (pretty && node.FirstChild != null)
            {
                sb.Append(Environment.NewLine).Append(' ', depth * 2);
            }
            AddXmlEnd(node);
        }

        //-----------------------------------------------------------------------------------

        private bool AddXmlStart(DomNode node)
        {
            sb.Append('<').Append(node.Tag);
            foreach (var attribute in node.Attributes)
            {
                sb.Append(' ').Append(attribute.Key).Append("=\"");
                sb.Append(SecurityElement.Escape(attribute.Value));
                sb.Append('\"');
            }
            // A self-closed tag still gets the node's trailing text, the same as AddXmlEnd gives
            // it after a closing tag.
            if (node.FirstChild == null && string.IsNullOrEmpty(node.ChildText))
            {
                sb.Append("/>").Append(SecurityElement.Escape(node.TrailingText));
                return true;
            }
            sb.Append('>');
            return false;
        }

        //-----------------------------------------------------------------------------------

        private void AddXmlEnd(DomNode node)
        {
            sb.Append("</").Append(node.Tag).Append('>');
            // TrailingText is the text that follows this element inside its parent, so it comes
            // after the closing tag.
            sb.Append(SecurityElement.Escape(node.TrailingText));
        }

        //-----------------------------------------------------------------------------------
    }

    //=======================================================================================
}
