/*
 * Code-behind for a channel list in which handler entries can be dropped onto channels, and in
 * which each channel row holds its own nested list of outputs. Drops go through
 * CanDropRelativeToEntry and DropRelativeToEntry, which act on the ProfileConfigViewModel in
 * DataContext and require a selected profile. The mouse and selection handlers keep output
 * selection consistent. Outputs stay selected in at most one channel, and only while a single
 * channel is selected. Any output selection in other channels, or in all channels when several are
 * selected, is cleared through the row containers.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Selroto.Collections.Trees;
using Selroto.Mse.Controls.Wpf.Profile.DragDrop;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;
using Selroto.Utilities.Wpf.DragDrop;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
	/// <summary>
	/// Interaction logic for ChannelListView.xaml
	/// </summary>
	public partial class ChannelListView : UserControl, IDropTarget
	{
		private DragDropManager dndManager;

		public ChannelListView()
		{
			// Subscribed before InitializeComponent so that a DataContext assigned while the XAML
			// loads is also seen.
			DataContextChanged += ChannelListView_DataContextChanged;
			InitializeComponent();

			// Created after InitializeComponent because Channels only exists once the XAML has
			// loaded.
			dndManager = new ChannelListDragDropManager(Channels);

			Channels.PreviewMouseWheel += ChannelListView_PreviewMouseWheel;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			Channels.MergeItemContainerStyle(typeof(ListViewItem), "ListViewItemStyle");
		}

		/// <summary>
		/// Only the first dragged entry is checked, and it must be a HandlerViewModel.
		/// </summary>
		public bool CanDropRelativeToEntry(DragObject dragObject, object destinationEntry, Where insertionPoint, DragDropOperation dropOperation)
		{
			HandlerDragObject dragProfileObject = dragObject as HandlerDragObject;
			if(dragProfileObject == null)
			{
				return false;
			}

			if(dragProfileObject.Entries.Count < 1)
			{
				return false;
			}

			HandlerViewModel handlerViewModel = dragProfileObject.Entries[0] as HandlerViewModel;
			if(handlerViewModel == null)
			{
				return false;
			}

			ProfileConfigViewModel context = DataContext as ProfileConfigViewModel;
			if (context != null && context.SelectedProfile != null)
			{
				// Handle dragging over a non-channel. Indicate that we allow dropping.
				if (destinationEntry is ChannelListView)
				{
					return true;
				}
				else if (destinationEntry is ChannelViewModel)
				{
					// We're directly over a channel entry.
					if (insertionPoint == Where.Inside)
					{
						return true;
					}
					// Check for duplicates.
					ChannelViewModel toTarget = destinationEntry as ChannelViewModel;
					// Dropping beside a channel adds the handler to it as an output, so this is
					// refused when the channel already holds that handler.
					return !context.ChannelContainsHandler(toTarget.Model, handlerViewModel.Model);
				}
				else
				{
					AppLog.Info("Weird stuff in dnd: " + destinationEntry);
				}
			}

			return false;
		}

		/// <summary>
		/// Repeats the checks of CanDropRelativeToEntry. It returns None when nothing is added and
		/// Copy when the handler becomes a new channel or an output of an existing one.
		/// </summary>
		public DragDropOperation DropRelativeToEntry(DragObject dragObject, object destinationEntry, Where insertionPoint, DragDropOperation adjustedOperation)
		{
			DragDropOperation dropOperation = DragDropOperation.None;

			HandlerDragObject dragProfileObject = dragObject as HandlerDragObject;
			if(dragProfileObject == null)
			{
				return dropOperation;
			}

			if(dragProfileObject.Entries.Count < 1)
			{
				return dropOperation;
			}

			HandlerViewModel handlerViewModel = dragProfileObject.Entries[0] as HandlerViewModel;
			if(handlerViewModel == null)
			{
				return dropOperation;
			}

			ProfileConfigViewModel context = DataContext as ProfileConfigViewModel;
			if (context != null && context.SelectedProfile != null)
			{
				// We are dropping on an empty list, so we create a new channel.
				if(destinationEntry is ChannelListView)
				{
					context.AddChannelToSelectedProfile(handlerViewModel);
					return DragDropOperation.Copy;
				}
				else if (destinationEntry is ChannelViewModel)
				{
					if (insertionPoint == Where.Inside)
					{
						context.AddChannelToSelectedProfile(handlerViewModel);
						return DragDropOperation.Copy;
					}
					else
					{
						ChannelViewModel toChannel = destinationEntry as ChannelViewModel;
						toChannel.AddOutput(handlerViewModel);
						// Makes the channel that received the output the selected one.
						SelectChannel(toChannel);
						return DragDropOperation.Copy;
					}
				}
			}

			return dropOperation;
		}

		public DragDropOperation DetermineDropOperation(DragObject dragObject, object dropEntry, Where insertionPoint, DragDropOperation adjustedOperation)
		{
			return DragDropOperation.Copy;
		}

		public void CalculateInsertionPoint(object dragEntry, double elementHeight, double verticalPos, out Where insertionPoint)
		{
			insertionPoint = Where.After;
		}

		private static void UnselectAllInChildListView(ListViewItem item)
		{
			ListView child = item.FindVisualChild<ListView>();
			if (child != null)
			{
				child.UnselectAll();
			}
		}

		/// <summary>
		/// Depth-first search of the visual tree that returns the first ScrollViewer it finds, or
		/// null.
		/// </summary>
		private static DependencyObject GetScrollViewer(DependencyObject o)
		{
			if (o is ScrollViewer)
			{
				return o;
			}

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
			{
				var child = GetScrollViewer(VisualTreeHelper.GetChild(o, i));
				if (child != null)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Compares for exact equality, so Ctrl and Shift held together count as no modifier.
		/// </summary>
		private static bool KeyboardModifierActive()
		{
			// Note: We're skipping the Alt key here because this interferes with the ListView event.
			return Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift;
		}

		/// <summary>
		/// Scrolls a fixed 20 units per wheel event, whatever the size of Delta. For example, an
		/// offset of 100 with a Delta of 120 becomes 80. Marking the event handled stops the
		/// default wheel scrolling.
		/// </summary>
		private void ChannelListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			ScrollViewer scrollViewer = GetScrollViewer(Channels) as ScrollViewer;
			if (scrollViewer != null)
			{
				if (e.Delta > 0)
				{
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 20);
				}
				else
				{
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 20);
				}
			}
			e.Handled = true;
		}

		private void ChannelListView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Gives the channel column all width beyond 250. For example, a new width of 800 gives
			// 550.
			this.ChannelsColumn.Width = e.NewSize.Width - 250;
		}

		private void SelectChannel(ChannelViewModel channel)
		{
			ProfileConfigViewModel context = DataContext as ProfileConfigViewModel;
			if (context != null && context.SelectedProfile != null)
			{
				context.SelectedChannel = channel;
			}
		}

		private void ToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton button = sender as ToggleButton;
			if (button != null)
			{
				// When checked, channels use the template without outputs; when unchecked, the one
				// with outputs.
				if (button.IsChecked.Value)
				{
					this.ChannelsColumn.CellTemplate = Resources["ChannelCellTemplate"] as DataTemplate;
				}
				else
				{
					this.ChannelsColumn.CellTemplate = Resources["ChannelWithOutputsCellTemplate"] as DataTemplate;
				}
			}
		}

		private void ListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Finds the row under the click, so clicks inside a row's nested output list still
			// select that channel.
			ListViewItem item = (e.Source as DependencyObject).FindVisualAncestor<ListViewItem>();
			if (item != null)
			{
				// Without Ctrl or Shift, the click replaces the whole channel selection.
				if (!KeyboardModifierActive())
				{
					Channels.UnselectAll();
				}

				item.IsSelected = true;
				UpdateOutputSelection(item, e);
			}
		}

		private void UpdateOutputSelection(ListViewItem item, MouseButtonEventArgs e)
		{
			// With several channels selected, all outputs are cleared and the event is marked
			// handled, so the click does not go on to select an output.
			if (ChannelListViewHasMultiSelect())
			{
				UnselectAllOutputs();
				e.Handled = true;
				return;
			}
			UnselectAllOutputsExceptInChannel(item.DataContext as ChannelViewModel);
		}

		private bool ChannelListViewHasMultiSelect()
		{
			return Channels.SelectedItems.Count > 1;
		}

		private void UnselectAllOutputs()
		{
			UnselectAllOutputsExceptInChannel(null);
		}

		private void UnselectAllOutputsExceptInChannel(ChannelViewModel currentChannel)
		{
			foreach (var item in Channels.Items)
			{
				// A null currentChannel matches no item, so every channel is cleared.
				if(item.Equals(currentChannel) == false)
				{
					UnselectAllOutputsInChannel(item);
				}
			}
		}

		private void UnselectAllOutputsInChannel(object channel)
		{
			ListViewItem item = GetChannelListViewItem(channel);
			if (item != null)
			{
				UnselectAllInChildListView(item);
			}
		}

		private ListViewItem GetChannelListViewItem(object channel)
		{
			// Returns null for items with no generated container, and those channels are skipped.
			return Channels.ItemContainerGenerator.ContainerFromItem(channel) as ListViewItem;
		}

		private void ChannelListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Channels that leave the selection lose their output selection and leave edit mode.
			RemoveOutputSelectionInUnselectedChannels(e.RemovedItems);
			if (Channels.SelectedItems.Count > 1)
			{
				UnselectAllOutputs();
			}
			else if(Channels.SelectedItems.Count == 1 && e.AddedItems.Count == 1)
			{
				ChannelViewModel item = e.AddedItems[0] as ChannelViewModel;
				if (item != null)
				{
					UnselectAllOutputsExceptInChannel(item);
				}
			}
		}

		private void RemoveOutputSelectionInUnselectedChannels(IList unselectedItems)
		{
			foreach (var item in unselectedItems)
			{
				if (item is ChannelViewModel)
				{
					UnselectAllOutputsInChannel(item as ChannelViewModel);
					(item as ChannelViewModel).IsInEditMode = false;
				}
			}
		}

		private void ChannelListView_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clears the channel selection on any mouse down that reaches this handler.
			Channels.UnselectAll();
		}

		private void ChannelListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// If the hide allocated column property is set then remove columns from Channel List View.
			ProfileConfigViewModel ctx = DataContext as ProfileConfigViewModel;
			if (ctx == null || ! ctx.HideAllocatedColumn)
			{
				return;
			}

			ListView channelView = this.FindName("Channels") as ListView;

			if (channelView != null)
			{
				GridViewColumnCollection  columns = ((GridView)channelView.View).Columns;
				for (int i = 0; i < columns.Count; ++i)
				{
					// Matches the column by the text of its header.
					if (columns[i].Header.ToString() == "Allocated")
					{
						columns[i].Width = 0;
						columns.RemoveAt(i);
					}
				}
			}
		}
	}
}
