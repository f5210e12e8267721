namespace Selroto.Controls.Wpf
{
	using System;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Selroto.Collections.Trees;
	using Selroto.Utilities.Wpf;

	/// <summary>
	/// This command enters the edit state for the specified node.
	/// </summary>
	public class RenameCommand : ICommand
	{
		/// <summary>
		/// The tree list view for which to rename.
		/// </summary>
		private readonly TreeListView tlv;

		/// <summary>
		/// Initializes an instance of the <see cref="RenameCommand" /> class.
		/// </summary>
		/// <param name="treeView">The tree list view to rename in.</param>
		/// <param name="renameAllowed">Function to determine if renaming is allowed for a specific node.</param>
		public RenameCommand(TreeListView treeView, Func<ITreeNode, bool> renameAllowed)
		{
			this.tlv = treeView;
			RenameAllowedPredicate = renameAllowed;
		}

		/// <summary>
		/// This event will use the command manager from this class.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
				CommandManager.RequerySuggested += value;
			}

			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}

		/// <summary>
		/// Gets or sets the rename allowed predicate.
		/// </summary>
		/// <value>
		/// A function determining if a specific item is allowed to be renamed.
		/// </value>
		public Func<ITreeNode, bool> RenameAllowedPredicate { get; set; }

		/// <summary>
		/// Returns true if this command can execute.
		/// </summary>
		/// <param name="param">The node, or list of nodes, to rename.</param>
		/// <returns>True if this command can execute.</returns>
		public bool CanExecute(object param)
		{
			// Null covers a missing node, an empty list, and a multiple selection, so the command
			// is disabled in all of these.
			ITreeNode entry = GetRenameTarget(param);

			if (entry == null)
			{
				return false;
			}

			// With no predicate every single target may be renamed.
			if (RenameAllowedPredicate == null)
			{
				return true;
			}

			return RenameAllowedPredicate(entry);
		}

		/// <summary>
		/// Called when this command is triggered.
		/// </summary>
		/// <param name="param">The param to execute on.</param>
		public void Execute(object param)
		{
			// The state is checked again because Execute may be called directly without a prior
			// CanExecute.
			if (this.CanExecute(param))
			{
				ITreeNode entry = GetRenameTarget(param);
				if (entry == null)
				{
					return;
				}

				// Enter the edit mode of the element.
				// Get the associated container. This is only possible if its rendered,
				// which it should be.
				TreeListViewItem container = tlv.TreeListViewItemForEntry(entry);

				if (container == null)
				{
					return;
				}

				// Get a reference to the respective text box for this element.
				// It has to exist as the container has been generated in the tlv.
				TextBox entryTextBox = VisualHelper.FindVisualChild<TextBox>(container);
				// The first TextBox in the visual tree of the row is the one edited.
				if (entryTextBox == null)
				{
					return;
				}

				// Scroll item into view, and enter the rename mode immediately.
				tlv.ScrollIntoView(entry);

				// Enable and set the edit property, for the editable text box.
				EditableTextBlock textBlock = entryTextBox as EditableTextBlock;
				if (textBlock != null)
				{
					// IsEditable is set before IsInEditMode so that edit mode is entered on a
					// control that allows editing.
					textBlock.IsEditable = true;
					textBlock.IsInEditMode = true;
				}

				// Focus on the text box.
				entryTextBox.Focus();
				// Selecting all of the text lets typing replace the old name at once.
				entryTextBox.SelectAll();
				Keyboard.Focus(entryTextBox);
			}
		}

		/// <summary>
		/// Gets the node associated with the execute parameter.
		/// </summary>
		/// <param name="parameter">The parameter that has been provided by the call to the Execute function.</param>
		/// <returns>The associated parameter, or <see langword="null" /> if the parameter does not contain an item to rename.</returns>
		private ITreeNode GetRenameTarget(object parameter)
		{
			var treeNode = parameter as ITreeNode;

			if (treeNode == null)
			{
				// Might be a collection of items...
				var list = parameter as System.Collections.IList;

				// Only the first entry of a list is used; an empty list or a first entry that is
				// not a node gives no target.
				if (list != null && list.Count > 0)
				{
					// ...if so take the first item we find.
					treeNode = list[0] as ITreeNode;
				}
			}

			if (treeNode == null)
			{
				return null;
			}

			// This checks the view's own selection rather than the parameter, so a one-item list
			// still fails while several rows are selected.
			if (tlv.SelectedItems.Count > 1)
			{
				// Rename only applies to sole selection.
				return null;
			}

			return treeNode;
		}
	}
}
