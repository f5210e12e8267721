using System;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Playlist.Filter;
using Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel;
using Selroto.Mse.Playlist.Filters;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Playlist.Commands
{
    /// <summary>
    /// Edits a copy of the shown filter in the filter editor; on OK the copy replaces the stored
    /// filter of the same name and is shown.
    /// </summary>
    public class EditFilterCommand : ICommand
    {
        private readonly FilterManagerViewModel manager;

        public EditFilterCommand(FilterManagerViewModel manager)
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
            return !GenericFilterViewModel.IsNullOrEmpty(manager.VisibilityFilter);
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }
            var copy = new GenericFilterViewModel(manager, (GenericPlaylistFilter)manager.VisibilityFilter.PlaylistFilter.Clone());
            if (DialogHelper.ShowDialog(new EditFilterWindow(copy)) == true)
            {
                manager.AddFilter(copy, true);
                manager.SetFilter(copy.Description);
            }
        }
    }
}
