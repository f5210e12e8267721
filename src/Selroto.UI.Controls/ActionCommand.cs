using System;
using System.Windows.Input;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// A command that runs an action with its parameter, cast to <typeparamref name="T"/>; it can
    /// always execute.
    /// </summary>
    public class ActionCommand<T> : ICommand
    {
        private readonly Action<T> action;

        private ActionCommand(Action<T> action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public static ActionCommand<T> Do(Action<T> action)
        {
            return new ActionCommand<T>(action);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            action((T)parameter);
        }
    }
}
