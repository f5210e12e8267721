namespace Selroto.Controls.Wpf
{
	using Selroto.Collections.Trees;

	/// <summary>
	/// This command is used to select the 'previous' visible tree list view item.
	/// </summary>
	public class UpArrowCommand : BaseTlvCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UpArrowCommand"/> class.
		/// </summary>
		/// <param name="treeView">Tree list view that this command should use.</param>
		public UpArrowCommand(TreeListView treeView)
			: base(treeView)
		{
		}

		/// <summary>
		/// Called when this is triggered.
		/// </summary>
		/// <param name="parameter">The tree node to start from.</param>
		public override void Execute(object parameter)
		{
			ITreeNode node = parameter as ITreeNode;
			if (node == null)
			{
				return;
			}

			// Ensures that the 'previous' node is always visible
			do
			{
				// The false argument is passed through to GetPreviousTreeNode; the loop stops at
				// null when no visible earlier node exists.
				node = node.GetPreviousTreeNode(false);
			}
			while (node != null && node.HasCollapsedAncestor);

			if (node != null)
			{
				TreeListView.SelectAndFocusOnEntry(node);
			}
		}
	}
}
