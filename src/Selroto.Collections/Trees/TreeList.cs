/*
 * Keeps a flat, observable list of rows that mirrors a tree: the visible nodes under expanded
 * branches, in depth-first order, with the root itself never shown. Setting Root or
 * IndentationPolicy rebuilds the list through InsertSubTree, which also subscribes to each
 * inserted node's property changes and to each expanded node's child collection.
 * NodePropertyChanged then reacts to expansion and visibility changes, and
 * Elements_CollectionChanged reacts to children being added, removed, moved or replaced, each
 * patching only the affected block of rows. Row positions are found by walking the tree in order
 * to the next visible node and looking up its row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Selroto.Collections.Trees
{
    public class TreeList
    {
        /// <summary>
        /// The tree's top node; it is never a row, and every walk up the tree stops at it.
        /// </summary>
        private ITreeNode root;
        /// <summary>
        /// Stays IndentAsUnderlyingStructure, the enum's first value, until it is set.
        /// </summary>
        private TreeListIndentationPolicy indentPolicy;
        /// <summary>
        /// FindIndexAfterSubTree relies on each node's descendant rows directly following its own
        /// row.
        /// </summary>
        private ObservableCollection<ITreeNode> rows = new ObservableCollection<ITreeNode>();

        public TreeList()
        { }

        /// <summary>
        /// Builds the rows for root at once, using the default indentation policy.
        /// </summary>
        public TreeList(ITreeNode root)
        {
            Root = root;
        }

        /// <summary>
        /// Forwards property changes only from nodes that are visible when the change is handled,
        /// so a node's own change to hidden is not forwarded.
        /// </summary>
        public event PropertyChangedEventHandler TreeNodeChanged;

        public ObservableCollection<ITreeNode> Rows
        {
            get { return rows; }
        }

        /// <summary>
        /// Write-only; each assignment drops the listeners on the old tree and rebuilds rows from
        /// the new root's descendants, leaving the root itself out. Null just leaves the rows
        /// empty.
        /// </summary>
        public ITreeNode Root
        {
            set
            {
                ClearRows();
                root = value;
                if (root == null)
                {
                    return;
                }
                InsertSubTree(root, 0, false);
            }
        }

        /// <summary>
        /// Changing the policy rebuilds every row so that each node's Level is recomputed.
        /// </summary>
        public TreeListIndentationPolicy IndentationPolicy
        {
            get { return indentPolicy; }
            set
            {
                indentPolicy = value;
                ClearRows();
                if (root != null)
                {
                    InsertSubTree(root, 0, false);
                }
            }
        }

        /// <summary>
        /// True only while an expand or collapse is changing Rows, so handlers of row changes can
        /// tell those changes apart.
        /// </summary>
        public bool IsExpandingOrCollapsing { get; private set; }

        internal int CalculateLevel(ITreeNode node)
        {
            if (node == null || node.ParentNode == null)
            {
                return 0;
            }

            if (IndentationPolicy == TreeListIndentationPolicy.IndentAsUnderlyingStructure)
            {
                return CalculateLevel(node.ParentNode) + 1;
            }

            return (node.IsVisible ? 1 : 0) + CalculateLevel(node.ParentNode);
        }

        /// <summary>
        /// Unsubscribes from the current tree before clearing, so the old tree's events no longer
        /// reach this list.
        /// </summary>
        private void ClearRows()
        {
            if (root != null)
            {
                RemoveListenersFromSubTree(root);
            }
            rows.Clear();
        }

        /// <summary>
        /// Top-down traverses the tree and performs an action on all nodes. 
        /// </summary>
        /// <param name="node">The node to start at.</param>
        /// <param name="action">The action to perform.</param>
        private void NodeAction(ITreeNode node, System.Action<ITreeNode> action)
        {
            if (node == null || action == null)
            {
                return;
            }

            action(node);

            // Descends into every expandable node, collapsed or not, so the levels of nodes
            // without rows are refreshed too.
            if (!node.IsExpandable)
            {
                return;
            }

            foreach (ITreeNode child in node.SubNodes)
            {
                NodeAction(child, action);
            }
        }

        /// <summary>
        /// An expand inserts the node's descendant rows; a collapse removes them while the node
        /// keeps its own row and listener.
        /// </summary>
        private void NodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((sender as ITreeNode).IsVisible && TreeNodeChanged != null)
            {
                TreeNodeChanged(sender, e);
            }

            if (e.PropertyName == "IsExpanded")
            {
                var node = (ITreeNode)sender;
                if (!node.IsExpandable)
                {
                    return;
                }
                // Set around the row changes only; a non-expandable node returns above without
                // touching it.
                IsExpandingOrCollapsing = true;

                if (node.IsExpanded)
                {
                    // A visible node gets its children right after its row. A hidden node in an
                    // expanded branch gets them where it would stand in tree order.
                    if (rows.Contains(node))
                    {
                        InsertSubTree(node, rows.IndexOf(node) + 1, false);
                    }
                    else if (!node.IsVisible)
                    {
                        // FindIndexToInsertNode skips the node's own children and places them
                        // before the next visible node in tree order. A visible node that has no
                        // row gets nothing inserted.
                        InsertSubTree(node, FindIndexToInsertNode(node), false);
                    }
                }
                else
                {
                    // Passing false keeps the node's own row and its property listener, removing
                    // only the descendant rows and their listeners.
                    RemoveSubTree(node, false);
                }

                IsExpandingOrCollapsing = false;
            }
            else if (e.PropertyName == "IsVisible")
            {
                var node = sender as ITreeNode;
                if (node.IsVisible)
                {
                    // Searching through the node's own children finds a hidden expanded node's
                    // descendant rows, which are already in place, so the node lands just before
                    // them.
                    ITreeNode nextVisibleSibling = TraverseToNextVisibleNode(node, true);
                    if (nextVisibleSibling != null)
                    {
                        int index = rows.IndexOf(nextVisibleSibling);
                        // If that next node has no row, the node is not inserted.
                        if (index != -1)
                        {
                            rows.Insert(index, node);
                        }
                    }
                    else
                    {
                        // No visible node follows in tree order, so the node goes last.
                        rows.Add(node);
                    }
                }
                else
                {
                    // Only the node's own row goes; the rows of its descendants stay.
                    rows.Remove(node);
                }

                if (IndentationPolicy == TreeListIndentationPolicy.DontIndentInvisibleGroups)
                {
                    // Every descendant's level counts this node's visibility, so the whole branch
                    // is recomputed, collapsed parts included.
                    NodeAction(sender as ITreeNode, n => n.Level = CalculateLevel(n));
                }
            }
        }

        #region Node Listening Magic

        /// <summary>
        /// Receives changes to the SubNodes of the expanded nodes subscribed in InsertSubTree;
        /// added nodes bring their expanded descendants with them and removed ones take theirs
        /// away.
        /// </summary>
        private void Elements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Reset carries no item lists, so the whole row list is rebuilt from the root.
                case NotifyCollectionChangedAction.Reset:
                    // react to replacing whole SubNodes collection:
                    Root = root;
                    return;
                case NotifyCollectionChangedAction.Add:
                    foreach (ITreeNode added in e.NewItems)
                    {
                        // Each added node's block goes before the next visible node after it in
                        // tree order, skipping its own children, or last.
                        InsertSubTree(added, FindIndexToInsertNode(added), true);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (ITreeNode removed in e.OldItems)
                    {
                        RemoveSubTree(removed, true);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:

                    // An unchanged position leaves the rows as they are.
                    if (e.NewStartingIndex == e.OldStartingIndex)
                    {
                        return;
                    }

                    foreach (ITreeNode movedNode in e.OldItems)
                    {
                        // Only visible moved nodes are rearranged, together with the rows of their
                        // descendants.
                        if (movedNode.IsVisible)
                        {
                            int rowsIndex = rows.IndexOf(movedNode);

                            //Number of rows the node occupies including subrows
                            int subRows = FindIndexAfterSubTree(rowsIndex) - rowsIndex;

                            ITreeNode nextVisibleSibling = TraverseToNextVisibleNode(movedNode, false);
                            //If there is not a next sibling, set index to after last row
                            int destRowIndex = nextVisibleSibling != null ? rows.IndexOf(nextVisibleSibling) : rows.Count;

                            // Moving down, the block's first row is moved to just before the
                            // destination subRows times, which keeps the block in order. Example:
                            // rows A, a1, B, C with A's two rows going before C at index 3 give
                            // a1, B, A, C and then B, A, a1, C.
                            if (rowsIndex < destRowIndex) // Node is moving down
                            {
                                for (int i = 0; i < subRows; i++)
                                {
                                    rows.Move(rowsIndex, destRowIndex - 1);
                                }
                            }
                            else if (rowsIndex > destRowIndex) // Node is moving up 
                            {
                                // Moving up, the block's rows are moved one by one to the
                                // destination in order. Example: rows B, A, a1 with A going to
                                // index 0 give A, B, a1 and then A, a1, B.
                                for (int i = 0; i < subRows; i++)
                                {
                                    rows.Move(rowsIndex + i, destRowIndex + i);
                                }
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Replace is handled as removal of the old nodes followed by insertion of the
                    // new ones.
                    foreach (ITreeNode removed in e.OldItems)
                    {
                        RemoveSubTree(removed, true);
                    }
                    foreach (ITreeNode added in e.NewItems)
                    {
                        InsertSubTree(added, FindIndexToInsertNode(added), true);
                    }
                    break;

                default: // Should never be reached.
                    throw new ArgumentOutOfRangeException("e.Action", "There is no case for: " + e.Action);

            }
        }
        #endregion

        /// <summary>
        /// Inserts the subTree into Rows at index startIndex. Returns the startIndex of the next subTree. If includeRoot
        /// is true, the node itself is inserted at startIndex followed by its descendants. If includeRoot is false,
        /// only the descendants of the node are inserted, starting at startIndex.
        /// </summary>
        /// <returns>Index of next node.</returns>
        private int InsertSubTree(ITreeNode node, int startIndex, bool includeRoot)
        {
            // When included, the node gets a property listener and, unless indentation is off, a
            // fresh Level; a hidden node adds no row, and its descendants take its place without
            // advancing the index.
            if (includeRoot)
            {
                node.PropertyChanged += NodePropertyChanged;
                if (IndentationPolicy != TreeListIndentationPolicy.NoAutoIndentation)
                {
                    node.Level = CalculateLevel(node);
                }

                if (node.IsVisible)
                {
                    rows.Insert(startIndex++, node);
                }

            }
            // Collapsed nodes get no collection listener and add no descendant rows. Example:
            // visible expanded A with visible child b and hidden expanded c holding visible d,
            // inserted at 5, gives A at 5, b at 6, d at 7, and returns 8.
            if (node.IsExpandable && node.IsExpanded)
            {
                node.CollectionChanged += Elements_CollectionChanged;
                foreach (ITreeNode subNode in node.SubNodes)
                {
                    startIndex = InsertSubTree(subNode, startIndex, true);
                }
            }

            return startIndex;
        }


        /// <summary>
        /// Undoes InsertSubTree for a node: its descendants lose their listeners and rows; with
        /// removeRoot the node also loses its property listener and, if it has one, its row.
        /// </summary>
        private void RemoveSubTree(ITreeNode node, bool removeRoot)
        {
            if (removeRoot)
            {
                node.PropertyChanged -= NodePropertyChanged;
            }

            // A non-expandable node has no descendants, so only its own row is removed, if
            // present.
            if (!node.IsExpandable)
            {
                rows.Remove(node);
                return;
            }
            node.CollectionChanged -= Elements_CollectionChanged;

            foreach (ITreeNode n in node.SubNodes)
            {
                // RemoveListenersFromSubTree follows only expanded branches, matching where
                // InsertSubTree subscribed.
                RemoveListenersFromSubTree(n);
            }

            // A hidden root is not a row, so the rows of its descendants are taken away one by
            // one below.
            int index = rows.IndexOf(node);
            if (index >= 0)
            {
                // The block runs from the node's row to the end of its contiguous descendant rows.
                // It is removed back to front so the indices still to be removed stay valid;
                // without removeRoot the node's own row is kept.
                int subNode = FindIndexAfterSubTree(index);
                if (!removeRoot)
                {
                    index++;
                }
                while ((subNode = subNode - 1) >= index)
                {
                    rows.RemoveAt(subNode);
                }
            }
            else if (!node.IsVisible)
            {
                // With no row to anchor a block, every row is checked for the node among its
                // ancestors.
                for (int i = rows.Count - 1; i >= 0; i--)
                {
                    if (IsAncestor(node, rows[i]))
                    {
                        rows.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the subscriptions made by InsertSubTree: a property listener on each node and a
        /// collection listener on each expanded expandable node.
        /// </summary>
        private void RemoveListenersFromSubTree(ITreeNode node)
        {
            node.PropertyChanged -= NodePropertyChanged;

            if (node.IsExpandable && node.IsExpanded)
            {
                node.CollectionChanged -= Elements_CollectionChanged;

                foreach (ITreeNode subNode in node.SubNodes)
                {
                    RemoveListenersFromSubTree(subNode);
                }
            }
        }

        /// <summary>
        /// Gives the row index before which a node's block belongs: the row of the next visible
        /// node after it in tree order, not counting its own children, or the end of the list.
        /// </summary>
        private int FindIndexToInsertNode(ITreeNode node)
        {
            if (rows.Count == 0)
            {
                return 0;
            }

            ITreeNode nextVisibleNode = TraverseToNextVisibleNode(node, false);
            if (nextVisibleNode != null)
            {
                return rows.IndexOf(nextVisibleNode);
            }

            return rows.Count;

        }

        /// <summary>
        /// Walks forward in depth-first order, entering only expanded nodes, until it meets a
        /// visible node. Only the first step may skip the start node's children; later steps always
        /// try to enter children. Example: from last child c of B, whose next sibling is C, the
        /// walk moves to C and, if C is hidden but expanded, on into C's first child.
        /// </summary>
        private ITreeNode TraverseToNextVisibleNode(ITreeNode node, bool includeChildren)
        {
            do
            {
                //Checks if has children and them
                if (includeChildren && node.IsExpandable && node.IsExpanded && node.FirstChild != null)
                {
                    node = node.FirstChild;
                }
                else
                {

                    if (node.NextSibling == null)
                    {
                        // Climbs until an ancestor has a next sibling; this expects the root among
                        // the node's ancestors.
                        while (node.ParentNode != root && node.ParentNode.NextSibling == null)
                        {
                            node = node.ParentNode;
                        }

                        // Reaching a direct child of the root with no next sibling means the end
                        // of the tree.
                        if (node.ParentNode == root || node.ParentNode.NextSibling == null)
                        {
                            return null;
                        }
                        node = node.ParentNode.NextSibling;
                    }
                    else
                    {
                        node = node.NextSibling;
                    }
                }
                includeChildren = true;
            } while (!node.IsVisible);

            return node;
        }

        /// <summary>
        /// Returns the next index in rows not a descendant child.
        /// </summary>
        /// <param name="index">The index of the parent node.</param>
        /// <returns>The index of the first node not a decendant child.</returns>
        private int FindIndexAfterSubTree(int index)
        {
            // Example: rows A, a1, a2, B, starting at index 0, give 3.
            ITreeNode possibleAncestor = rows[index++];
            while (index < rows.Count && IsAncestor(possibleAncestor, rows[index]))
            {
                index++;
            }

            return index;
        }

        /// <summary>
        /// Walks up from the node's parent, so a node is not its own ancestor; reaching the root
        /// ends the walk, and the root counts as the ancestor of every node below it.
        /// </summary>
        private bool IsAncestor(ITreeNode possibleAncestor, ITreeNode node)
        {
            node = node.ParentNode;

            while (node != root && node != possibleAncestor)
            {
                node = node.ParentNode;
            }

            return node == possibleAncestor;
        }
    }
}
