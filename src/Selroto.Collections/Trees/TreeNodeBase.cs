/*
 * Keeps a tree of nodes where each node holds its children in a caller-supplied list, a parent
 * link, and its own cached index in that parent's list. The cached index drives sibling lookup,
 * which in turn drives depth-first navigation forward and backward, with optional wrap-around at
 * the root. AddChild and RemoveChild set the child's Parent and then update the list through the
 * Internally methods, which keep indexes current and raise HasItems and CollectionChanged
 * notifications. Property-change handlers are stored on a NotifyPropertyChangedBase whose sender
 * is this node.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Selroto.Collections.Trees {
    public class TreeNodeBase : INotifyCollectionChanged, INotifyPropertyChanged {
        IList internalChildren;
        NotifyPropertyChangedBase notifier;

        TreeNodeBase parent;

        /// <summary>
        /// Without a supplied container the children live in an ArrayList.
        /// </summary>
        public TreeNodeBase () : this(new ArrayList()) {
        }

        /// <summary>
        /// -1 means the node is not in any parent's child list.
        /// </summary>
        int index = -1;
        public TreeNodeBase (IList childContainer) {
            internalChildren = childContainer;
            notifier = new NotifyPropertyChangedBase() { Sender = this };
        }

        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <summary>
        /// Subscriptions are passed on to the notifier, so the events it raises reach these
        /// handlers.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged {
            add {
                Notifier.PropertyChanged += value;
            }
            remove {
                Notifier.PropertyChanged -= value;
            }
        }

        /// <summary>
        /// Starting from the root node with level 0.
        /// </summary>
        public virtual int Level { get; set; }

        /// <summary>
        /// Index in the parent nodes internal children list, aka not necessary within Parent's children.
        /// </summary>
        public virtual int Index {
            get { return index; }
            set { index = value; }
        }
        
        public virtual TreeNodeBase Parent {
            get { return parent; }
            set { Notifier.Set(ref parent, value); }
        }
        public virtual IEnumerable SubNodes { get { return Children; }}
        public virtual bool    HasItems { get { return Children.Count > 0; } }

        public virtual TreeNodeBase FirstChild {
            get { return HasItems ? Children[0] as TreeNodeBase : null; } 
        }

        public virtual TreeNodeBase LastChild {
            get { return HasItems ? Children[Children.Count - 1] as TreeNodeBase : null; }
        }

        public virtual TreeNodeBase NextSibling {
            get {
                // Uses the cached index rather than searching the parent: with index 2 among 4
                // children this returns Children[3], and with index 3 it returns null.
                return index == -1 || Parent == null || index >= Parent.Children.Count - 1
                    ? null
                    : Parent.Children[index + 1] as TreeNodeBase;
            }
        }

        public virtual TreeNodeBase PreviousSibling {
            get {
                // The first child (index 0) has no previous sibling.
                return index <= 0 || Parent == null || index >= Parent.Children.Count
                    ? null
                    : Parent.Children[index - 1] as TreeNodeBase;
            }
        }

        protected virtual IList Children { get { return internalChildren; } }

        protected virtual NotifyPropertyChangedBase Notifier { get { return notifier; } }

        /// <summary>
        /// Follows last children down to the deepest last descendant, or returns this node when it
        /// has no children.
        /// </summary>
        public virtual TreeNodeBase GetLastTreeNode() {
            var lastChild = LastChild;
            if (lastChild == null) return this;
            return lastChild.HasItems ? lastChild.GetLastTreeNode() : lastChild;
        }

        /// <summary>
        /// Pre-order step: first child, else next sibling, else the next sibling of the nearest
        /// ancestor that has one.
        /// </summary>
        public virtual TreeNodeBase GetNextTreeNode(bool wrap) {
            if (HasItems)
                return FirstChild;

            var sibling = NextSibling;
            if (sibling != null)
                return sibling;

            for (var p = Parent; p != null; p = p.Parent) {
                sibling = p.NextSibling;
                if (sibling != null)
                    return sibling;

                // If there are no more siblings, and this parent is the root, return the current parent if wrapping was specified.
                if (wrap && p.Parent == null)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// Reverse of GetNextTreeNode: the previous sibling's deepest last descendant, otherwise
        /// the parent.
        /// </summary>
        public virtual TreeNodeBase GetPreviousTreeNode(bool wrap) {
            var prevSibling = PreviousSibling;

            // if there is a prev sibling, return the last of its recursive children
            if (prevSibling != null)
                return prevSibling.GetLastTreeNode();

            // if there is no prev sibling return parent (unless there is no parent)
            if (Parent != null)
                return Parent;

            // if there is no prev sibling and no parent; wrap if enabled
            if(wrap)
            {
                // On a root with children, wrapping yields the last node of the whole tree; a
                // childless root has nowhere to wrap and gets null.
                var lastChild = GetLastTreeNode();
                return lastChild != this 
                    ? lastChild 
                    : null;
            }

            return null;
        }

        public virtual void AddChild(TreeNodeBase child) {
            if (child == null) return;
            // The parent link is set before the list is changed, so Parent setter notifications
            // run while the child is not yet in Children.
            child.Parent = this;
            AddChildInternally(child);
        }

        public virtual void RemoveChild(TreeNodeBase child) {
            if (child == null) return;

            // The parent link is cleared only if it points here, so a child already moved
            // elsewhere keeps its new parent.
            if (child.Parent == this)
                child.Parent = null;

            RemoveChildInternally(child);
        }

        protected virtual void AddChildInternally (TreeNodeBase child) {
            // Skipping an existing child prevents duplicates and keeps its index unchanged.
            if (Children.Contains(child)) return;

            // IList.Add returns the new position, which becomes the child's cached index and the
            // index reported in the event.
            WrapChildManipulation(child, ch => ch.index = Children.Add(ch));

            FireCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, child, child.index));
        }

        protected virtual void RemoveChildInternally (TreeNodeBase child) {
            if (!Children.Contains(child)) return;

            var oldIndex = child.index;
            // The index is cleared before removal so the detached node reports no siblings.
            child.index = -1;

            WrapChildManipulation(child, ch => Children.Remove(ch));
            // The later siblings moved up one place; their indexes follow so sibling links stay right.
            for (var i = oldIndex; i < Children.Count; i++)
                ((TreeNodeBase)Children[i]).index = i;
            
            FireCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, child, oldIndex));
        }

        /// <summary>
        /// Runs the list change and raises HasItems only when the child count moves between zero
        /// and non-zero; subclasses override it to compare other derived values around the same
        /// change.
        /// </summary>
        protected virtual void WrapChildManipulation(TreeNodeBase child, System.Action<TreeNodeBase> action) {
            var oldHasItems = HasItems;
            action(child);
            if (oldHasItems != HasItems) {
                Notifier.FirePropertyChanged("HasItems");
            }
        }

        /// <summary>
        /// Raised after the list and the indexes are updated, with the index the child had or now
        /// has.
        /// </summary>
        protected virtual void FireCollectionChangedEvent (NotifyCollectionChangedEventArgs args) {
            if (CollectionChanged != null) {
                CollectionChanged(this, args);
            }
        }
    }
}
