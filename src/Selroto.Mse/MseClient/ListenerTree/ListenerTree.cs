/*
 * Routes change notifications for a tree of slash-separated paths to the listeners registered
 * along those paths. Each node keys its children by path element and holds a multicast
 * VdomEventHandler and a list of weakly held ElementDispatcher objects. AddListener and GetChild
 * create nodes on demand, and AddDispatcher and RemoveDispatcher maintain the list on one node.
 * Notify walks an event's path from the root and gives every listening ancestor the event with the
 * path still below it. At the target, it turns renames, removals, inserts and replaces into events
 * for the affected descendants, using the carried XML. GetDispatcherAt and GetActivePaths read the
 * same tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selroto.Mse.MseClient.Protocol.Commands;
using Selroto.Collections.Trees;
using Selroto.Mse.ShowStructure;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.ListenerTree
{
    public class ListenerTree
    {
        /// <summary>
        /// Child nodes keyed by a single path element, so a node's position in the tree spells out
        /// its path.
        /// </summary>
        private readonly Dictionary<string, ListenerTree> children = new Dictionary<string, ListenerTree>();
        /// <summary>
        /// Dispatchers are held weakly, so registering one here does not keep it alive; entries
        /// whose Target has become null are skipped wherever the list is read.
        /// </summary>
        private readonly List<WeakReference> dispatchers = new List<WeakReference>();
        private string name;
        private event VdomEventHandler VDomEventHandler;

        public ListenerTree()
        {
            name = "entry";
        }

        private ListenerTree(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Find the dispatcher at the given path. If not found return null.
        /// In the event that there are multiple dispatchers at the same path the one that was registed first is returned.
        /// </summary>
        /// <param name="fullpath"></param>
        /// <returns></returns>
        public ElementDispatcher GetDispatcherAt(string fullpath)
        {
            // An empty path means the root itself, so the root's first live dispatcher is returned
            // without walking.
            if (string.IsNullOrEmpty(fullpath))
            {
                return GetDispatcher();
            }
            var path = fullpath.GetPathElements();
            var current = this;
            var offset = 0;
            // Each step descends one element and offers the rest of the path to the dispatchers on
            // that node. For elements a, b, c, the dispatchers at a get "b/c", at b get "c" and at
            // c get "". The first non-null answer wins, so a deeper node is reached only if no
            // dispatcher above it answers.
            foreach (var elem in path)
            {
                // A missing element ends the search with null, even if a dispatcher higher up
                // exists.
                if (!current.children.TryGetValue(elem, out current))
                {
                    return null;
                }
                offset++;
                foreach (var dispatcher in current.dispatchers)
                {
                    var target = dispatcher.Target;
                    if (target != null)
                    {
                        var disp = ((ElementDispatcher)target).GetDispatcherAtSubPath(string.Join("/", path, offset, path.Length - offset));
                        if (disp != null)
                        {
                            return disp;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the dispatcher as GetDispatcherAt does and returns its Receiver, or null when
        /// no dispatcher answers for the path.
        /// </summary>
        public object GetObjectAt(string fullpath)
        {
            var disp = GetDispatcherAt(fullpath);
            return disp == null ? null : disp.Receiver;
        }

        /// <summary>
        /// Find the ListenerTree that belongs to the given path and return it
        /// </summary>
        /// <param name="path">The path whose node to return</param>
        /// <param name="create">If true the node is created if it doesn't exists</param>
        /// <returns></returns>
        public ListenerTree GetChild(string path, bool create)
        {
            if (string.IsNullOrEmpty(path))
            {
                return this;
            }
            var current = this;
            
            foreach (var elem in path.GetPathElements())
            {
                ListenerTree child;

                if (!current.children.TryGetValue(elem, out child))
                {
                    // no child with this name
                    if (!create)
                    {
                        return null;    // not found
                    }
                    // Nodes created here start with no handler and no dispatcher; RemoveListener
                    // does not remove them again.
                    child = new ListenerTree(elem);
                    current.children.Add(elem, child);
                }
                current = child;
            }
            return current;
        }

        /// <summary>
        /// Creates the whole path if needed and returns the node, which a caller can then pass
        /// dispatchers to. Adding the same handler twice makes it run twice per event.
        /// </summary>
        public ListenerTree AddListener(string path, VdomEventHandler handler)
        {
            var node = GetChild(path, true);
            node.VDomEventHandler += handler;
            return node;
        }

        public void RemoveListener(string path, VdomEventHandler handler)
        {
            // An unknown path is ignored rather than created, and the node is left in place even
            // when its handler list becomes empty.
            var node = GetChild(path, false);
            if (node != null)
            {
                node.VDomEventHandler -= handler;
            }
        }

        /// <summary>
        /// Walks the event path from this node downward. Every node on the way that has a handler
        /// or dispatcher gets a copy of the event whose SubPath is the part of the path still below
        /// it. The node at the end of the path then receives the event, and renames, removals,
        /// inserts and replaces are spread further to its descendants.
        /// </summary>
        public void Notify(VDomEventArgs args)
        {
            var current = this;
            var last = this;
            var elements = args.FullPath.GetPathElements();
            var count = elements.Length;

            foreach (var elem in elements)
            {
                if (current.VDomEventHandler != null || current.dispatchers.Count > 0)
                {
                    // count is the number of elements not yet consumed. For elements a, b, c, the
                    // root gets "a/b/c" and node a gets "b/c". Node b gets "c", while node c is
                    // handled after the loop with an empty SubPath.
                    var subpath = string.Join("/", elements, elements.Length - count, count);
                    current.DispatchEvent(new VDomEventArgs(args.EventType, args.FullPath, subpath, args.Value, args.Name, args.Where, args.SourceCommand, args.Items));
                }
                last = current;
                // On a miss TryGetValue sets current to null, which is why last keeps the parent
                // for the sibling lookups below.
                if (!current.children.TryGetValue(elem, out current))
                {
                    // Only a miss on the final element can still matter. Listeners may be waiting
                    // under the element's new name although none exist under the old one.
                    if (count == 1)
                    {
                        if (args.EventType == VdomEventType.replaced)
                        {
                            var parser = VdomParser.Create(args.Value);
                            parser.GetChild();
                            // The replacing XML's root element has a different name, and listeners
                            // exist under that new name beside the old one. They are told of an
                            // insert at the sibling path built from the new name.
                            if (!parser.NodeName.Equals(elem) && last.children.TryGetValue(parser.NodeName, out current))
                            {
                                var path = args.FullPath.RemoveLastPathLevel().AddPath(parser.NodeName);
                                current.DispatchEvent(new VDomEventArgs(VdomEventType.inserted, path, string.Empty, args.Value, string.Empty));
                                current.XmlInsert(parser, path, args.SourceCommand);
                                return;
                            }
                        }
                        else if (args.EventType == VdomEventType.renamed)
                        {
                            // For a rename the value bytes carry the new name, so listeners under
                            // that name are told the element is now available.
                            if(last.children.TryGetValue(args.ValueString, out current))
                            {
                                var path = args.FullPath.RemoveLastPathLevel().AddPath(args.ValueString);
                                var notification = new VDomEventArgs(VdomEventType.available, path, string.Empty, null, string.Empty);
                                current.DispatchEvent(notification);
                                current.NotifySubTree(notification);
                            }
                        }
                    }
                    return; 
                }
                count--;
            }

            // The old node and all its descendants get removed events. Any node already registered
            // under the new name, taken from ValueString, and its descendants get available
            // events.
            if (args.EventType == VdomEventType.renamed)
            {
                // dispatch remove for old path and send available for new path
                var notification = new VDomEventArgs(VdomEventType.removed, args.FullPath, string.Empty, null, string.Empty, default(Where), args.SourceCommand);
                current.DispatchEvent(notification);
                current.NotifySubTree(notification);
                if (last.children.TryGetValue(args.ValueString, out current))
                {
                    var path = args.FullPath.RemoveLastPathLevel().AddPath(args.ValueString);
                    notification = new VDomEventArgs(VdomEventType.available, path, string.Empty, null, string.Empty);
                    current.DispatchEvent(notification);
                    current.NotifySubTree(notification);
                }

            }
            else if (args.EventType == VdomEventType.removed)
            {
                var notification = new VDomEventArgs(VdomEventType.removed, args.FullPath, string.Empty, null, string.Empty, default(Where), args.SourceCommand);
                current.DispatchEvent(notification);
                current.NotifySubTree(notification);
            }
            else if (args.EventType == VdomEventType.inserted)
            {
                current.DispatchEvent(new VDomEventArgs(args.EventType, args.FullPath, string.Empty, args.Value, args.Name, args.Where, args.SourceCommand, args.Items));
                // The first GetChild enters the inserted element and the second moves to its first
                // child. When the element has children, they are matched against this node's
                // children by XmlInsert.
                var parser = VdomParser.Create(args.Value);
                parser.GetChild();
                if (parser.GetChild())  // Only notify children if there actually exists some
                {
                    current.XmlInsert(parser, args.FullPath, args.SourceCommand);
                }
            }
            else if (args.EventType == VdomEventType.replaced)
            {
                var parser = VdomParser.Create(args.Value);
                parser.GetChild();
                // The XML root keeps the node's own name, so this is an in-place replace. Children
                // that exist in the listener tree are re-sent as replaced, and those missing from
                // the new XML as removed, through XmlReplace.
                if (parser.NodeName.Equals(current.name))
                {
                    // it was changed directly on this node
                    current.DispatchEvent(new VDomEventArgs(VdomEventType.replaced, args.FullPath, string.Empty, args.Value, args.Name, args.Where, args.SourceCommand, args.Items));
                    if (current.children.Count > 0)
                    {
                        // Only notify children if there actually exists some
                        if (parser.GetChild())
                        {
                            current.XmlReplace(parser, args.FullPath, args.SourceCommand);
                        }
                    }
                }
                else
                {
                    // a child node has changed identity
                    var notification = new VDomEventArgs(VdomEventType.removed, args.FullPath, string.Empty, null, string.Empty, default(Where), args.SourceCommand);
                    current.DispatchEvent(notification);
                    current.NotifySubTree(notification);
                    // Listeners already waiting under the new element's name receive it as an
                    // insert at the path of that name, and their descendants as for an insert.
                    if (last.children.TryGetValue(parser.NodeName, out current))
                    {
                        var path = args.FullPath.RemoveLastPathLevel().AddPath(parser.NodeName);
                        current.DispatchEvent(new VDomEventArgs(VdomEventType.inserted, path, string.Empty, args.Value, args.Name));
                        if (parser.GetChild())
                        {
                            current.XmlInsert(parser, path, args.SourceCommand);
                        }
                    }
                }
            } 
            else
            {
                // the value has been changed
                current.DispatchEvent(new VDomEventArgs(args.EventType, args.FullPath, string.Empty, args.Value, args.Name, args.Where, args.SourceCommand, args.Items));
            }
        }

        /// <summary>
        /// Returns the first registered dispatcher that is still alive, or null when there are none
        /// or all have been collected.
        /// </summary>
        internal ElementDispatcher GetDispatcher()
        {
            foreach (var dispatcher in dispatchers)
            {
                var target = dispatcher.Target;
                if (target != null)
                {
                    return (ElementDispatcher)target;
                }
            }
            return null;
        }

        /// <summary>
        /// Return the list of paths that generate connectins paths
        /// </summary>
        /// <returns></returns>
        internal List<string> GetActivePaths()
        {
            // A node counts as active when it has a live dispatcher or a handler. The search stops
            // at the first active node on each branch, so descendants of an active node are not
            // listed. With listeners at /a, /a/b and /c/d the result is "/a" and "/c/d", or just
            // "/" when the root itself listens.
            var list = new List<string>();
            if (GetDispatcher() == null && VDomEventHandler == null)
            {
                GetActivePaths("/", list);
            }
            else
            {
                list.Add("/");
            }
            return list;
        }

        /// <summary>
        /// Ignores a dispatcher already in the list, comparing by reference, so one dispatcher
        /// receives each event on this node once.
        /// </summary>
        internal void AddDispatcher(ElementDispatcher dispatcher)
        {
            for (var i = 0; i < dispatchers.Count; i++)
            {
                if (dispatchers[i].Target == dispatcher)
                {
                    return;
                }
            }
            dispatchers.Add(new WeakReference(dispatcher));
        }

        /// <summary>
        /// Removes only the first matching entry; an unknown dispatcher is ignored.
        /// </summary>
        internal void RemoveDispatcher(ElementDispatcher dispatcher)
        {
            for (var i = 0; i < dispatchers.Count; i++)
            {
                if (dispatchers[i].Target == dispatcher)
                {
                    dispatchers.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Depth-first helper that appends the path of each topmost listening descendant; branches
        /// with no listeners anywhere add nothing.
        /// </summary>
        private void GetActivePaths(string path, List<string> list)
        {
            foreach (var child in children.Values)
            {
                if (child.GetDispatcher() == null && child.VDomEventHandler == null)
                {
                    child.GetActivePaths(path.AddPath(child.name), list);
                }
                else
                {
                    list.Add(path.AddPath(child.name));
                }
            }
        }

        private void DispatchEvent(VDomEventArgs args)
        {
            // The handler runs before the dispatchers, and dispatchers run in registration order.
            // Dispatchers are checked by Count, so dead entries still pass this test and are then
            // skipped by the Target check.
            if (VDomEventHandler != null || dispatchers.Count > 0)
            {
                if (VDomEventHandler != null)
                {
                    VDomEventHandler.Invoke(this, args);
                }
                foreach (var dispatcher in dispatchers)
                {
                    var target = dispatcher.Target;
                    if (target != null)
                    {
                        ((ElementDispatcher)target).OnVDomEvent(this, args);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the sibling elements at the parser's current level and matches each by name
        /// against this node's children. Each matching child with listeners gets an inserted event
        /// carrying that element's outer XML, and the method recurses into its child elements when
        /// the listener tree goes deeper there. Elements with no matching child are skipped.
        /// </summary>
        private void XmlInsert(VdomParser parser, string path, ICommand source)
        {
            do
            {
                ListenerTree child;
                if (children.TryGetValue(parser.NodeName, out child))
                {
                    if (child.VDomEventHandler != null || child.dispatchers.Count > 0)
                    {
                        child.DispatchEvent(new VDomEventArgs(VdomEventType.inserted, path.AddPath(child.name), string.Empty, parser.GetOuterXmlAsBytes(), child.name, default(Where), source));
                    }
                    if (child.children.Count > 0)
                    {
                        // Only notify children if there actually exists some
                        if (parser.GetChild())
                        {
                            child.XmlInsert(parser, path.AddPath(child.name), source);
                        }
                    }
                }
            }
            while (parser.NextSibling());
        }

        private void XmlReplace(VdomParser parser, string path, ICommand source)
        {
            // Starts as a copy of all children so entries can be struck off while iterating the
            // XML without changing children itself. Whatever remains afterwards had listeners but
            // no element in the new content.
            Dictionary<string, ListenerTree> orphans = new Dictionary<string, ListenerTree>(children);
            do
            {
                ListenerTree child;
                if (children.TryGetValue(parser.NodeName, out child))
                {
                    orphans.Remove(parser.NodeName);
                    if (child.VDomEventHandler != null || child.dispatchers.Count > 0)
                    {
                        child.DispatchEvent(new VDomEventArgs(VdomEventType.replaced, path.AddPath(child.name), string.Empty, parser.GetOuterXmlAsBytes(), child.name, Where.Last, source));
                    }
                    if (child.children.Count > 0)
                    {
                        // Only notify children if there actually exists some
                        if (parser.GetChild())
                        {
                            child.XmlReplace(parser, path.AddPath(child.name), source);
                        }
                    }
                }
            }
            while (parser.NextSibling());

            foreach (var child in orphans)
            {
                // The orphan's handlers and dispatchers are told here, while its whole subtree,
                // dispatchers included, is notified below.
                child.Value.DispatchEvent(new VDomEventArgs(VdomEventType.removed, path.AddPath(child.Key), string.Empty, null, string.Empty));
                child.Value.NotifySubTree(new VDomEventArgs(VdomEventType.removed, path.AddPath(child.Key), string.Empty, null, string.Empty));
            }
        }

        /// <summary>
        /// Depth-first: each descendant gets the event with its own name appended to the parent's
        /// FullPath, before its own children are visited. Items is not copied into the new
        /// arguments.
        /// </summary>
        private void NotifySubTree(VDomEventArgs args)
        {
            foreach (var child in children.Values)
            {
                var vdomEventArgs = new VDomEventArgs(args.EventType, args.FullPath.AddPath(child.name), args.SubPath, args.Value, args.Name, args.Where, args.SourceCommand);
                child.DispatchEvent(vdomEventArgs);
                child.NotifySubTree(vdomEventArgs);
            }
        }
    }
}
