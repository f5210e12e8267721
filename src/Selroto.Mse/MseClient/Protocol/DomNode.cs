/*
 * Holds an in-memory XML element tree in which every node keeps its children both in a doubly
 * linked sibling list, for document order, and in a map keyed by Name. Name is the name attribute
 * when set and the tag otherwise. Nodes are built recursively from a VdomParser. InsertChild,
 * ReplaceChild, RemoveChild and SetAttribute keep the map and the links in step, adding a "#n"
 * suffix through UniquifyChildName when a sibling already holds a name. GetChild resolves
 * slash-separated paths through the maps, and failed lookups of a named child raise DomException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Collections.Trees;


namespace Selroto.Mse.MseClient.Protocol
{
    /// <summary>
    /// Thrown when a named child cannot be found or a name attribute contains a slash.
    /// </summary>
    class DomException : Exception
    {
        public DomException(string msg) : base(msg) { }
    }

    public class DomNode
    {

        /// <summary>
        /// Created lazily by the ChildMap getter; ChildCount reads the field directly so counting
        /// does not allocate a map.
        /// </summary>
        private Dictionary<string, DomNode> childMap;
        private readonly Dictionary<string, string> attributes = new Dictionary<string,string>();
        private DomNode parent;
        /// <summary>
        /// Ends of the sibling list; both are null when the node has no children.
        /// </summary>
        private DomNode firstChild;
        private DomNode lastChild;
        private DomNode nextSibling;
        private DomNode prevSibling;

        public DomNode(string xml)
        {
            var parser = VdomParser.Create(xml);
            parser.IgnoreEmptyChildText = true;   // No need for these in the dom tree as we do not allow mixed conmtent
            // With no XML or no element in it, the node gets empty Tag and text values and no
            // attributes, so its Name is empty too.
            if (!string.IsNullOrEmpty(xml) && parser.GetChild())
            {
                FromParser(parser);
            }
            else
            {
                ChildText = TrailingText = Tag = string.Empty;
            }
        }

        /// <summary>
        /// Reads the element the parser is positioned on, including its whole subtree.
        /// </summary>
        private DomNode(VdomParser parser)
        {
            FromParser(parser);
        }

        public DomNode FirstChild
        {
            get
            {
                return firstChild;
            }
        }

        public DomNode NextSibling
        {
            get
            {
                return nextSibling;
            }
        }

        public Dictionary<string, string> Attributes
        {
            get
            {
                return attributes;
            }
        }

        public int ChildCount
        {
            get
            {
                return childMap == null ? 0 : ChildMap.Count;
            }
        }

        public string Tag
        {
            get;
            private set;
        }

        public string ChildText
        {
            get;
            set;
        }

        public string TrailingText
        {
            get;
            set;
        }

        public string Name
        {
            get
            {
                string name;
                // The map key of a child is this value, so changing the name attribute on a node
                // with a parent must go through SetAttribute to keep the parent's map consistent.
                return attributes.TryGetValue("name", out name) ? name : Tag;
            }
            set
            {
                attributes["name"] = value;
            }
        }

        public Dictionary<string, DomNode> ChildMap
        {
            get
            {
                return childMap ?? (childMap = new Dictionary<string, DomNode>());
            }
        }

        public string GetAttribute(string name)
        {
            string attr;
            return attributes.TryGetValue(name, out attr) ? attr : string.Empty;
        }

        public void SetAttribute(string key, string value, out string changedValue)
        {
            changedValue = null;
            if (key.Equals("name"))
            {
                // Name attribute needs extra care
                if (value.Contains('/'))
                {
                    throw new DomException("slashes in name attributes are forbidden");
                }
                if (parent != null)
                {
                    // The entry under the old name is dropped first so the node does not collide
                    // with itself when the new name is checked.
                    parent.childMap.Remove(Name);
                    // Clearing the name falls back to the tag as key. If a sibling already uses
                    // the tag, a suffixed name is stored as the name attribute instead. In both
                    // cases changedValue reports the key actually used.
                    if (string.IsNullOrEmpty(value))
                    {
                        changedValue = Tag;
                        if (parent.ChildMap.ContainsKey(Tag))
                        {
                            changedValue = parent.UniquifyChildName(Tag);
                            Name = changedValue ?? value;
                            parent.childMap[Name] = this;
                        }
                        else
                        {
                            parent.childMap[Tag] = this;
                            attributes.Remove("name");
                        }
                    }
                    else
                    {
                        // For a taken name changedValue holds the suffixed name, e.g. "clip"
                        // becomes "clip#2"; otherwise it stays null and the requested name is
                        // used.
                        if (parent.ChildMap.ContainsKey(value))
                        {
                            changedValue = parent.UniquifyChildName(value);
                        }
                        Name = changedValue ?? value;
                        parent.childMap[Name] = this;
                    }
                }
                else
                {
                    // Without a parent there is no map to update, so the value is stored as given.
                    Name = value;
                }
            }
            else
            {
                // no empty attributes allowed
                if (string.IsNullOrEmpty(value))
                {
                    attributes.Remove(key);
                }
                else
                {
                    attributes[key] = value;
                }
            }
        }

        public DomNode InsertChild(string xml, string sibling, Where where, out string uniquifiedName)
        {
            return InsertChild(new DomNode(xml), sibling, where, out uniquifiedName);
        }

        public DomNode InsertChild(DomNode node, string sibling, Where where, out string uniquifiedName)
        {
            DomNode siblingNode = null;
            // The sibling is looked up before anything is changed, so a missing sibling throws and
            // leaves this node untouched.
            if (@where == Where.Before || @where == Where.After)
            {
                if (!ChildMap.TryGetValue(sibling, out siblingNode))
                {
                    throw new DomException("What? Unable to find node: " + sibling);
                }
            }
            
            node.parent = this;
            // uniquifiedName tells the caller the name the node actually got, and stays null when
            // the original name was free.
            if (ChildMap.ContainsKey(node.Name))
            {
                node.Name = UniquifyChildName(node.Name);
                uniquifiedName = node.Name;
            }
            else
            {
                uniquifiedName = null;
            }
            ChildMap.Add(node.Name, node);

            if (@where == Where.Before)
            {
                // Before: the node goes between the sibling and its predecessor, and becomes
                // firstChild when the sibling was first.
                node.nextSibling = siblingNode;
                node.prevSibling = siblingNode.prevSibling;
                if (siblingNode.prevSibling != null)
                {
                    siblingNode.prevSibling.nextSibling = node;
                }
                else
                {
                    firstChild = node;
                }
                siblingNode.prevSibling = node;
            }
            else if (@where == Where.After)
            {
                node.prevSibling = siblingNode;
                node.nextSibling = siblingNode.nextSibling;
                if (siblingNode.nextSibling != null)
                {
                    siblingNode.nextSibling.prevSibling = node;
                }
                else
                {
                    lastChild = node;
                }
                siblingNode.nextSibling = node;

            }
            else if (@where == Where.Last)
            {
                // Last: appended after lastChild; on an empty list it becomes both first and last
                // child.
                if (lastChild != null)
                {
                    lastChild.nextSibling = node;
                }
                else if (firstChild == null)
                {
                    firstChild = node;
                }
                node.prevSibling = lastChild;
                lastChild = node;
            }
            else if (@where == Where.First)
            {
                // First: prepended before firstChild; on an empty list it becomes both first and
                // last child.
                if (firstChild != null)
                {
                    firstChild.prevSibling = node;
                }
                else if (lastChild == null)
                {
                    lastChild = node;
                }
                node.nextSibling = firstChild;
                firstChild = node;
            }
            return node;
        }
        public DomNode ReplaceChild(string xml, string name, out string uniquifiedName)
        {
            DomNode node;
            if (ChildMap.TryGetValue(name, out node))
            {
                // The existing node object is reloaded rather than replaced, so its parent and
                // sibling links are kept and it stays at the same position. It is removed from the
                // map first because the new XML may give it another name.
                ChildMap.Remove(node.Name);
                node.FromXml(xml);
                if (ChildMap.ContainsKey(node.Name))
                {
                    node.Name = UniquifyChildName(node.Name);
                    ChildMap.Add(node.Name, node);

                    uniquifiedName = node.Name;
                }
                else
                {
                    uniquifiedName = null;
                }
                ChildMap[node.Name] = node;
                return node;
            }
            throw new DomException("What? Unable to find node: " + name);
        }

        public void RemoveChild(string name)
        {
            DomNode child;
            if (ChildMap.TryGetValue(name, out child))
            {
                ChildMap.Remove(name);
                // Unlinks the child by joining its neighbours, moving firstChild or lastChild when
                // it sat at an end of the list.
                if (child.prevSibling != null)
                {
                    child.prevSibling.nextSibling = child.nextSibling;
                }
                else
                {
                    firstChild = child.nextSibling;
                }
                if (child.nextSibling != null)
                {
                    child.nextSibling.prevSibling = child.prevSibling;
                }
                else
                {
                    lastChild = child.prevSibling;
                }
                child.parent = null;
            }
            else
            {
                throw new DomException("What? Unable to find node: " + name);
            }
        }

        public DomNode GetChild(string path)
        {
            var current = this;
            // Empty segments are dropped, so "/a//b/" resolves a then b, and an empty path returns
            // this node.
            foreach (var elem in path.Split(new[]{'/'}, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!current.ChildMap.TryGetValue(elem, out current))
                {
                    return null;
                }
            }
            return current;
        }

        public IEnumerable<DomNode> EnumerateChildren()
        {
            for (var child = FirstChild; child != null; )
            {
                var next = child.NextSibling; // In case current node gets removed we get next before yeild
                yield return child;
                child = next;
            }
        }

        public IEnumerable<DomNode> EnumerateChildrenReverse()
        {
            for (var child = lastChild; child != null; )
            {
                var next = child.prevSibling; // In case current node gets removed we get next before yeild
                yield return child;
                child = next;
            }
        }

        private void FromXml(string xml)
        {
            // Drops the old children and attributes before parsing. If the XML holds no element,
            // the node is left with no children and no attributes.
            firstChild = lastChild = null;
            ChildMap.Clear();
            attributes.Clear();
            var parser = VdomParser.Create(xml);
            if (parser.GetChild())
            {
                FromParser(parser);
            }
        }

        private void FromParser(VdomParser parser)
        {
            Tag = parser.NodeTag;
            ChildText = parser.ChildText;

            // Aattributes
            for (var i = 0; i < parser.AttributeCount; i++ )
            {
                // A repeated attribute name keeps the last value read.
                attributes[parser.GetAttributeName(i)] = parser.GetAttributeValue(i);
            }

            // Children
            for (var ok = parser.GetChild(); ok; ok = parser.NextSibling())
            {
                // The child's constructor reads its own subtree from the same parser before the
                // loop moves on to the next sibling element.
                var child = new DomNode(parser);
                child.parent = this;
                if (firstChild == null)
                {
                    firstChild = child;
                }
                else
                {
                    lastChild.nextSibling = child;
                    child.prevSibling = lastChild;
                    // The first child meets an empty map and never needs a suffix; later children
                    // with a name already used by an earlier sibling are renamed.
                    if (ChildMap.ContainsKey(child.Name))
                    {
                        child.Name = UniquifyChildName(child.Name);
                    }
                }
                lastChild = child;
                ChildMap[child.Name] = child;
            }

            TrailingText = parser.GetTrailingText(true);
        }

        /// <summary>
        /// Strips any existing "#" suffix and counts up from 2 until the name is free. For "clip"
        /// with "clip" and "clip#2" taken, the result is "clip#3"; "clip#2" itself also yields
        /// "clip#3". A name that is free is returned unchanged.
        /// </summary>
        private string UniquifyChildName(string name)
        {
            var basename = name;
            var ix = name.LastIndexOf('#');
            if (ix >= 0)
            {
                basename = name.Substring(0, ix);
            }
            var instance = 2;
            while (ChildMap.ContainsKey(name))
            {
                name = basename + '#' + instance++;
            }
            return name;
        }
    }
}
