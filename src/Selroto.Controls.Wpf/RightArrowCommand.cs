namespace Selroto.Controls.Wpf
{
	using System.Collections;
	using Selroto.Collections.Trees;

	/// <summary>
	/// This commands provides the semantics for the right arrow key.
	/// </summary>
	public class RightArrowCommand : BaseTlvCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RightArrowCommand"/> class.
		/// </summary>
		/// <param name="treeView">Tree list view that this command should use.</param>
		public RightArrowCommand(TreeListView treeView)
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

			// With several rows selected the key is ignored, as in the left arrow command.
			if (TreeListView.SelectedItems.Count > 1)
			{
				return;
			}

			if (!node.IsExpandable)
			{
				return;
			}

			// The first press only expands and keeps the node selected; the next press moves into
			// the children.
			if (!node.IsExpanded)
			{
				node.IsExpanded = true;
				TreeListView.SelectAndFocusOnEntry(node);
			}
			else
			{
				if (node.HasVisibleItems)
				{
					FocusOnNextVisibleDescendant(node);
				}
			}
		}

		private void FocusOnNextVisibleDescendant(ITreeNode node)
		{
			// This relies on Rows listing each node's descendants right after it with higher
			// levels; if the node is not in Rows, IndexOf gives -1 and the scan starts at the
			// first row.
			for (int nextIndex = TreeListView.Rows.IndexOf(node) + 1; nextIndex < TreeListView.Rows.Count; ++nextIndex)
			{
				ITreeNode next = TreeListView.Rows[nextIndex];

				// We have traversed beyond the children of the selected node,
				// so stop.
				if (next.Level <= node.Level)
				{
					return;
				}

				if (next.IsVisible)
				{
					TreeListView.SelectAndFocusOnEntry(next);
					return;
				}
			}
		}
	}
}
