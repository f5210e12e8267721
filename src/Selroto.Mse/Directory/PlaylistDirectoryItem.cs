namespace Selroto.Mse.Directory
{
    using Selroto.Collections;
    using Selroto.Collections.Trees;
    using Selroto.Mse.Directory.Model;
    using Selroto.Utilities.DragDrop;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// View model for an item in a playlist directory tree. The children are kept in a
    /// sorted observable collection that mirrors the children of the directory item model.
    /// </summary>
    public class PlaylistDirectoryItem : DefaultTreeNode, IDraggableObject, IViewModel<IDirectoryItemModel>, IViewModelFactory<PlaylistDirectoryItem, IDirectoryItemModel>
    {
        /// <summary>The mos playlist identifier.</summary>
        private static readonly string MosPlaylistId = "mos";
        /// <summary>The collection wrapper</summary>
        private readonly CollectionWrapper<PlaylistDirectoryItem, IDirectoryItemModel> collectionWrapper;
        /// <summary>The playlist directory.</summary>
        private PlaylistDirectory playlistDirectory;
        /// <summary>The children.</summary>
        private SortedObservableCollection<PlaylistDirectoryItem> children;
        /// <summary>The directory item model.</summary>
        private IDirectoryItemModel directoryItemModel;
        /// <summary>True if this node is expanded.</summary>
        private bool isExpanded;
        /// <summary>True if the this node has been set to edit mode</summary>
        private bool isInEditMode;
        /// <summary>True if this node is visible.</summary>
        private bool isVisible = true;


        /// <summary>Initializes a new instance of the PlaylistDirectoryItem class.</summary>
        /// <param name="directory">The directory.</param>
        /// <param name="item">The item.</param>
        /// <param name="parent">The parent.</param>
        public PlaylistDirectoryItem(PlaylistDirectory directory, IDirectoryItemModel item, PlaylistDirectoryItem parent)
        {
            playlistDirectory = directory;
            directoryItemModel = item;
            // The handler keeps this view model reachable from the model for as long as the model
            // lives; nothing here unsubscribes it.
            item.PropertyChanged += Model_PropertyChanged;
            Parent = parent;
            // New nodes start expanded, so a freshly loaded tree shows every level.
            isExpanded = true;

            // The children share the directory's comparer; EnsureSortedElements reapplies it when
            // the directory's sorting changes.
            children = new SortedObservableCollection<PlaylistDirectoryItem>(PlaylistDirectory.Sorting);

            // The wrapper keeps the sorted view collection in step with the model's children,
            // building view models through CreateViewModel.
            collectionWrapper = new CollectionWrapper<PlaylistDirectoryItem, IDirectoryItemModel>(
                directoryItemModel.Children, children, this);
        }

        /// <summary>
        /// Occurs when the collection changes, either by adding or removing an item.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Subscribers are forwarded to the child collection, so changes are reported with
            // positions in sorted order.
            add { ChildCollection.CollectionChanged += value; }
            remove { ChildCollection.CollectionChanged -= value; }
        }

        /// <summary>Gets the item.</summary>
        public IDirectoryItemModel Model
        {
            get { return directoryItemModel; }
        }

        /// <summary>Gets the directory.</summary>
        public PlaylistDirectory PlaylistDirectory
        {
            get { return playlistDirectory; }
        }

        /// <summary>
        /// Gets a collection or other enumerable object that contains the child items of
        /// this data item.
        /// </summary>
        public override IEnumerable SubNodes
        {
            get { return ChildCollection; }
        }

        /// <summary>Gets the children elements.</summary>
        public ObservableCollection<PlaylistDirectoryItem> ChildCollection
        {
            get { return children; }
        }

        /// <summary>Gets the path (in the directory) fo this item.</summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return directoryItemModel.Path; }
        }

        /// <summary>Gets the name.</summary>
        public string Name
        {
            get { return directoryItemModel.Name; }
        }

        /// <summary>Gets or sets the description.</summary>
        public string Description
        {
            get
            {
                string s = directoryItemModel.Description;
                if (!string.IsNullOrEmpty(s))
                {
                    return s;
                }

                // A null or empty model description is shown as the placeholder, so the UI never
                // displays a blank name.
                return EmptyDescription;
            }

            set { directoryItemModel.Description = value; }
        }

        /// <summary>Gets the empty description.</summary>
        public virtual string EmptyDescription
        {
            get { return "Untitled playlist"; }
        }

        /// <summary>Gets the reference path.</summary>
        /// <value>The reference path.</value>
        public virtual string RefPath
        {
            get { return directoryItemModel.RefPath; }
        }

        /// <summary>
        /// Gets a value indicating whether this node is expanded. True if this node is
        /// expanded, false if not.
        /// </summary>
        public override bool IsExpanded
        {
            get { return isExpanded; }

            set
            {
                // Only a real change is passed on, so setting the same value raises no
                // notification.
                if (value != isExpanded)
                {
                    Notifier.Set(ref isExpanded, value, "IsExpanded");
                }
            }
        }

        /// <summary>Gets a value indicating whether this node is expandable.</summary>
        public override bool IsExpandable
        {
            get
            {
                // A model without a child collection, such as a reference leaf, can never expand.
                if (directoryItemModel == null || directoryItemModel.Children == null)
                {
                    return false;
                }

                // The root and "group" items expand even when empty, so an empty folder still
                // shows as a folder; other items need at least one child.
                return ParentNode == null || directoryItemModel.Tag == "group" || directoryItemModel.Children.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node can be focused. The node can be focused
        /// if ParentNode is not null.
        /// </summary>
        public override bool CanBeFocused
        {
            get { return Parent != null; }
        }

        /// <summary>Gets a value indicating whether this node is read only.</summary>
        public bool IsReadOnly
        {
            get
            {
                // An item named "mos" is read-only, and so is everything below it, through the
                // recursive check on the parent.
                if (Name == MosPlaylistId)
                {
                    return true;
                }

                var parent = ParentNode as PlaylistDirectoryItem;
                return parent != null && parent.IsReadOnly;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this node is editable. This is editable if this
        /// node is selected and also is not read only.
        /// </summary>
        public bool IsEditable
        {
            get { return IsSelected && !IsReadOnly; }
        }

        /// <summary>Gets or sets a value indicating whether this node is in edit mode.</summary>
        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set { Notifier.Set(ref isInEditMode, value, "IsInEditMode"); }
        }

        /// <summary>Gets a value indicating whether this node is visible.</summary>
        /// <value>True if this node is visible, false if not.</value>
        public override bool IsVisible
        {
            // A node that has items stays visible even when its own flag is off, so a parent of
            // visible children is never hidden.
            get { return isVisible || HasItems; }
            set { Notifier.Set(ref isVisible, value, "IsVisible"); }
        }

        /// <summary>
        /// Gets a value indicating whether this node has an ancestor that is collapsed.
        /// This can be used by visible control to modify the node visibility to collapsed.
        /// </summary>
        public override bool HasCollapsedAncestor
        {
            get
            {
                var pn = ParentNode;
                // The walk stops at the root or at the first collapsed ancestor. The root's own
                // state counts too, because the final test looks at the node where the loop
                // stopped.
                while (pn != null && pn.ParentNode != null && pn.IsExpanded)
                {
                    pn = pn.ParentNode;
                }

                return (pn != null && !pn.IsExpanded);
            }
        }

        /// <summary>Gets the index.  -1 if not under a proper directory.</summary>
        public override int Index
        {
            get
            {
                var parent = ParentNode as PlaylistDirectoryItem;
                // IndexOf is linear in the number of siblings, and NextSibling and PreviousSibling
                // each call Index more than once.
                return parent == null ? -1 : parent.ChildCollection.IndexOf(this);
            }
        }

        /// <summary>Gets the next sibling.</summary>
        public override ITreeNode NextSibling
        {
            get
            {
                var parent = ParentNode as PlaylistDirectoryItem;
                // Both -1 and the last index fail this test, so null comes back instead of an
                // out-of-range access.
                if (parent == null || Index + 1 >= parent.ChildCollection.Count)
                {
                    return null;
                }
                
                return parent.ChildCollection[Index + 1];
            }
        }

        /// <summary>Gets the previous sibling.</summary>
        public override ITreeNode PreviousSibling
        {
            get
            {
                var parent = ParentNode as PlaylistDirectoryItem;
                if (parent == null || Index < 1)
                {
                    return null;
                }

                return parent.ChildCollection[Index - 1];
            }
        }

        /// <summary>Gets the type of the draggable.</summary>
        public string DraggableType
        {
            get { return "directory"; }
        }

        /// <summary>Gets or sets the directory item model.</summary>
        protected IDirectoryItemModel DirectoryItemModel
        {
            get { return directoryItemModel; }
            set { directoryItemModel = value; }
        }

        /// <summary>Gets the children elements when using the TreeNode class.</summary>
        protected override IList Children
        {
            get { return ChildCollection; }
        }

        /// <summary>Creates the view model for the specified directory item model.</summary>
        /// <param name="entry">The directory item model to create the view model for.</param>
        /// <returns>The new view model.</returns>
        public virtual PlaylistDirectoryItem CreateViewModel(IDirectoryItemModel entry)
        {
            return new PlaylistDirectoryItem(PlaylistDirectory, entry, this);
        }

        /// <summary>Determines whether the given item is a descendent of this item.</summary>
        /// <param name="item">Maybe null.</param>
        /// <returns>
        /// True if this object is ancestor of the given item, false if not.
        /// </returns>
        public bool IsAncestorOf(object item)
        {
            var pdi = item as PlaylistDirectoryItem;
            if (pdi == null || pdi.Parent == null)
            {
                return false;
            }

            return this == pdi.Parent || IsAncestorOf(pdi.Parent);
        }

        /// <summary>
        /// Checks if the given object is a direct sibling of this item, meaning that it
        /// has the same parent.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// True if the given object is a sibling of this one, false otherwise.
        /// </returns>
        public bool IsSiblingOf(object item)
        {
            var pdi = item as PlaylistDirectoryItem;
            if (pdi == null || pdi == this)
            {
                return false;
            }

            return pdi.Parent == Parent;
        }

        /// <summary>Gets the last tree node.  Overridden due to performance.</summary>
        /// <returns>The last tree node.</returns>
        public override ITreeNode GetLastTreeNode()
        {
            PlaylistDirectoryItem currentItem = this;
            // This follows the last child at each level and stops at the first leaf that cannot
            // expand. An expandable node with no children is returned as it stands.
            while (currentItem.Children.Count > 0)
            {
                currentItem = currentItem.ChildCollection[currentItem.ChildCollection.Count - 1];

                if (!currentItem.IsExpandable)
                {
                    return currentItem;
                }
            }

            return currentItem;
        }

        /// <summary>Gets the next tree node.  Overridden for performance.</summary>
        /// <returns>The next tree node.</returns>
        public override ITreeNode GetNextTreeNode(bool wrap)
        {
            return GetNextTreeNode(wrap, false);
        }

        /// <summary>
        /// Gets the previous tree node.  Overridden for performance.
        /// </summary>
        /// <param name="wrap">Whether or not to wrap.</param>
        /// <returns>The previous tree node.</returns>
        public override ITreeNode GetPreviousTreeNode(bool wrap)
        {
            return GetPreviousTreeNode(wrap, false);
        }

        /// <summary>Turns this object into a string representation.</summary>
        /// <returns>A string that represents this object.</returns>
        public override string ToString()
        {
            // For debugging purposes
            return Description;
        }

        /// <summary>Ensure sorted elements.</summary>
        internal void EnsureSortedElements()
        {
            // Only set the Sorting value if it differs since this triggers a new
            // sort without checking if the sorting object differ (equals() is not
            // implemented for IComparer objects)
            if (children.Sorting == PlaylistDirectory.Sorting)
            {
                // Same comparer instance, so only a re-sort is needed; assigning Sorting would
                // also sort, but by reference it cannot tell that nothing changed.
                children.Sort();
            }
            else
            {
                children.Sorting = PlaylistDirectory.Sorting;
            }
            
            foreach (PlaylistDirectoryItem directoryItem in children)
            {
                // Only expandable children have sub-lists worth sorting, so leaves are skipped.
                if (directoryItem.IsExpandable)
                {
                    directoryItem.EnsureSortedElements();
                }
            }
        }

        /// <summary>
        /// Gets the next tree node.  Overridden for performance.
        /// </summary>
        /// <param name="wrap">Whether or not to wrap.</param>
        /// <returns>The next tree node.</returns>
        /// <param name="allowHidden">If hidden nodes should be taken into account when determining next node.</param>
        private ITreeNode GetNextTreeNode(bool wrap, bool allowHidden)
        {
            ITreeNode treeNode = InternalGetNextTreeNode(wrap);

            if (allowHidden)
            {
                return treeNode;
            }

            // If hidden nodes are not allowed, loop through to find the closest visible node
            while (treeNode != null)
            {
                if (treeNode.IsVisible)
                {
                    return treeNode;
                }

                // This TreeNode is the only visible node, so just return it
                if (treeNode == this)
                {
                    // If the walk wraps all the way back to this node, nothing else is visible, so
                    // this node is returned so that the loop ends.
                    return treeNode;
                }

                var item = treeNode as PlaylistDirectoryItem;
                // A node that is not a PlaylistDirectoryItem ends the search with null.
                treeNode = item == null ? null : item.InternalGetNextTreeNode(wrap);
            }
            
            return treeNode;
        }

        /// <summary>
        /// Gets the next tree node.  Overridden for performance.
        /// </summary>
        /// <param name="wrap">Whether or not to wrap to the beginning of the tree or not.</param>
        /// <returns>The next tree node.</returns>
        private ITreeNode InternalGetNextTreeNode(bool wrap)
        {
            // This is a depth-first order. Every expandable node with children goes to its first
            // child, whether or not it is expanded; visibility filtering is done by the caller.
            if (IsExpandable && ChildCollection.Count > 0)
            {
                return FirstChild;
            }

            if (NextSibling != null)
            {
                return NextSibling;
            }

            ITreeNode treeNode = ParentNode;
            // This climbs until some ancestor has a next sibling. An empty root has no parent,
            // so the climb is skipped for it.
            while (treeNode != null && treeNode.ParentNode != null)
            {
                if (treeNode.NextSibling != null)
                {
                    return treeNode.NextSibling;
                }

                treeNode = treeNode.ParentNode;
            }

            // At this point the root is the only TreeNode left.
            // Let's wrap to the beginning

            if (wrap)
            {
                // Wrapping returns the root itself, which GetNextTreeNode may then skip if it is
                // hidden.
                ITreeNode node = ParentNode;
                while (node != null && node.ParentNode != null)
                {
                    node = node.ParentNode;
                }

                return node;
            }

            return null;
        }

        /// <summary>
        /// Gets the previous tree node.  Overridden for performance.
        /// </summary>
        /// <param name="wrap">Whether or not to wrap.</param>
        /// <param name="allowHidden">If hidden nodes should be taken into account when determining next node.</param>
        /// <returns>The previous tree node.</returns>
        private ITreeNode GetPreviousTreeNode(bool wrap, bool allowHidden)
        {
            ITreeNode treeNode = InternalGetPreviousTreeNode(wrap);

            if (allowHidden)
            {
                return treeNode;
            }

            // If hidden nodes are not allowed, loop through to find the closest visible node
            while (treeNode != null)
            {
                if (treeNode.IsVisible)
                {
                    return treeNode;
                }

                // This TreeNode is the only visible node, so just return it
                if (treeNode == this)
                {
                    return treeNode;
                }

                var item = treeNode as PlaylistDirectoryItem;
                treeNode = item == null ? null : item.InternalGetPreviousTreeNode(wrap);
            }

            return treeNode;
        }

        /// <summary>
        /// Gets the previous tree node.  Overridden for performance.
        /// </summary>
        /// <param name="wrap">Whether or not to wrap.</param>
        /// <returns>The previous tree node.</returns>
        private ITreeNode InternalGetPreviousTreeNode(bool wrap)
        {
            if (PreviousSibling != null)
            {
                // Stepping back into an expandable sibling lands on its deepest last descendant,
                // the mirror image of the forward order.
                if (!PreviousSibling.IsExpandable)
                {
                    return PreviousSibling;
                }

                return PreviousSibling.GetLastTreeNode();
            }

            // previousSibling is null. If there is a parent, go there.
            if (ParentNode != null)
            {
                return ParentNode;
            }

            return null;
        }

        /// <summary>Handles the listener items modified events.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Property changed event information.</param>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Description is passed on, because only Description has a derived view property:
            // the empty-description fallback.
            if (e.PropertyName == "Description")
            {
                Notifier.FirePropertyChanged(e.PropertyName);
            }
        }
    }
}
