using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// The browser: a folder whose sub-folders are the root folders, with the selected folder and
    /// entry, sorting and settings, and what its folders need to refresh.
    /// </summary>
    public interface IBrowserViewModel : IFolderViewModel
    {
        IBrowserSettingsViewModel Settings { get; set; }
        ISortingViewModel Sorting { get; }
        IFolderViewModel SelectedFolder { get; set; }
        IEntryViewModel SelectedEntry { get; set; }

        /// <summary>
        /// Run with the entry the user picked (double click, Enter).
        /// </summary>
        ICommand EntrySelectedByUserCommand { get; }

        ObservableCollection<IFolderViewModel> RootFolders { get; }

        /// <summary>
        /// Milliseconds between the last keystroke of a search and the search.
        /// </summary>
        int SearchDelay { get; set; }

        bool AutoLoadOnExpand { get; set; }
        TaskScheduler TaskSchedulerForBackground { get; set; }
        TaskScheduler TaskSchedulerForGui { get; set; }

        void ChangeSelectedEntries(IEnumerable<IEntryViewModel> addedEntries, IEnumerable<IEntryViewModel> removedEntries);

        IRefreshContext CreateRefreshContext(CancellationToken token, ICredentials credentials, string refreshPath, string filterOrSearchText);
    }
}
