using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Collections.Trees;

namespace Selroto.Utilities.Wpf.DragDrop
{
    /// <summary>
    /// Methods and attached properties that help an ItemsControl support basic clipboard copy/paste functionality
    /// </summary>
    /// <example>
    /// Define ClipboardManager.CopySource="{Binding}" and ClipboardManager.PasteTarget="{Binding}" for a Treeview
    /// </example>
    public class ClipboardManager
    {
        /// <summary>
        /// Accesses the attached paste target
        /// </summary>
        public static readonly DependencyProperty PasteTargetProperty = DependencyProperty.RegisterAttached("PasteTarget", typeof (IDropTarget), typeof (ClipboardManager));

        /// <summary>
        /// Accesses the attached copy source
        /// </summary>
        public static readonly DependencyProperty CopySourceProperty = DependencyProperty.RegisterAttached("CopySource", typeof (ICopySource), typeof (ClipboardManager));

        /// <summary>
        /// Create a new instance of ClipboardManager
        /// </summary>
        /// <param name="itemsControl">The ItemsControl to manage clipboard functionality for</param>
        public ClipboardManager(ItemsControl itemsControl)
        {
            ManagedControl = itemsControl;
            ManagedControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy,
                                                                  HandleClipboardCommand, CanHandleClipboardCommand));
            ManagedControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut,
                                                                  HandleClipboardCommand, CanHandleClipboardCommand));
            ManagedControl.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste,
                                                                  HandleClipboardCommand, CanHandleClipboardCommand));
        }

        /// <summary>
        /// Create a new instance of ClipboardManager and prime the supplied ItemsControl to
        /// use the supplied copySource and pasteTarget
        /// </summary>
        /// <param name="itemsControl">The ItemsControl to manage clipboard functionality for</param>
        /// <param name="copySource">The object that provides copy source functionality</param>
        /// <param name="pasteTarget">The object that provides paste target functionality</param>
        public ClipboardManager(ItemsControl itemsControl,
                                 ICopySource copySource, IDropTarget pasteTarget) : this(itemsControl)
        {
            if (copySource != null) SetCopySource(itemsControl, copySource);

            if (pasteTarget != null) SetPasteTarget(itemsControl, pasteTarget);
        }

        /// <summary>
        /// Accesses the ItemsControl that this object handles clipboard functionality for
        /// </summary>
        protected ItemsControl ManagedControl { get; set; }

        public static void SetPasteTarget(DependencyObject control, IDropTarget value)
        {
            control.SetValue(PasteTargetProperty, value);
        }

        public static IDropTarget GetPasteTarget(DependencyObject control)
        {
            return (IDropTarget) control.GetValue(PasteTargetProperty);
        }

        public static void SetCopySource(DependencyObject control, ICopySource value)
        {
            control.SetValue(CopySourceProperty, value);
        }

        public static ICopySource GetCopySource(DependencyObject control)
        {
            return (ICopySource) control.GetValue(CopySourceProperty);
        }

        /// <summary>
        /// Determine if the clipboard contains an IDataObject with .net object content
        /// </summary>
        /// <returns>The availability of net object content</returns>
        protected static bool HasCompatibleDataOnClipboard()
        {
            // Either format is enough. The clipboard is read twice and is not retried, so it can
            // throw while the clipboard is locked.
            return Clipboard.GetData(".net objects") != null || Clipboard.GetData("dragdrop xml") != null;
        }

        /// <summary>
        /// Copy the current selection from a source onto the clipboard
        /// </summary>
        protected virtual void CopyToClipboard()
        {
            var copySource = GetCopySource(ManagedControl);

            if (copySource == null)
                return;

            // The control's type is not known, so the selection is read by reflection. A
            // multi-select control yields SelectedItems, and others fall back to SelectedItem.
            var selection = ReflectionHelper<object>.GetPropertyValue(ManagedControl, "SelectedItems");

            if (selection == null)
                selection = ReflectionHelper<object>.GetPropertyValue(ManagedControl, "SelectedItem");

            if (selection != null)
                selection = copySource.FilterSelection(selection, DragDropOperation.Copy);

            if (selection == null ||
                (selection is System.Collections.IList && (selection as System.Collections.IList).Count == 0))
                return;

            var dragObj = copySource.CreateDragObject(selection, DragDropOperation.Copy);

            if (dragObj == null)
                return;

            // The clipboard is cleared before the new data is set, so stale formats from the last
            // copy never mix in.
            ClipboardWrapper.Clear();
            ClipboardWrapper.CopyDragObjectToClipboard(dragObj);
        }

        /// <summary>
        /// Paste the content of the clipboard into the supplied drop target
        /// </summary>
        /// <param name="onlyCheck">Determines if this method is used for assertion only</param>
        protected virtual bool PasteFromClipboard(bool onlyCheck)
        {
            var pasteTarget = GetPasteTarget(ManagedControl);

            if (pasteTarget == null)
                return false;

            var iData = ClipboardWrapper.GetDataObject();

            if (iData == null)
                return false;

            var dragObj = DragObjectHelper.FromDataObject(iData);

            if (dragObj == null)
                return false;

            if (!dragObj.IsReady)
                return false;

            // A paste always drops inside the selected item. That item may be null when nothing is
            // selected.
            const Where dropLocation = Where.Inside;

            var target = ReflectionHelper<object>.GetPropertyValue(ManagedControl, "SelectedItem");

            // The CanExecute path asks the target only and does not drop anything.
            if (onlyCheck)
                return pasteTarget.CanDropRelativeToEntry(dragObj, target, dropLocation, DragDropOperation.Both);

            pasteTarget.DropRelativeToEntry(dragObj, target, dropLocation, DragDropOperation.Both);

            return true;
        }

        /// <summary>
        /// Delete the source's current selection
        /// </summary>
        protected virtual void DeleteSelection()
        {
            var copySource = GetCopySource(ManagedControl);

            if (copySource == null || copySource.IsReadOnly)
                return;

            copySource.DeleteSelection();
        }

        /// <summary>
        /// Handler for clipboard commands on the managed ItemsControl
        /// </summary>
        /// <param name="target">Object we are executing the clipboard command on</param>
        /// <param name="e">ExecutedRoutedEventArgs containing command specifics</param>
        protected virtual void HandleClipboardCommand(object target, ExecutedRoutedEventArgs e)
        {
            var command = e.Command;

            if (command == ApplicationCommands.Copy)
            {
                CopyToClipboard();
            }
            else if (command == ApplicationCommands.Paste)
            {
                PasteFromClipboard(false);
            }
            else if (command == ApplicationCommands.Cut)
            {
                // Cut copies first, so the data is on the clipboard before the selection is
                // deleted.
                CopyToClipboard();
                DeleteSelection();
            }
        }

        /// <summary>
        /// Handler to determine whether a clipboard action currently possible on the managed ItemsControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void CanHandleClipboardCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var command = e.Command;

            if (command == ApplicationCommands.Copy)
            {
                if (GetCopySource(ManagedControl) == null)
                {
                    e.CanExecute = false;
                    return;
                }

                e.CanExecute = HasValidSelection(DragDropOperation.Copy);
            }
            else if (command == ApplicationCommands.Cut)
            {
                var copySource = GetCopySource(ManagedControl);

                if (copySource == null)
                {
                    e.CanExecute = false;
                    return;
                }

                if (copySource.IsReadOnly)
                {
                    e.CanExecute = false;
                    return;
                }

                e.CanExecute = HasValidSelection(DragDropOperation.Move);
            }
            else if (command == ApplicationCommands.Paste)
            {
                if (GetPasteTarget(ManagedControl) == null)
                {
                    e.CanExecute = false;
                    return;
                }

                // A cheap format check first, so the data object is not decoded on every
                // CanExecute query when the clipboard holds foreign data.
                if (HasCompatibleDataOnClipboard())
                {
                    e.CanExecute = PasteFromClipboard(true);
                }
                else e.CanExecute = false;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Gets the collection of selected items in the managed control, filtered for the supplied operation
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        protected virtual object GetValidSelection(DragDropOperation operation)
        {
            var selection = ReflectionHelper<object>.GetPropertyValue(ManagedControl, "SelectedItems");

            if (selection == null)
                selection = ReflectionHelper<object>.GetPropertyValue(ManagedControl, "SelectedItem");

            // Reached only when Copy or Cut already found a non-null copy source, so GetCopySource
            // is not null here.
            if (selection != null)
                selection = GetCopySource(ManagedControl).FilterSelection(selection, operation);

            if (selection == null ||
                (selection is System.Collections.IList && (selection as System.Collections.IList).Count == 0))
            {
                return null;
            }

            return selection;
        }

        /// <summary>
        /// Determines if the source has a valid selection for the supplied operation
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        protected virtual bool HasValidSelection(DragDropOperation operation)
        {
            return GetValidSelection(operation) != null;
        }
    }
}
