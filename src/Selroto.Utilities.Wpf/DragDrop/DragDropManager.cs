using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.Collections.Trees;

namespace Selroto.Utilities.Wpf.DragDrop
{
	public partial class DragDropManager
	{
		/// <summary>
		/// Looks up the drop target attached to the given element and,
		/// if the element is a list box item, remembers it as the drop entry.
		/// </summary>
		/// <param name="depobj"></param>
		/// <returns></returns>
		bool UpdateDropTarget(DependencyObject depobj)
		{
			// A list box item becomes the drop entry even when it has no drop target attached, so
			// the entry can be set while the return value is false.
			if (depobj is ListBoxItem) DropEntry = depobj;
			// Reads only this element's attached value, with no inheritance from ancestors, so
			// callers must pass the element that carries the DropTarget property.
			currentDropTarget = GetDropTarget(depobj);
			return currentDropTarget != null;
		}
		#region Attached dependency Properties
		/// <summary>
		/// Dependency property used to know if a list box can handle drop operation.
		/// </summary>
		public static readonly DependencyProperty DropTargetProperty =
			DependencyProperty.RegisterAttached("DropTarget",
			typeof(IDropTarget), typeof(DragDropManager));

		/// <summary>
		/// Dependency property used to know if an item of a list box can start a drag operation.
		/// </summary>
		public static readonly DependencyProperty DragSourceProperty =
			DependencyProperty.RegisterAttached("DragSource",
			typeof(IDragSource), typeof(DragDropManager));

		/// <summary>
		/// Dependency property used to store the insertion marker's DataTemplate.
		/// </summary>
		public static readonly DependencyProperty DnDInsertionTemplateProperty =
			DependencyProperty.RegisterAttached("DnDInsertionTemplate",
			typeof(DataTemplate), typeof(DragDropManager));
		#endregion //Attached dependency Properties

		#region Private fields
		private IDropTarget currentDropTarget;
		private InsertionAdorner insertionAdorner;
		#endregion //Private fields

		#region Public constructors
		/// <summary>
		/// Get an instance of DragDropManager with the default auto scrolling behavior.
		/// <see cref="SmoothAutoScroller"/>
		/// </summary>
		/// <param name="itemsControl"></param>
		public DragDropManager(ItemsControl itemsControl):this(itemsControl, new SmoothAutoScroller())
		{	// leave blank
		}

		/// <summary>
		/// A single timer per manager; each drag enter restarts it, so a node expands only after
		/// the pointer stays over it for the full interval.
		/// </summary>
		readonly System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

		/// <summary>
		/// Hooks preview (tunnelling) events so this manager sees mouse and drag input before the
		/// items inside the control can handle it.
		/// </summary>
		public DragDropManager(ItemsControl itemsControl, IAutoScroller autoScroller)
		{
			ManagedControl = itemsControl;
			AutoScroller = autoScroller;
			CurrentData = null;
			IsEntryContextMenuOpen = false;
			ManagedControl.PreviewMouseMove += Manager_PreviewMouseMove;
			ManagedControl.PreviewMouseLeftButtonDown += Manager_PreviewMouseLeftButtonDown;
			ManagedControl.MouseLeave += Manager_MouseLeave;
			ManagedControl.PreviewDragOver += Manager_PreviewDragOver;
			ManagedControl.PreviewDragEnter += Manager_PreviewDragEnter;
			ManagedControl.PreviewDragLeave += Manager_PreviewDragLeave;
			ManagedControl.PreviewDrop += Manager_PreviewDrop;
			// Without AllowDrop the control never receives any of the drag events hooked above.
			ManagedControl.AllowDrop = true;
			// The top window is looked up on Loaded because the visual tree has no Window ancestor
			// before the control is loaded.
			ManagedControl.Loaded += ItemsControl_Loaded;
			timer.Tick += Timer_Tick;
			// 700 ms is how long the pointer must hover over a collapsed node before Timer_Tick
			// expands it.
			timer.Interval = new TimeSpan(0, 0, 0, 0, 700);
		}

