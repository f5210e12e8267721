/*
 * Overrides the base folder view model's child factories so that subfolders it builds become feed
 * folder view models and its entries become feed entry view models.
 */
using System.Diagnostics.CodeAnalysis;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Wpf.Interfaces;
using Selroto.Browsing.Wpf.ViewModels;

namespace Selroto.Browsing.Feeds.Controls.Wpf {

    [SuppressMessage("", "For WPF the name Folder is fine.")]
    public class FeedFolderViewModel : FolderViewModel {

        public FeedFolderViewModel(IFolder folder, IBrowserViewModel browser = null, IFolderViewModel parent = null)
            : base(folder, browser, parent) {
        }

        protected override FolderViewModel CreateSubFolderViewModel(IFolder ifolder) {
            // Passing the same Browser and this instance as parent keeps nested feed folders
            // attached to one browser.
            return new FeedFolderViewModel(ifolder, Browser, this);
        }

        protected override EntryViewModel CreateSubEntryViewModel(IEntry ientry) {
            return new FeedEntryViewModel(ientry);
        }
    }
}
