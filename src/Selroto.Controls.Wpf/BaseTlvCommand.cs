namespace Selroto.Controls.Wpf
{
	using System;
	using System.Windows.Input;

	/// <summary>
	/// Represents the base class for all (not bound to TextBox) commands.
	/// The command manages the CanExecute:
	/// An example would be: A createCommand should only be able to execute when
	/// there exist a create method to call.
	/// </summary>
	public class BaseTlvCommand : ICommand
	{
		/// <summary>
		/// The tree list view that this command applies to.
		/// </summary>
		private TreeListView theTreeView;

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseTlvCommand"/> class.
		/// </summary>
		/// <param name="treeView">Tree list view that this command should use.</param>
		public BaseTlvCommand(TreeListView treeView)
		{
			// The tree list view is not checked for null; derived commands dereference it when
			// they execute.
			theTreeView = treeView;
		}

		/// <summary>
		/// This event will use the command manager from this class.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			// CanExecuteChanged is relayed to the global RequerySuggested event, so CanExecute is
			// queried again whenever WPF requeries commands, not only when this command changes.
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
		/// Gets or sets the tree list view.
		/// </summary>
		protected TreeListView TreeListView
		{
			get
			{
				return theTreeView;
			}

			set
			{
				theTreeView = value;
			}
		}

		/// <summary>
		/// Returns true if this command can execute.
		/// </summary>
		/// <param name="parameter">This command should not operate on any parameter.</param>
		/// <returns>True if this command can execute.</returns>
		public virtual bool CanExecute(object parameter)
		{
			// The base command is always enabled and its Execute does nothing; derived classes
			// override one or both.
			return true;
		}

		/// <summary>
		/// Function is called when this is triggered.
		/// </summary>
		/// <param name="parameter">Ignored.</param>
		public virtual void Execute(object parameter)
		{
		}
	}
}
