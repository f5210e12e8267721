/*
 * Builds a UI-oriented tree node on top of TreeNodeBase, adding expanded, selected, visible,
 * enabled and focus flags that raise property-change notifications through the inherited Notifier.
 * Several properties are computed from other nodes: HasCollapsedAncestor is read from the
 * ancestors, and HasVisibleItems from the children. Setters that change those inputs also raise
 * change events on the affected relatives, because nothing else would tell listeners that a
 * derived value has moved. Reparenting through ParentNode goes through the overridden Parent
 * setter and the base child-list methods, so sibling indexes and collection events stay
 * consistent.
 */
using System.Collections;
using System.Linq;

namespace Selroto.Collections.Trees
{
    /// <summary>
    /// Flags default to false except visibility and enablement, which Init sets to true in both
    /// constructors.
    /// </summary>
    public class DefaultTreeNode : TreeNodeBase, ITreeNode {
        bool isVisible;
        bool isEnabled;

        bool isExpanded;
        bool isSelected;

        bool wantFocus;

        public DefaultTreeNode () {
            Init();
        }

        public DefaultTreeNode(IList childContainer) : base(childContainer) {
            Init();
        }

        public virtual bool IsExpandable {
            get { return true; }
        }

        public virtual bool IsExpanded {
            get { return isExpanded; }
            set {
                // Every descendant computes HasCollapsedAncestor through this node, so each one is
                // told to re-read it, not just the direct children.
                Notifier.Set(ref isExpanded, value);
                foreach (var child in SubNodes.OfType<DefaultTreeNode>())
                {
                    FireHasCollapsedAncestorChanged(child);
                }
            }
        }

        /// <summary>
        /// Only stores the flag and notifies; selecting one node does not clear selection on
        /// others.
        /// </summary>
        public virtual bool IsSelected {
            get { return isSelected; }
            set {
                Notifier.Set(ref isSelected, value);
            }
        }

        /// <summary>
        /// Read-only here; Init sets it to true and no member in this class changes it.
        /// </summary>
        public virtual bool IsEnabled {
            get { return isEnabled; }
        }

        public virtual bool IsVisible {
            get { return isVisible; }
            set {
                // The parent's HasVisibleItems is read before and after the change so the parent
                // fires only if its answer flips, e.g. the last visible child becoming hidden.
                var oldHasVisibleItems = ParentNode != null ? ParentNode.HasVisibleItems : false;
                Notifier.Set(ref isVisible, value);
                if(ParentNode != null && oldHasVisibleItems != ParentNode.HasVisibleItems)
                {
                    ((DefaultTreeNode)ParentNode).Notifier.FirePropertyChanged("HasVisibleItems");
                }
            }
        }

        public virtual bool WantFocus {
            get
            {
                return wantFocus;
            }
            set {
                Notifier.Set(ref wantFocus, value);
            }
        }

        public virtual bool CanBeFocused {
            get { return true; }
        }

        /// <summary>
        /// Returns true if ANY of this node's children are <see cref="IsVisible"/>, otherwise false.
        /// </summary>
        public virtual bool HasVisibleItems {
            // Checks only direct children, not deeper descendants.
            get { return SubNodes.OfType<ITreeNode>().Any(child=> child.IsVisible); }
        }

        public virtual ITreeNode FirstChild {
            get { return base.FirstChild as ITreeNode; }
        }

        public virtual ITreeNode LastChild {
            get { return base.LastChild as ITreeNode; }
        }

        public virtual ITreeNode NextSibling {
            get { return base.NextSibling as ITreeNode; }
        }

        public virtual ITreeNode PreviousSibling {
            get { return base.PreviousSibling as ITreeNode; }
        }

        /// <summary>
        /// Walks up recursively: with the root expanded and its child collapsed, every node under
        /// that child returns true.
        /// </summary>
        public virtual bool HasCollapsedAncestor { 
            get {
                if (ParentNode == null)
                {
                    return false;
                }
                return !ParentNode.IsExpanded || ParentNode.HasCollapsedAncestor;
            }
        }

        public virtual ITreeNode ParentNode {
            get { return Parent as ITreeNode; }
            // Detaches from the old parent's list first, then assigns Parent (raising its events),
            // then joins the new parent's list; a value that is not a TreeNodeBase leaves the node
            // with no parent.
            set {
                (Parent as DefaultTreeNode)?.RemoveChildInternally(this);
                Parent = value as TreeNodeBase;
                (Parent as DefaultTreeNode)?.AddChildInternally(this);
            }
        }

        /// <summary>
        /// Only the setter is overridden; reads go to the base getter.
        /// </summary>
        public override TreeNodeBase Parent {
            set {
                // The old ancestor state is captured before the base assignment because afterwards
                // it reflects the new parent chain.
                var oldCollapsed = HasCollapsedAncestor;
                var oldParent = Parent;
                base.Parent = value;
                if (oldCollapsed != HasCollapsedAncestor)
                {
                    // Starts at this node and recurses, so the whole subtree learns that its
                    // collapsed-ancestor state changed.
                    FireHasCollapsedAncestorChanged(this);
                }
                if (oldParent != Parent)
                {
                    Notifier.FirePropertyChanged("ParentNode");
                }
            }
        }

        public virtual ITreeNode GetLastTreeNode () {
            return base.GetLastTreeNode() as ITreeNode;
        }

        public virtual ITreeNode GetNextTreeNode (bool wrap) {
            return base.GetNextTreeNode(wrap) as ITreeNode;
        }

        public virtual ITreeNode GetPreviousTreeNode (bool wrap) {
            return base.GetPreviousTreeNode(wrap) as ITreeNode;
        }

        /// <summary>
        /// An argument that is not a TreeNodeBase becomes null in the cast, and the base method
        /// then does nothing.
        /// </summary>
        public virtual void AddChild(ITreeNode child) {
            base.AddChild(child as TreeNodeBase);
        }

        public virtual void RemoveChild(ITreeNode child) {
            base.RemoveChild(child as TreeNodeBase);
        }

        /// <summary>
        /// Extends the base hook so adding or removing a child also reports a change to
        /// HasVisibleItems, e.g. adding the first visible child.
        /// </summary>
        protected override void WrapChildManipulation(TreeNodeBase child, System.Action<TreeNodeBase> action) {
            var oldHasVisibleItems = HasVisibleItems;
            base.WrapChildManipulation(child, action);
            if (oldHasVisibleItems != HasVisibleItems) {
                Notifier.FirePropertyChanged("HasVisibleItems");
            }
        }  

        /// <summary>
        /// Recursion visits only DefaultTreeNode descendants; children of other types, and anything
        /// below them, are skipped.
        /// </summary>
        static void FireHasCollapsedAncestorChanged (DefaultTreeNode node) {
            node.Notifier.FirePropertyChanged("HasCollapsedAncestor");
            foreach (var child in node.SubNodes.OfType<DefaultTreeNode>())
            {
                FireHasCollapsedAncestorChanged(child);
            }
        }

        void Init () {
            isVisible = true;
            isEnabled = true;
        }
    }
}