		/// <summary>
		/// Get an instance of DragDropManager and attach the given drag source and drop target to the control.
		/// </summary>
		public DragDropManager(ItemsControl itemsControl, IDragSource dragSource, IDropTarget dropTarget)
			: this(itemsControl)
		{
			// A null source or target is skipped, so the control keeps any value already attached
			// to it.
			if (dragSource != null)
				SetDragSource(itemsControl, dragSource);
			if (dropTarget != null)
				SetDropTarget(itemsControl, dropTarget);
		}
		#endregion //Public constructors

		#region Event handlers

		/// <summary>
		/// until this event is handled,
		/// there is no file drop support at all.
		/// </summary>
		public event TranslateDropEventHandler OnHandleFileDrop;
		/// <summary>
		/// Raised nowhere in this class; only OnHandleFileDrop is consulted when files are dropped.
		/// </summary>
		public event IsValidDropEventHandler OnCanDropFile;

		public bool IsEntryContextMenuOpen { get; set; }
		#endregion

		#region Public methods

		public static void SetDropTarget(DependencyObject control, IDropTarget value)
		{
			control.SetValue(DropTargetProperty, value);
		}

		public static IDropTarget GetDropTarget(DependencyObject control)
		{
			return (IDropTarget)control.GetValue(DropTargetProperty);
		}

		static public void SetDragSource(DependencyObject control, IDragSource value)
		{
			control.SetValue(DragSourceProperty, value);
		}

		static public IDragSource GetDragSource(DependencyObject control)
		{
			return (IDragSource)control.GetValue(DragSourceProperty);
		}

		public static DataTemplate GetDnDInsertionTemplate(DependencyObject control)
		{
			return (DataTemplate)control.GetValue(DnDInsertionTemplateProperty);
		}

		public static void SetDnDInsertionTemplate(DependencyObject control, DataTemplate value)
		{
			control.SetValue(DnDInsertionTemplateProperty, value);
		}

		/// <summary>
		/// Unhooks every handler added in the constructor and on Loaded. After this the manager
		/// holds no control, so it must not be used again.
		/// </summary>
		public void Dispose()
		{
			if (ManagedControl != null)
			{
				ManagedControl.PreviewMouseMove -= Manager_PreviewMouseMove;
				ManagedControl.PreviewMouseLeftButtonDown -= Manager_PreviewMouseLeftButtonDown;
				ManagedControl.MouseLeave -= Manager_MouseLeave;
				ManagedControl.PreviewDragOver -= Manager_PreviewDragOver;
				ManagedControl.PreviewDragEnter -= Manager_PreviewDragEnter;
				ManagedControl.PreviewDragLeave -= Manager_PreviewDragLeave;
				ManagedControl.PreviewDrop -= Manager_PreviewDrop;
				ManagedControl.Loaded -= ItemsControl_Loaded;
			}
			ManagedControl = null;
			AutoScroller = null;

			if (TopWindow != null)
			{
				TopWindow.DragEnter -= TopWindow_DragEnter;
				TopWindow.DragLeave -= TopWindow_DragLeave;
				TopWindow.DragOver -= TopWindow_DragOver;
				TopWindow = null;
			}
		}

		#endregion

		#region Public properties

		protected ItemsControl ManagedControl { get; set; }
		/// <summary>
		/// Specify which element serves as a container of the source item
		/// This is especially needed when the item is not part of a multiple choice listbox
		/// e.g. a simple textbox
		/// </summary>
		protected FrameworkElement SourceItemContainer { get; set; }

		protected FrameworkElement TargetItemContainer { get; set; }

		protected Point? InitialMousePosition { get; set; }

		protected Where CurrentInsertionPoint { get; set; }

		protected DragObject CurrentData { get; set; }

		protected Window TopWindow { get; set; }

		protected object DropEntry { get; set; }

		protected IAutoScroller AutoScroller { get; set; }
		#endregion //Public properties

		#region Protected methods

		/// <summary>
		/// Splits the entry's height into bands. For an expandable entry with hgt 40, a point above
		/// 10 gives AboveEntry, below 30 gives BelowEntry, and anything between gives InsideEntry.
		/// Otherwise the split is at 20.
		/// </summary>
		protected virtual Where CalculateInsertionPoint(object dropEntry,
			double hgt, double verticalPos)
		{
			// No entry under the pointer gives the enum's default value.
			if (dropEntry == null)
				return default(Where);

			// now in case this entry is expandable, then we can insert inside it as well
			if (ReflectionHelper<bool>.GetPropertyValue(dropEntry, "IsExpandable"))
			{
				double distance = hgt / 4;
				if (verticalPos < distance)
					return Where.AboveEntry;
				else if (verticalPos > hgt - distance)
					return Where.BelowEntry;
				else
					return Where.InsideEntry;
			}

			return verticalPos < (hgt / 2) ? Where.AboveEntry : Where.BelowEntry;
		}

