/*
 * Lets the operator define a new filter. A visibility filter with a name from the manager is
 * wrapped in a view model and opened in a modal editor window. It reaches the manager only when
 * the dialog returns true; cancelling leaves the manager untouched.
 */
using System;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Playlist.Filter;
using Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel;
using Selroto.Mse.Playlist.Filters;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Playlist.Commands
{
    /// <summary>
    /// Creates a filter with a unique name in the filter editor; on OK it is stored and shown.
    /// </summary>
    public class NewFilterCommand : ICommand
    {
        private readonly FilterManagerViewModel manager;

        public NewFilterCommand(FilterManagerViewModel manager)
        {
            this.manager = manager;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return manager.IsComplete;
        }

        public void Execute(object parameter)
        {
            var filter = new GenericFilterViewModel(manager, new VisibilityFilter(manager.GetUniqueDescription()));
            if (DialogHelper.ShowDialog(new EditFilterWindow(filter)) == true)
            {
                // Passes false, whereas the edit command passes true when its copy must replace
                // the stored filter of the same name.
                manager.AddFilter(filter, false);
                // Selected by its description after it is added, so the new filter becomes the one
                // shown.
                manager.SetFilter(filter.Description);
            }
        }
    }
}
