using System;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Utils
{
	/// <summary>
	/// A <see cref="DelegateCommand{TParameter}"/> over an untyped parameter whose can-execute
	/// predicate may be left out, in which case the command can always execute.
	/// </summary>
	public class RelayCommand : DelegateCommand<object>
	{
		public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
			: base(execute, canExecute ?? (_ => true))
		{
		}
	}
}
