namespace Selroto.Controls.Wpf
{
	using System.Collections;
	using Selroto.Collections.Trees;

	/// <summary>
	/// This commands provides the semantics for the left arrow key.
	/// </summary>
	public class LeftArrowCommand : BaseTlvCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LeftArrowCommand"/> class.
		/// </summary>
		/// <param name="treeView">Tree list view that this command should use.</param>
		public LeftArrowCommand(TreeListView treeView)
			: base(treeView)
		{
		}

		/// <summary>
		/// Called when this is triggered.
		/// </summary>
		/// <param name="parameter">The tree node, or list of tree nodes, to operate on.</param>
		public override void Execute(object parameter)
		{
			ITreeNode node = parameter as ITreeNode;
			if (node == null)
			{
				IList list = parameter as IList;
				if (list != null && list.Count > 0)
				{
					node = list[0] as ITreeNode;
				}
			}

			if (node == null)
			{
				return;
			}

			// The arrow keys act only on a single selection; with several rows selected they do
			// nothing.
			if (TreeListView.SelectedItems.Count > 1)
			{
				return;
			}

			// A leaf node moves the selection to its parent, and so does an expandable node that
			// is already collapsed.
			if (!node.IsExpandable)
			{
				FocusOnNearestVisibleAncestor(node);
				return;
			}

			if (node.IsExpanded)
			{
				node.IsExpanded = false;
				TreeListView.SelectAndFocusOnEntry(node);
			}
			else
			{
				FocusOnNearestVisibleAncestor(node);
			}
		}

		private void FocusOnNearestVisibleAncestor(ITreeNode node)
		{
			ITreeNode parentNode = node.ParentNode;

			while (parentNode != null && !parentNode.IsVisible)
			{
				parentNode = parentNode.ParentNode;
			}

			// A top-level node, whose parent has no parent of its own, is never selected, so left
			// arrow stops below it.
			if (parentNode != null && parentNode.ParentNode != null && parentNode.IsVisible)
			{
				TreeListView.SelectAndFocusOnEntry(parentNode);
			}
		}
	}
}
