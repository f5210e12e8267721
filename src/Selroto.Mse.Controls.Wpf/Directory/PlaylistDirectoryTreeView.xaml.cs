using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Linq;
using Selroto.Utilities.Wpf.DragDrop;
using Selroto.Controls.Wpf;
using Selroto.Mse.Directory;
using Selroto.Collections;
using Selroto.Collections.Trees;
using System.Windows.Controls.Primitives;
using System.IO;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Directory
{
    public partial class PlaylistDirectoryTreeView : UserControl, IDragSource, INotifyPropertyChanged
    {
        DragDropManager dndHandler;

        #region Constructor

        public PlaylistDirectoryTreeView()
        {
            InitializeComponent();
            // The directory is wired up only through DataContext changes. A directory set before
            // or after construction both reach PlaylistDirectoryChangedCallback.
            this.DataContextChanged += My_DataContextChanged;
            // Adding drag and drop support
            dndHandler = new DragDropManager(treeListView);
            // Adding the renaming functionality
            treeListView.RenameSelectedItems = new RenameCommand(treeListView, (item) => !PlaylistDirectory.IsReadOnly);
        }

        #endregion

        #region Events

        public event PlaylistDirectoryActionEventHandler DirectoryItemAction;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Members

        public Selroto.Mse.Directory.PlaylistDirectory PlaylistDirectory
        {
            get
            {
                // This is null whenever the DataContext is not a PlaylistDirectory. IsReadOnly and
                // CreateDragObject then dereference it.
                return this.DataContext as Selroto.Mse.Directory.PlaylistDirectory;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.PlaylistDirectory.IsReadOnly;
            }
        }

        public Selroto.Mse.Directory.PlaylistDirectoryItem SelectedItem
        {
            // This is null when nothing is selected or the selected node is not a
            // PlaylistDirectoryItem.
            get { return treeListView.SelectedItem as PlaylistDirectoryItem; }
        }

        internal TreeListView TreeView
        {
            get
            {
                return this.treeListView;
            }
        }

        #endregion

        #region IDragSources

        /// <summary>
        /// Method called when a drag and drop operation is started.
        /// </summary>
        /// <param name="input"> the object initiating the drag and drop operation (the selected items) </param>
        /// <param name="defaultOperation"> the requested drag and drop operation, i.e. copy or move </param>
        /// <returns>
        /// a drag and drop object allowing communication between drag and drop source and target
        /// </returns>
        public DragObject CreateDragObject(object input, DragDropOperation defaultOperation)
        {
            // Returning null refuses the drag. This method does so for null input, unsupported
            // input types and any read-only entry.
            if (null == input) return null;

            if (input is ICollection)
            {
                // This reads the host before the read-only check, so it needs a PlaylistDirectory
                // with a connection even when the drag is then refused.
                var connectedHost = this.PlaylistDirectory.MseConnection.ConnectedHost;
                // Cast requires every element to be a PlaylistDirectoryItem. A single read-only
                // entry blocks the whole multi-item drag.
                var playlistEntries = (input as ICollection).Cast<PlaylistDirectoryItem>();
                if (playlistEntries.Any(k=>k.IsReadOnly))
                {
                    return null;
                }

                return DragDropObjectCreator.DragObjectFromEntries(playlistEntries, connectedHost, defaultOperation);
            }
            else if (input is PlaylistDirectoryItem)
            {
                if ((input as PlaylistDirectoryItem).IsReadOnly)
                {
                    return null;
                }
                // A single item is wrapped in a one-element list so it takes the same collection
                // path and host lookup.
                var inputList = new ArrayList { input };
                return CreateDragObject(inputList, defaultOperation);
            }
            return null;
        }

        public object FilterSelection(object input, DragDropOperation operation)
        {
            // The selection is passed on unchanged.
            return input;
        }

        public DragDropOperation AllowedDragDropOperationsForSource()
        {
            // Only Move is offered, so this source never allows a copy.
            return DragDropOperation.Move;
        }

        public void DragDropOperationFinished(DragObject dragObject, DragDropOperation result)
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// This should be called when the binding of the PlaylistDirectoryTreeView
        /// has been changed. The events will be unhooked and rewired.
        /// </summary>
        private static void PlaylistDirectoryChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var treeView = obj as PlaylistDirectoryTreeView;
            if (null == treeView) return;

            var playlistDirOld = args.OldValue as PlaylistDirectory;
            var playlistDirNew = args.NewValue as PlaylistDirectory;
            // The handler is removed from the old directory before it is added to the new one.
            // Without this, a replaced directory keeps refreshing this tree.
            if (playlistDirOld != null)
                playlistDirOld.PropertyChanged -= treeView.PlaylistDir_PropertyChanged;

            if (playlistDirNew != null)
                playlistDirNew.PropertyChanged += treeView.PlaylistDir_PropertyChanged;

            // This reads the current DataContext, not args.NewValue. Root is reassigned only when
            // it differs, which avoids a needless rebuild.
            if (treeView.treeListView.Root != treeView.PlaylistDirectory.Root)
                treeView.treeListView.Root = treeView.PlaylistDirectory.Root;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Keep track of PropertyChanges on the PlaylistDirectory.
        /// </summary>
        private void PlaylistDir_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            // Only these three property names rebuild the tree. Other changes are ignored here.
            if (propertyName == "Root" || propertyName == "InvisibleRoot" || propertyName == "ResetSorting")
            {
                this.treeListView.RefreshTree();
            }
        }

        /// <summary>
        /// Handler for directory column header clicked event
        /// </summary>
        private void PlaylistDirTreeView_ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            this.treeListView.ColumnHeaderClicked(headerClicked, this.PlaylistDirectory);
        }

        /// <summary>
        /// Handler for when a directory node is opened
        /// </summary>
        /// <param name="sender"> the TreeListView where the event originated </param>
        /// <param name="args"> event args </param>
        private void DirectoryNodeOpened(TreeListView sender, NodeEventArgs args)
        {
            // A node that is not a PlaylistDirectoryItem becomes null, and no action event is
            // fired for it.
            FireDirectoryItemActionEvent(DirectoryAction.Opened, args.Node as PlaylistDirectoryItem);
        }

        /// <summary>
        /// Handler for when a directory node is selected
        /// </summary>
        /// <param name="sender"> the TreeListView where the event originated </param>
        /// <param name="args"> event args </param>
        private void DirectoryNodeSelected(TreeListView sender, NodeEventArgs args)
        {
            FireDirectoryItemActionEvent(DirectoryAction.Selected, args.Node as PlaylistDirectoryItem);

            // SelectedItem change notification is raised after DirectoryItemAction, even when that
            // event was skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
        }

        /// <summary>
        /// Convenience method to fire the DirectoryItemAction if subscribers exist
        /// </summary>
        private void FireDirectoryItemActionEvent(DirectoryAction action, PlaylistDirectoryItem selectedItem)
        {
            // Nothing is fired without a PlaylistDirectoryItem or without subscribers. The list
            // carries every selected item, not just the clicked one.
            if ((null != selectedItem) && (null != DirectoryItemAction))
            {
                var list = new List<PlaylistDirectoryItem>();
                foreach(var item in this.treeListView.SelectedItems)
                {
                    list.Add(item as PlaylistDirectoryItem);
                }
                DirectoryItemAction(this, new DirectoryItemActionEventArgs(selectedItem, list, action));
            }
        }

        /// <summary>
        /// Make sure that PlaylistDirectory is set as the DataContext
        /// even if it's not set while creating the object.
        /// </summary>
        private void My_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // DataContext values that are not a PlaylistDirectory, including null, are ignored
            // here.
            if (this.DataContext is PlaylistDirectory)
                PlaylistDirectoryChangedCallback(sender as DependencyObject, e);
        }

        #endregion
    }
}
