namespace Selroto.Controls.Wpf
{
	using Selroto.Collections.Trees;

	/// <summary>
	/// <see cref="DownArrowCommand"/> uses the DownArrowCommand command to navigate towards the 'next object'.
	/// </summary>
	public class DownArrowCommand : BaseTlvCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DownArrowCommand"/> class.
		/// </summary>
		/// <param name="treeView">Tree list view that this command should use.</param>
		public DownArrowCommand(TreeListView treeView)
			: base(treeView)
		{
		}

		/// <summary>
		/// Function is called to trigger this command. This function will traverse the tree list view causing the 'next valid' tree list view row to
		/// be selected. Valid meaning not being hidden by a parent.
		/// </summary>
		/// <param name="parameter">The tree list view row to start from.</param>
		public override void Execute(object parameter)
		{
			ITreeNode node = parameter as ITreeNode;
			if (node == null)
			{
				return;
			}

			// Ensures that the next node is always visible
			do
			{
				// The false argument is passed through to GetNextTreeNode as given.
				node = node.GetNextTreeNode(false);
			}
			while (node != null && node.HasCollapsedAncestor);

			if (node != null)
			{
				TreeListView.SelectAndFocusOnEntry(node);
			}
		}
	}
}
