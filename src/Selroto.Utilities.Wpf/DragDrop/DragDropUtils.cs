/*
 * Static WPF drag-and-drop helpers: two attached boolean flags for item styling, lookup of the
 * item container under a hit visual, orientation and half-way tests for picking an insertion side,
 * insertion and removal that work on bound and unbound controls, the drag-start threshold,
 * file-drop detection and a modifier-key mapping. DragDropManager relies on the threshold,
 * file-drop and keyboard helpers when it starts a drag and handles a drop.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Selroto.Collections;
using Selroto.Utilities.DragDrop;
using System.Reflection;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using System.Collections.Generic;

namespace Selroto.Utilities.Wpf.DragDrop
{
	public class DragDropUtils
	{
		/// <summary>
		/// Dependency property used to know if an item is being dragged over 
		/// in the associated ListBoxItem.
		/// </summary>
		public static readonly DependencyProperty IsDragOverProperty =
				DependencyProperty.RegisterAttached("IsDragOver",
				typeof(bool), typeof(DragDropUtils), new UIPropertyMetadata(false));

		/// <summary>
		/// Defaults to false like IsDragOver; the code here only stores and reads it, so whatever
		/// sets it decides what counts as a forbidden zone.
		/// </summary>
		public static readonly DependencyProperty IsOverForbiddenZoneProperty =
				DependencyProperty.RegisterAttached("IsOverForbiddenZone",
				typeof(bool), typeof(DragDropUtils), new UIPropertyMetadata(false));

		public static bool GetIsDragOver(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsDragOverProperty);
		}

		public static void SetIsDragOver(DependencyObject obj, bool value)
		{
			obj.SetValue(IsDragOverProperty, value);
		}

		public static bool GetIsOverForbiddenZone(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsOverForbiddenZoneProperty);
		}

		public static void SetIsOverForbiddenZone(DependencyObject obj, bool value)
		{
			obj.SetValue(IsOverForbiddenZoneProperty, value);
		}

		public static ListBoxItem GetListBoxItem(ListBox listBox, Visual originalSource)
		{
			return GetItemContainer(listBox, originalSource) as ListBoxItem;
		}

		public static TreeViewItem GetTreeViewItem(TreeViewItem treeViewItem, Visual originalSource)
		{
			return GetItemContainer(treeViewItem, originalSource) as TreeViewItem;
		}

		public static TreeViewItem GetTreeViewItem(TreeView treeView, Visual originalSource)
		{
			return GetItemContainer(treeView, originalSource) as TreeViewItem;
		}

		/// <summary>
		/// Takes the container type from the container generated at index 0 and climbs from
		/// bottomMostVisual to the nearest ancestor of that type. Returns null for a null argument
		/// or an empty control; when index 0 has no container yet, it falls back to the nearest
		/// ListBoxItem with no further check.
		/// </summary>
		public static FrameworkElement GetItemContainer(ItemsControl itemsControl, Visual bottomMostVisual)
		{
			FrameworkElement itemContainer = null;
			if (itemsControl != null && bottomMostVisual != null && itemsControl.Items.Count >= 1)
			{
				DependencyObject firstItemInControl = itemsControl.ItemContainerGenerator.ContainerFromIndex(0);

				if (firstItemInControl != null)
				{
					itemContainer = VisualHelper.FindVisualAncestor(firstItemInControl.GetType(), bottomMostVisual);
					// A match is kept only if this control generated it for its DataContext, so a
					// container of the same type belonging to a nested ItemsControl yields null; a
					// container with a null DataContext skips this check.
					if (itemContainer != null && itemContainer.DataContext != null)
					{
						FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(itemContainer.DataContext) as FrameworkElement;
						if (itemContainer != container)
							itemContainer = null;
					}
				}
				else
					itemContainer = VisualHelper.FindVisualAncestor<ListBoxItem>(bottomMostVisual);
			}
			return itemContainer;
		}

		/// <summary>
		/// Looks only at the container's direct visual parent; anything other than a StackPanel or
		/// WrapPanel, including no parent at all, is treated as vertical.
		/// </summary>
		public static bool HasVerticalOrientation(FrameworkElement itemContainer)
		{
			bool verticalOrientation = true;
			if (itemContainer != null)
			{
				Panel itemsHost = VisualTreeHelper.GetParent(itemContainer) as Panel;

				StackPanel stackPanel;
				WrapPanel wrapPanel;
				if ((stackPanel = itemsHost as StackPanel) != null)
				{
					verticalOrientation = stackPanel.Orientation == Orientation.Vertical;
				}
				else if ((wrapPanel = itemsHost as WrapPanel) != null)
				{
					verticalOrientation = wrapPanel.Orientation == Orientation.Vertical;
				}
			}
			return verticalOrientation;
		}

		/// <summary>
		/// A null item is ignored. Items is written directly only when there is no ItemsSource,
		/// since a bound control's Items cannot be changed; otherwise the source is changed as a
		/// non-generic IList or, failing that, through a generic IList&lt;T&gt; Insert found by
		/// reflection. A source matching neither is left as it is, without error.
		/// </summary>
		public static void InsertItemInItemsControl(ItemsControl itemsControl,
															object itemToInsert,
															int insertionIndex)
		{
			if (itemToInsert != null)
			{
				var itemsSource = itemsControl.ItemsSource;
				if (itemsSource == null)
				{
					itemsControl.Items.Insert(insertionIndex, itemToInsert);
					return;
				}

				// This is a special case. It should work for all standard controls.
				var list = itemsSource as IList;
				if (list != null)
				{
					list.Insert(insertionIndex, itemToInsert);
					return;
				}

				// This is NOT a standard way of handling this situation, but it works for generic lists
				Type itemsSourceType = itemsSource.GetType();
				if (itemsSourceType.GetInterface("IList`1") != null)
				{
					itemsSourceType.GetMethod("Insert").Invoke(itemsSource, new object[] { insertionIndex, itemToInsert });
				}
			}
		}

		/// <summary>
		/// Returns the item's position in Items, or -1 when the item is null or absent, in which
		/// case nothing is removed. That same index is applied to the source, by the same three
		/// routes as insertion.
		/// </summary>
		public static int RemoveItemFromItemsControl(ItemsControl itemsControl, object itemToRemove)
		{
			int itemIndex = -1;
			if (itemToRemove != null)
			{
				itemIndex = itemsControl.Items.IndexOf(itemToRemove);

				if (itemIndex != -1)
				{
					var itemsSource = itemsControl.ItemsSource;
					if (itemsSource == null)
					{
						itemsControl.Items.RemoveAt(itemIndex);
					}
					else
					{
						// This is a special case. It should work for all standard controls.
						var list = itemsSource as IList;
						if (list != null)
						{
							list.RemoveAt(itemIndex);
						}
						else
						{
							// This is NOT a standard way of handling this situation, but it works for generic lists
							Type itemsSourceType = itemsSource.GetType();
							if (itemsSourceType.GetInterface("IList`1") != null)
							{
								itemsSourceType.GetMethod("RemoveAt").Invoke(itemsSource, new object[] { itemIndex });
							}
						}
					}
				}
			}
			return itemIndex;
		}

		/// <summary>
		/// clickedPoint is in the container's coordinates. With a vertical layout and ActualHeight
		/// 30, Y 14 is in the first half and Y 15 is not.
		/// </summary>
		public static bool IsInFirstHalf(FrameworkElement container, Point clickedPoint, bool hasVerticalOrientation)
		{
			if (hasVerticalOrientation)
			{
				return clickedPoint.Y < container.ActualHeight / 2;
			}
			return clickedPoint.X < container.ActualWidth / 2;
		}

		/// <summary>
		/// Either axis alone reaching its system minimum starts a drag; the diagonal distance is
		/// never computed.
		/// </summary>
		public static bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
		{
			return Math.Abs(currentPosition.X - initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
				Math.Abs(currentPosition.Y - initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance;
		}

		/// <summary>
		/// Only a DataObject instance is examined; any other IDataObject implementation reports
		/// false.
		/// </summary>
		public static bool IsFileDrop(IDataObject obj)
		{
			DataObject dataObject = obj as DataObject;

			return dataObject != null && dataObject.ContainsFileDropList();
		}

		public static T GetDragOverDataContext<T>(object sender) where T : NotifyPropertyChangedBase
		{
			// Returns null when the sender is not inside a ListBoxItem.
			ListBoxItem lbi = VisualHelper.FindVisualAncestor<ListBoxItem>(sender as DependencyObject);

			if (lbi != null && lbi.DataContext is T)
				return lbi.DataContext as T;

			return null;
		}

		/// <summary>
		/// Shift is tested before Ctrl and Ctrl before Alt, so holding Shift and Ctrl gives Move.
		/// Null means no modifier, and the drop handler then falls back to the drop object's
		/// allowed operation.
		/// </summary>
		public static DragDropOperation? DragOperationBasedOnKeyboard()
		{
			/* we have to face the fact we have a rather "secret" order they are polled */

			if (Keyboard.IsKeyDown(Key.LeftShift) ||
				Keyboard.IsKeyDown(Key.RightShift))
			{
				return DragDropOperation.Move;
			}

			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				return DragDropOperation.Copy;
			}

			if (Keyboard.IsKeyDown(Key.LeftAlt) ||
				Keyboard.IsKeyDown(Key.RightAlt))
			{
				return DragDropOperation.Link;
			}

			return null;
		}
	}
}
