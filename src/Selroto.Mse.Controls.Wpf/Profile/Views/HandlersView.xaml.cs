/*
 * Code-behind for a view that shows handler view models in a list box and a tree view. It attaches
 * a drag-and-drop manager to each control and acts as their drag source, offering only move
 * operations. Two collection-view filters decide which handlers each control shows. The
 * constructor subscribes to the shared static DeleteHandler command events and Unloaded detaches
 * them: the preview event records the tree position of the item being deleted, and the executed
 * event then reselects whatever sits at that position. Double-clicking an item in either control
 * runs the edit command for its handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Profile.Commands;
using Selroto.Mse.Controls.Wpf.Profile.DragDrop;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.Wpf.DragDrop;
using TreeViewItem = System.Windows.Controls.TreeViewItem;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
    /// <summary>
    /// Interaction logic for HandlersView.xaml
    /// </summary>
    public partial class HandlersView : IDragSource
    {
        private DragDropManager vizHandlerDnd;
        private DragDropManager videoHandlerDnd;
        private int videoHandlerTreeViewSelectionIndexBeforeDelete;

        public HandlersView()
        {
            InitializeComponent();
            vizHandlerDnd = new DragDropManager(VizHandlerListBox);
            videoHandlerDnd = new DragDropManager(VideoHandlerTreeView);
            Unloaded += HandlersView_Unloaded;
            // These are static command events, so they keep a reference to this view until
            // HandlersView_Unloaded removes the handlers.
            ProfileCommands.DeleteHandler.Executed += DeleteHandler_Executed;
            ProfileCommands.DeleteHandler.PreviewExecuted += DeleteHandler_PreviewExecuted;
        }

        public bool IsReadOnly { get { return true; } }

        /// <summary>
        /// A single HandlerViewModel is wrapped in an ArrayList and passed back through the
        /// collection branch. A collection that contains any MvcpHandlerViewModel yields no drag
        /// object. Cast throws if any element is not a HandlerViewModel.
        /// </summary>
        public DragObject CreateDragObject(object input, DragDropOperation defaultOperation)
        {
            if (input == null)
            {
                return null;
            }
            if (input is ICollection)
            {
                var collection = (input as ICollection).Cast<HandlerViewModel>();
                if (collection.Any(obj => obj is MvcpHandlerViewModel)) return null;
                return collection.DragObjectFromEntries(string.Empty, defaultOperation);
            }
            if (input is HandlerViewModel)
            {
                var collection = new ArrayList { input };
                return CreateDragObject(collection, defaultOperation);
            }
            return null;
        }

        public object FilterSelection(object input, DragDropOperation operation)
        {
            return input;
        }

        public DragDropOperation AllowedDragDropOperationsForSource()
        {
            return DragDropOperation.Move;
        }

        public void DragDropOperationFinished(DragObject dobj, DragDropOperation operationNeeded)
        {
        }

        private void VizHandlerCollectionViewSourceFilter(object sender, FilterEventArgs e)
        {
            var handler = e.Item as HandlerViewModel;
            // Rejects handlers whose model name does not start with "viz_background". Items that
            // are not handlers keep their default acceptance.
            if (handler != null && !handler.Model.Name.StartsWith("viz_background"))
            {
                e.Accepted = false;
            }
        }

        private void VideoHandlerCollectionViewSourceFilter(object sender, FilterEventArgs e)
        {
            var handler = e.Item as HandlerViewModel;
            // Hides handlers whose model name equals their Type.
            if (handler != null && handler.Model.Name == handler.Type)
            {
                e.Accepted = false;
            }
        }

        void HandlersView_Unloaded(object sender, RoutedEventArgs e)
        {
            ProfileCommands.DeleteHandler.Executed -= DeleteHandler_Executed;
            ProfileCommands.DeleteHandler.PreviewExecuted -= DeleteHandler_PreviewExecuted;
        }

        void DeleteHandler_PreviewExecuted(object sender, ProfileCommandExecutedEventArgs e)
        {
            if (VideoHandlerTreeView.SelectedItem == e.Parameter)
            {
                // The index is saved only when the item being deleted is the tree's current
                // selection. Otherwise it is set to -1, which tells DeleteHandler_Executed to
                // leave the selection alone.
                videoHandlerTreeViewSelectionIndexBeforeDelete = VideoHandlerTreeView.Items.IndexOf(e.Parameter);
                return;
            }
            videoHandlerTreeViewSelectionIndexBeforeDelete = -1;
        }

        void DeleteHandler_Executed(object sender, ProfileCommandExecutedEventArgs e)
        {
            if (!VideoHandlerTreeView.HasItems || videoHandlerTreeViewSelectionIndexBeforeDelete < 0)
            {
                return;
            }
            // Clamps to the new last item. For example, deleting the last of 5 items saves index
            // 4; afterwards Count is 4, so index 3 is selected.
            int index = videoHandlerTreeViewSelectionIndexBeforeDelete >= VideoHandlerTreeView.Items.Count ? VideoHandlerTreeView.Items.Count - 1 : videoHandlerTreeViewSelectionIndexBeforeDelete;
            // ContainerFromIndex returns null when no container has been generated for that index,
            // and then nothing is selected.
            var itemContainer = VideoHandlerTreeView.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
            if (itemContainer != null)
            {
                itemContainer.IsSelected = true;
            }
        }
        private void VizHandlerListBoxItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = ((System.Windows.Controls.ListBoxItem)sender).Content as HandlerViewModel;
            EditHandler(vm);
        }

        private void VideoHandlerTreeViewItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = ((TreeViewItem)sender).DataContext as HandlerViewModel;
            EditHandler(vm);
        }

        private void EditHandler(HandlerViewModel data)
        {
            // The value is null when the clicked item's content or DataContext is not a
            // HandlerViewModel.
            if (data == null) return;
            ProfileCommands.EditHandler.Execute(data);
        }
    }
}
