using System;
using System.Windows;
using System.Windows.Media;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.Wpf.DragDrop
{
	public partial class DragDropManager
	{
		/// <summary>
		/// Works out, for the data under the pointer, the drop entry, its container and the
		/// insertion point, asks the drop target whether and how the data may be dropped there,
		/// and shows the answer as the drag effect and the insertion marker. The drop handler
		/// then uses what this found. It also scrolls the control near its edges.
		/// </summary>
		protected virtual void Manager_PreviewDragOver(object sender, DragEventArgs e)
		{
			DragDropEffects effects = DragDropEffects.None;
			try
			{
				if (ManagedControl == null)
					return;

				if (AutoScroller != null)
					AutoScroller.AutoScroll(ManagedControl, e.GetPosition(ManagedControl));

				DropEntry = null;
				TargetItemContainer = null;
				// The drop target is attached to the managed control itself.
				if (!UpdateDropTarget(ManagedControl))
					return;

				FrameworkElement container = DragDropUtils.GetItemContainer(ManagedControl, e.OriginalSource as Visual);
				if (container != null)
				{
					TargetItemContainer = container;
					object entry = ManagedControl.ItemContainerGenerator.ItemFromContainer(container);
					DropEntry = entry == DependencyProperty.UnsetValue ? null : entry;
					CurrentInsertionPoint = CalculateInsertionPoint(DropEntry, container.ActualHeight,
						e.GetPosition(container).Y);
				}
				else
				{
					// Below the last entry or on empty space of the list.
					DecideScrollViewerDropTarget(e.OriginalSource as FrameworkElement ?? ManagedControl);
				}

				if (DragDropUtils.IsFileDrop(e.Data))
				{
					// Files are translated only on the drop itself, so here it is enough that
					// someone handles them.
					if (OnHandleFileDrop != null)
						effects = DragDropEffects.Copy;
				}
				else if (e.Data.GetDataPresent(LazyDataObject.NetObjectsFormat) || e.Data.GetDataPresent(LazyDataObject.XmlFormat))
				{
					DragObject dragObject = DragObjectHelper.FromDataObject(e.Data);
					if (dragObject != null)
					{
						DragDropOperation operation = DragDropUtils.DragOperationBasedOnKeyboard() ?? dragObject.AllowedOperation;
						if (currentDropTarget.CanDropRelativeToEntry(dragObject, DropEntry, CurrentInsertionPoint, operation))
							effects = currentDropTarget.DetermineDropOperation(dragObject, DropEntry,
								CurrentInsertionPoint, operation).ConvertDragDropEffects();
					}
				}
			}
			catch (Exception err)
			{
				AppLog.Exception(err);
				effects = DragDropEffects.None;
			}
			finally
			{
				e.Effects = effects;
				e.Handled = true;
				if (effects != DragDropEffects.None)
					UpdateInsertionAdornerPosition();
				else
					RemoveInsertionAdorner();
			}
		}
	}
}
