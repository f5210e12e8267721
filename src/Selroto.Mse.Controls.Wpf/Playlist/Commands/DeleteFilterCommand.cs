/*
 * Lets the operator delete the filter the manager currently shows. WPF's command manager tells
 * bound controls when to check again whether the command is available. Both that check and the
 * execution treat no filter, or the no-filter entry, as nothing to delete.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Playlist.Commands
{
    /// <summary>
    /// Removes the shown filter after the operator confirms.
    /// </summary>
    public class DeleteFilterCommand : ICommand
    {
        private readonly FilterManagerViewModel manager;

        public DeleteFilterCommand(FilterManagerViewModel manager)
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
            var filter = manager.VisibilityFilter;
            // Execute can run without a prior CanExecute, or after the shown filter changed, so
            // the check is repeated here.
            if (GenericFilterViewModel.IsNullOrEmpty(filter))
            {
                return;
            }
            // The dialog's default answer is Cancel, so pressing Enter deletes nothing; the
            // manager is called only on an explicit OK.
            if (MessageBox.Show("Remove the filter \"" + filter.Description + "\"?", "Remove filter",
                MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                manager.RemoveFilter(filter);
            }
        }
    }
}