		/// <summary>
		/// Always discards the old marker first, so at most one adorner is attached at a time.
		/// </summary>
		protected void CreateInsertionAdorner(bool shouldDraw)
		{
			RemoveInsertionAdorner();
			if (ManagedControl != null && TargetItemContainer != null && shouldDraw)
			{
				// We only draw an insertion adorner if the container is not a stackpanel or if the drop data
				// container is NOT inside the layer which the item container is supposed to attach to, 
				// meaning, the drag image is in a layer beneath the item containing layer
				// create the DropInsertionAdorner
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(TargetItemContainer);
				if (layer != null)
				{
					// Indents the marker 20 units per tree level, so an item at Level 3 gives an
					// offset of 60.
					double w = ReflectionHelper<int>.GetPropertyValue(
						ManagedControl.ItemContainerGenerator.ItemFromContainer(TargetItemContainer), "Level") * 20;

					DataTemplate template = GetDnDInsertionTemplate(ManagedControl);
					// With no insertion template attached to the control, no marker is drawn.
					if (template == null)
						return;

					insertionAdorner = new InsertionAdorner(true, CurrentInsertionPoint,
						TargetItemContainer, template, layer, w);
				}
			}

			// This is needed since the very first drag over is also when the drag drop operation is created.
			// During dragdrop operation creation, WPF switches focus for some obscure reasons, 
			// not necessary on the active window. 
			if (TopWindow != null && !TopWindow.IsFocused) TopWindow.Focus();
		}

		protected void UpdateInsertionAdornerPosition()
		{
			// Recreate only if the position is actually different!
			if (insertionAdorner != null)
			{
				// The old point is read before the new one is written, so the comparison below
				// sees the change.
				Where insertionPoint = insertionAdorner.InsertionPoint;
				insertionAdorner.InsertionPoint = CurrentInsertionPoint;
				// The adorner is rebuilt only when the insertion point changes, which avoids
				// detaching and reattaching it on every drag over.
				if (insertionPoint != CurrentInsertionPoint)
					CreateInsertionAdorner(true);
				// this invalidation is needed for the adorner
				insertionAdorner.InvalidateVisual();
			}
			else
				CreateInsertionAdorner(true);
		}
		protected void RemoveInsertionAdorner()
		{
			if (insertionAdorner != null)
			{
				insertionAdorner.Detach();
				insertionAdorner = null;
			}
		}

		/// <summary>
		/// A special case of item being dragged over : any list that had been 
		/// scrolled past its lower bound may have its entries displaced !
		/// NOTE : method encapsulated by children because of different treatment
		/// </summary>
		protected virtual void DecideScrollViewerDropTarget(FrameworkElement source)
		{
			// Falls back to dropping inside the root. The branches below move this to below the
			// last visible entry when the root has no container.
			CurrentInsertionPoint = Where.InsideEntry;

			// Take the root as an simple example
			DropEntry = ReflectionHelper<ITreeNode>.GetPropertyValue(this.ManagedControl, "Root");
			ITreeNode itree = DropEntry as ITreeNode;
			if (itree != null)
			{
				FrameworkElement container = ManagedControl.ItemContainerGenerator
					.ContainerFromItem(DropEntry) as FrameworkElement;
				if (container != null)
					TargetItemContainer = container;
				else if (itree.HasVisibleItems && itree.LastChild != null) 
				{
					DropEntry = itree.LastChild;
					CurrentInsertionPoint = Where.BelowEntry;
					TargetItemContainer = ManagedControl.ItemContainerGenerator
						.ContainerFromItem(DropEntry) as FrameworkElement;
				}		
			}
			else if (ManagedControl.Items.Count > 0) 
			{
				object last = ManagedControl.Items[ManagedControl.Items.Count - 1];
				if (last != null)
				{
					DropEntry = last;
					TargetItemContainer = ManagedControl.ItemContainerGenerator
						.ContainerFromItem(DropEntry) as FrameworkElement;
					CurrentInsertionPoint = Where.BelowEntry;
				}
			}
			// Falls back to the dragged-over element and the drop target, so neither property is
			// left null.
			if (TargetItemContainer == null) TargetItemContainer = source;
			if (DropEntry == null) DropEntry = currentDropTarget;
		}

