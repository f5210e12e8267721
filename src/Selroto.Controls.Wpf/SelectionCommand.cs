namespace Selroto.Controls.Wpf
{
	using System.Windows.Controls;

	/// <summary>
	/// Represents a command that given in one of three selection modes:
	/// All = select all
	/// Inverse = select inverse
	/// None = select none.
	/// </summary>
	public class SelectionCommand : BaseTlvCommand
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionCommand"/> class.
		/// </summary>
		/// <param name="tlv">Tlv to drive.</param>
		/// <param name="mode">Selection mode to use.</param>
		public SelectionCommand(TreeListView tlv, TlvSelectionMode mode)
			 : base(tlv)
		{
			Mode = mode;
		}

		/// <summary>
		/// Represents the three different modes that the selection command supports.
		/// </summary>
		public enum TlvSelectionMode
		{
			/// <summary>
			/// Selects all tree nodes in the tree list view.
			/// </summary>
			All,
			/// <summary>
			/// Selects all tree nodes that are not selected and which are selectable.
			/// </summary>
			Inverse,
			/// <summary>
			/// Clears any selection, so that no tree nodes are selected.
			/// </summary>
			None
		}

		/// <summary>
		/// Gets the mode to work in.
		/// </summary>
		public TlvSelectionMode Mode { get; private set; }

		/// <summary>
		/// Returns true if this command can execute.
		/// </summary>
		/// <param name="param">This command should not operate on any parameter.</param>
		/// <returns>True if this command can execute.</returns>
		public override bool CanExecute(object param)
		{
			switch (Mode)
			{
				case TlvSelectionMode.All:
					// Enable all if there are any entries that can be selected.
					return this.TreeListView.SelectionMode != SelectionMode.None && this.TreeListView.Rows.Count > 0;
				case TlvSelectionMode.Inverse:
					// Enable inverse if the tlv allows selection.
					return this.TreeListView.SelectionMode != SelectionMode.None;
				case TlvSelectionMode.None:
					// Enable none if there are some item/s selected.
					return this.TreeListView.HasSelectedItems;
				default:
					return false;
			}
		}

		/// <summary>
		/// Called when this is triggered.
		/// </summary>
		/// <param name="param">This command should not operate on any parameter.</param>
		public override void Execute(object param)
		{
			// InternalEvent is set around the bulk change, and the finally block resets it even if
			// the selection call throws.
			this.TreeListView.InternalEvent = true;
			try
			{
				switch (Mode)
				{
					case TlvSelectionMode.All:
						this.TreeListView.SelectAll();
						break;
					case TlvSelectionMode.Inverse:
						this.TreeListView.InvertSelection();
						break;
					case TlvSelectionMode.None:
						this.TreeListView.UnselectAll();
						break;
					default:
						break;
				}
			}
			finally
			{
				this.TreeListView.InternalEvent = false;
			}
		}
	}
}
