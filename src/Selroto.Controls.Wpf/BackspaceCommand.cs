namespace Selroto.Controls.Wpf
{
	using Selroto.Collections.Trees;

	/// <summary>
	/// Class uses the backspace command to navigate one level up.
	/// </summary>
	public class BackspaceCommand : BaseTlvCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BackspaceCommand"/> class.
		/// </summary>
		/// <param name="treeView">Tree list view that this command should use.</param>
		public BackspaceCommand(TreeListView treeView)
			: base(treeView)
		{
		}

		/// <summary>
		/// Function is called when this is triggered.
		/// </summary>
		/// <param name="parameter">The tree node to start from.</param>
		public override void Execute(object parameter)
		{
			ITreeNode node = parameter as ITreeNode;
			if (node == null)
			{
				return;
			}

			// A root node has no parent, so backspace on it does nothing.
			ITreeNode parentNode = node.ParentNode;

			if (parentNode == null)
			{
				return;
			}

			TreeListView.SelectAndFocusOnEntry(parentNode);
		}
	}
}
