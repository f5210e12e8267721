/*
 * Provides a show-more command bound to one folder view model plus an optional total item count
 * for paging.
 */
using System.Windows.Input;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf.ViewModels
{
    public class PagingViewModel : IPagingViewModel
    {
        public PagingViewModel(IFolderViewModel folderViewModel, long? totalCount = null)
        {
            // Both running and enabling the command go to the folder, so availability follows the
            // folder's CanShowMore.
            ShowMoreCommand = new RelayCommand(
                _ => folderViewModel.ShowMore()
                , _ => folderViewModel.CanShowMore
                );
            TotalCount = totalCount;
        }

        /// <summary>
        /// Command to lazyload more while paging
        /// </summary>
        public ICommand ShowMoreCommand { get; private set; }

        public long? TotalCount { get; private set; }
    }
}
