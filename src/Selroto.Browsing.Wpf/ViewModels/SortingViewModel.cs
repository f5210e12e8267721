using System.Collections;
using System.Collections.Generic;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf.ViewModels
{
    /// <summary>
    /// The browser's sort orders: entries by <see cref="SortMode"/>, folders by
    /// <see cref="FolderSortMode"/>, both in the <see cref="Descending"/> direction. The menu items
    /// (and the grid column headers that carry them) pick the entry sort key; picking the current
    /// key again flips the direction.
    /// </summary>
    public class SortingViewModel : BaseViewModel, ISortingViewModel
    {
        private readonly List<SortingMenuItemViewModel> menuItems;
        private bool descending;
        private BrowserSortMode sortMode;
        private BrowserSortMode folderSortMode;
        private IComparer currentSort;
        private IComparer currentFolderSort;
        private bool updatingMenuItems;

        public SortingViewModel()
        {
            menuItems = new List<SortingMenuItemViewModel>
            {
                new SortingMenuItemViewModel { Header = "Sort by Title", ColumnHeader = "Title", SortMode = BrowserSortMode.Title },
                new SortingMenuItemViewModel { Header = "Sort by Date", ColumnHeader = "Updated", SortMode = BrowserSortMode.LastUpdated }
            };
            foreach (var item in menuItems)
            {
                item.Clicked = clicked => SortBy(((SortingMenuItemViewModel)clicked).SortMode);
                item.Checked = (checkedItem, isChecked) => SortBy(((SortingMenuItemViewModel)checkedItem).SortMode);
            }
        }

        public bool Descending
        {
            get { return descending; }
            set
            {
                if (!Set(ref descending, value))
                    return;
                // New comparers in the new direction; only "Descending" is raised, and its
                // handler applies CurrentSort.
                currentSort = CreateComparer(sortMode);
                currentFolderSort = CreateComparer(folderSortMode);
                UpdateMenuItems();
            }
        }

        public BrowserSortMode SortMode
        {
            get { return sortMode; }
            set
            {
                if (!Set(ref sortMode, value))
                    return;
                CurrentSort = CreateComparer(sortMode);
                UpdateMenuItems();
            }
        }

        public BrowserSortMode FolderSortMode
        {
            get { return folderSortMode; }
            set
            {
                if (Set(ref folderSortMode, value))
                    CurrentFolderSort = CreateComparer(folderSortMode);
            }
        }

        public IComparer CurrentSort
        {
            get { return currentSort; }
            private set { Set(ref currentSort, value); }
        }

        public IComparer CurrentFolderSort
        {
            get { return currentFolderSort; }
            private set { Set(ref currentFolderSort, value); }
        }

        /// <summary>
        /// A list, so the grid columns can bind to its items by index.
        /// </summary>
        public IEnumerable<IMenuItemViewModel> MenuItems
        {
            get { return menuItems; }
        }

        /// <summary>
        /// Takes the stored sorting.
        /// </summary>
        public void LoadSettings(IBrowserSettingsViewModel settings)
        {
            Descending = settings.Descending;
            SortMode = settings.SortMode;
            FolderSortMode = settings.FolderSortMode;
        }

        /// <summary>
        /// Sorts the entries by the key, or flips the direction if they already are.
        /// </summary>
        private void SortBy(BrowserSortMode mode)
        {
            if (updatingMenuItems)
                return;
            if (mode == SortMode)
                Descending = !Descending;
            else
                SortMode = mode;
            // A click on the checked item unchecks it in the menu; it stays the sort key.
            UpdateMenuItems();
        }

        private void UpdateMenuItems()
        {
            updatingMenuItems = true;
            foreach (var item in menuItems)
            {
                item.IsChecked = item.SortMode == sortMode;
                item.IsDescending = item.IsChecked && descending;
            }
            updatingMenuItems = false;
        }

        private IComparer CreateComparer(BrowserSortMode mode)
        {
            switch (mode)
            {
                case BrowserSortMode.Title:
                    return new TitleComparer { Descending = descending };
                case BrowserSortMode.LastUpdated:
                    return new TimeComparer { Descending = descending };
                default:
                    return null;
            }
        }
    }
}
