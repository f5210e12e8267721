using System;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// A browser folder as shown: its sub-folders and entries as views with a current item, its
    /// loading state, filter and paging, and the selection helpers.
    /// </summary>
    public interface IFolderViewModel : IEntryViewModel
    {
        /// <summary>
        /// The browsed folder.
        /// </summary>
        new IFolder Model { get; }

        ListCollectionView Folders { get; }
        ListCollectionView Entries { get; }

        /// <summary>
        /// Expanding a folder loads it (in the tree).
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Selecting a folder makes it the browser's selected folder.
        /// </summary>
        bool IsSelected { get; set; }

        bool IsLoading { get; }
        bool IsLoadingMore { get; }
        bool HasLoaded { get; }
        bool HasLoadedRelatedPath { get; }
        bool HasError { get; }
        bool CanShowMore { get; }

        IFolderViewModel Parent { get; }
        IFolderViewModel CurrentFolder { get; }
        IEntryViewModel CurrentEntry { get; }
        IBrowserViewModel Browser { get; set; }
        string LastError { get; set; }

        /// <summary>
        /// Filters at once instead of after the search delay.
        /// </summary>
        ICommand ImmediateFilter { get; }

        int? Count { get; }
        int? FolderCount { get; }
        int? EntryCount { get; }
        IPagingViewModel Paging { get; }

        /// <summary>
        /// The refresh running now, or null.
        /// </summary>
        Task RefreshTask { get; }

        Task Refresh();
        Task ShowMore();
        bool SelectPath(string selectThisPath);
        bool SelectFolderWithTitle(string folderTitle);
        bool SelectEntryWithTitle(string entryTitle);
        IEntryViewModel SelectEntry(Predicate<IEntryViewModel> predicate);
    }
}