		protected virtual void Manager_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DependencyObject depsrc = e.OriginalSource as DependencyObject;
				if (depsrc != null)
				{
					var item = VisualHelper.FindVisualAncestor<ListBoxItem>(depsrc);
					if (item != null)
					{
						// Records a drag start only when the press lands inside a list or tree
						// item. Anywhere else the start is cleared, so no drag can begin.
						InitialMousePosition = e.GetPosition(ManagedControl);
						return;
					}
					else
					{
						var treeItem = VisualHelper.FindVisualAncestor<TreeViewItem>(depsrc);
						if (treeItem != null)
						{
							InitialMousePosition = e.GetPosition(ManagedControl);
							return;
						}
					}
				}
			}
			catch (Exception err)
			{
				AppLog.Exception(err);
			}
			InitialMousePosition = null;
		}

		protected virtual void Manager_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// Abort if mouse button is not pressed or if the drag has already been initialized
				if (e.LeftButton != MouseButtonState.Pressed) return;

				// Dragging a column header or a splitter thumb resizes columns and must not start
				// an item drag.
				if (currentDropTarget != null)
				{
					// run away from thumb and necessary stuff here 
					if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb ||
						e.OriginalSource is GridViewColumnHeader) return;
				}
				if (IsEntryContextMenuOpen) return;
				// Abort if drag start point has not been set.
				if (!InitialMousePosition.HasValue) return;

				// Abort if the current mouse position is still within the threshold of the drag start point.
				Point currentPosition = e.GetPosition(ManagedControl);
				if (!DragDropUtils.IsMovementBigEnough(InitialMousePosition.Value, currentPosition)) return;


				// fix for listbox inside treeview
				IInputElement f = Keyboard.FocusedElement;
				// When focus sits inside a nested list box item, that inner list owns the drag, so
				// this outer manager steps aside.
				if (f != null && f is Visual && !(f is ListBoxItem) && 
					VisualHelper.FindVisualAncestor<ListBoxItem>(f as Visual) != null)
				{
					return;
				}

				/* Store the original value of the top window AllowDrop */
				bool allowDropOriginalValue = true;
				// The top window's own drag handlers reject every drop. AllowDrop is turned on
				// only for the duration of this drag and restored afterwards.
				if (TopWindow != null)
				{
					allowDropOriginalValue = TopWindow.AllowDrop;
					TopWindow.AllowDrop = true;
				}

				IDragSource helper = GetDragSource(ManagedControl);
				if (helper == null) return;

				// is there anything that we can drag?
				DragDropOperation operation =
					helper.AllowedDragDropOperationsForSource();

				// Multi-selection controls are tried first; single-selection controls fall back to
				// SelectedItem.
				object data = ReflectionHelper<object>.GetPropertyValue(ManagedControl, "SelectedItems");
				if (data == null)
					data = ReflectionHelper<object>.GetPropertyValue(ManagedControl, "SelectedItem");

				if (data == null) return;

				// Support for IList
				if (data is IList && ((IList)data).Count == 0)
					return;

				CurrentData = helper.CreateDragObject(data, operation);
				if (CurrentData == null || CurrentData.NumberOfEntries == 0)
					return;

				// False requests both in-process and OLE formats, so drops within this app can
				// read the object directly.
				IDataObject dragObject = CurrentData.ToDataObject(false);
				SourceItemContainer = VisualHelper.FindVisualAncestor<ContentControl>
					(e.OriginalSource as FrameworkElement);
				TargetItemContainer = ManagedControl;

				DragDropEffects dragdropeffects = operation.ConvertDragDropEffects();

				// Initialize the drag & drop operation

				DragDropEffects effects = System.Windows.DragDrop.DoDragDrop(
					ManagedControl, dragObject, dragdropeffects);
				// The source is told the effect actually performed, which may be None when the
				// drag is cancelled.
				helper.DragDropOperationFinished(CurrentData, effects.ConvertDragDropOperation());
				/* Restore the top window AllowDrop */
				if (TopWindow != null)
					TopWindow.AllowDrop = allowDropOriginalValue;
			}
			catch (Exception Err)
			{
				AppLog.Exception(Err);
			}
		}

		protected virtual void Manager_PreviewDragEnter(object sender, DragEventArgs e)
		{
			// restart timer for expanding the entry dragged over
			timer.Stop();
			timer.Start();			

			Manager_PreviewDragOver(sender, e);
			// The marker is drawn only when the drag-over pass found an allowed effect.
			CreateInsertionAdorner(e.Effects != DragDropEffects.None);
		}

		protected virtual void Manager_PreviewDragLeave(object sender, DragEventArgs e)
		{
			// Runs drag-over logic once more so the state is refreshed before the marker is
			// removed.
			Manager_PreviewDragOver(sender, e);
			// Only used to remove an eventually existing adorner
			RemoveInsertionAdorner();
		}

		protected virtual void Manager_PreviewDrop(object sender, DragEventArgs e)
		{
			// Retrieve the CustomDragData that was stored when the drag operation was initialized
			// If none is available, it either means that this Drag Operation came from another process,
			// or that it came from another control !
			DragObject dropObject = null;
			// File drops are ignored unless a handler is subscribed to OnHandleFileDrop.
			if (DragDropUtils.IsFileDrop(e.Data))
			{
				if (OnHandleFileDrop != null)
					dropObject = OnHandleFileDrop(e.Data);
			}
			else
				dropObject = DragObjectHelper.FromDataObject(e.Data);

			if (dropObject == null)
				return;

			DragDropOperation droparg = currentDropTarget.DropRelativeToEntry(dropObject, DropEntry,
				CurrentInsertionPoint, DragDropUtils.DragOperationBasedOnKeyboard() ?? dropObject.AllowedOperation);

			/* Tidy up */
			RemoveInsertionAdorner();

			// when true then any parent element will never know about whether there had been a drag on the element
			e.Handled = true;
			// some kind of view feedback
			e.Effects = droparg.ConvertDragDropEffects();
		}

		protected virtual void Manager_MouseLeave(object sender, MouseEventArgs e)
		{
			InitialMousePosition = null;
		}

		#endregion

		#region Private methods
		private void ItemsControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// The window is found by walking up the visual tree, so the control must sit in a
				// Window rather than some other host.
				TopWindow = VisualHelper.FindVisualAncestor<Window>(sender as UIElement);
				if (TopWindow != null)
				{
					TopWindow.DragEnter += TopWindow_DragEnter;
					TopWindow.DragLeave += TopWindow_DragLeave;
					TopWindow.DragOver += TopWindow_DragOver;
				}
			}
			catch (Exception Err)
			{
				AppLog.Exception(Err);
			}
		}

		/// <summary>
		/// still trying to get rid of the TreeView mouse capture
		/// </summary>
		private void TopWindow_DragEnter(object sender, DragEventArgs e)
		{
			TopWindow.Focus();
			// Areas of the window outside managed controls show a no-drop cursor. Marking the
			// event handled stops it from bubbling further.
			e.Effects = DragDropEffects.None;
			e.Handled = true;
		}

		/// <summary>
		/// disable all activies on top window while dragging
		/// </summary>
		private void TopWindow_DragOver(object sender, DragEventArgs e)
		{
			e.Effects = DragDropEffects.None;
			e.Handled = true;
		}

		/// <summary>
		/// Stop drag event bubbling during leaving.
		/// </summary>
		private void TopWindow_DragLeave(object sender, DragEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Time out handler for expanding any treeview right after drag
		/// </summary>
		void Timer_Tick(object sender, EventArgs e)
		{
			// Only tree nodes expand; the timer fires once per drag enter because it stops itself.
			if (DropEntry != null && DropEntry is ITreeNode &&
				((ITreeNode)DropEntry).IsExpandable && !((ITreeNode)DropEntry).IsExpanded) 
			{
				((ITreeNode)DropEntry).IsExpanded = true;
			}
			// and at last, stop the timer
			timer.Stop();
		}
		#endregion
	}
}
