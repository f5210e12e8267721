using System;
using System.ComponentModel;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands {

	/**
	 * <summary>
	 *   A ProfileCommand is an abstract class for a command on the profile. A ProfileCommand will always have a property called
	 *   ViewModel.
	 * </summary>
	 */
	public abstract class ProfileCommandBase : ICommand, INotifyPropertyChanged {
		private string text;

		public event PropertyChangedEventHandler PropertyChanged;

		/** <summary>The associated ProfileConfigViewModel</summary> */
		public ProfileConfigViewModel ViewModel { get; set; }

		/** <summary>Event fired when command execution is completed</summary> */
		public event EventHandler<ProfileCommandExecutedEventArgs> Executed;

		/** <summary>Event fired before the command is executed</summary> */
		public event EventHandler<ProfileCommandExecutedEventArgs> PreviewExecuted;

		/** <summary>The text to be shown on buttons etc.</summary> */

		public string Text {
			get { return text; }
			set {
				text = value;
				FirePropertyChanged("Text");
			}
		}

		/// <summary>
		/// Returns false until ViewModel is set.
		/// </summary>
		public virtual bool CanExecute( object parameter ) { return ViewModel != null; }

		/** <summary>Execute a command, will fire Preview event before execution and Executed event afterwards</summary> */
		public void Execute( object parameter ) {
			// One args instance is passed to both events. If ExecuteInherentLogic throws, Executed
			// is never raised.
			var eventArgs = new ProfileCommandExecutedEventArgs( this, parameter );
			OnPreviewExecuted( eventArgs );
			ExecuteInherentLogic( parameter );
			OnExecuted( eventArgs );
		}

		/// <summary>
		/// Subclass work, run after PreviewExecuted and before Executed.
		/// </summary>
		protected abstract void ExecuteInherentLogic( object parameter );

		/** <summary>Helper function for triggering an change notification to any subscribers/bindings</summary> */

		public void FirePropertyChanged( string propertyName ) {
			// With no subscribers this does nothing.
			if ( PropertyChanged != null ) {
				PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}

		protected virtual void OnExecuted( ProfileCommandExecutedEventArgs e ) {
			if ( Executed != null ) {
				Executed( this, e );
			}
		}

		protected virtual void OnPreviewExecuted( ProfileCommandExecutedEventArgs e ) {
			if ( PreviewExecuted != null ) {
				PreviewExecuted( this, e );
			}
		}

		/// <summary>
		/// Forwards to CommandManager.RequerySuggested, so CanExecute is re-queried only on WPF's
		/// own requery triggers. Setting ViewModel raises nothing by itself.
		/// </summary>
		public event EventHandler CanExecuteChanged {
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
