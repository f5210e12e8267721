using System;
using System.Linq;
using System.Windows.Input;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// Implements ICommand for delegation to methods with specific parameter for execution.
	/// This class is inspired by the RelayCommand.cs found in the WPF MVVM Primer articles.
	/// </summary>
	/// <typeparam name="TParameter">The inner parameter handled by the delegated methods.
	/// But its exposed via object or null to adhere to ICommand interface.</typeparam>
	public class DelegateCommand<TParameter> : ICommand
	{
		/// <summary>
		/// The executing method with specific parameter.
		/// Invocation requires cast of the de-facto parameter.
		/// </summary>
		private readonly Action<TParameter> executeDelegate;

		/// <summary>
		/// The can-execute method that typecheck for proper paramater-handling.
		/// Invocation requires cast of the de-facto parameter.
		/// </summary>
		private readonly Func<TParameter, bool> canExecuteDelegate;

		/// <summary>
		/// CTOR
		/// </summary>
		/// <param name="executeDelegate"></param>
		/// <param name="canExecuteDelegate"></param>
		public DelegateCommand(Action<TParameter> executeDelegate, Func<TParameter, bool> canExecuteDelegate)
		{
			this.executeDelegate = executeDelegate;
			this.canExecuteDelegate = canExecuteDelegate;
		}

		/// <summary>
		/// Command is bound to the CommandManager
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			// Handlers go straight to CommandManager.RequerySuggested, so WPF re-queries
			// CanExecute whenever it suggests a requery. This class never raises the event itself.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		/// <summary>
		/// Exposed to the ICommand interaface uses object and not the generic parameter type.
		/// 
		/// This method executes the method given in the CTOR delegate. It takes care of the
		/// underlaying cast from object to TParameter, handles null, and check for the possibility
		/// to execute.
		/// 
		/// </summary>
		/// <param name="parameter"></param>
		public void Execute(object parameter)
		{
			// A parameter of the wrong type, or null, becomes default(TParameter) instead of
			// throwing. For example, a string passed to a DelegateCommand<int> runs with 0.
			var p = (parameter is TParameter) ? (TParameter)parameter : default(TParameter);
			// Execute checks CanExecute itself, so a direct call while the command is disabled
			// does nothing.
			if (CanExecute(p))
			{
				executeDelegate(p);
			}
		}

		/// <summary>
		/// Exposed to the ICommand interaface uses object and not the generic parameter type.
		/// 
		/// This method uses the canExecuteDelegate given in the CTOR to check if this command
		/// can invoke its delegate to the real method. This is a prechek from the CommandManager.
		/// 
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public bool CanExecute(object parameter)
		{
			// Uses the same conversion as Execute, so both delegates always see the same value for
			// a given parameter.
			var p = (parameter is TParameter) ? (TParameter)parameter : default(TParameter);
			return canExecuteDelegate(p);
		}
	}
}
