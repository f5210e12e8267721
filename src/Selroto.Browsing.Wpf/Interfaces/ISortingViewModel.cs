using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// The current sort orders of entries and folders, and the menu items that change them.
    /// </summary>
    public interface ISortingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Sort order of the entries; null keeps the order they came in.
        /// </summary>
        IComparer CurrentSort { get; }

        /// <summary>
        /// Sort order of the folders; null keeps the order they came in.
        /// </summary>
        IComparer CurrentFolderSort { get; }

        IEnumerable<IMenuItemViewModel> MenuItems { get; }
    }

    /// <summary>
    /// An item of a browser menu.
    /// </summary>
    public interface IMenuItemViewModel
    {
        string Header { get; }
    }

    /// <summary>
    /// A menu item that sorts by one key; it also serves as the header of that key's grid column.
    /// </summary>
    public interface ISortingMenuItemViewModel : IMenuItemViewModel
    {
        string ColumnHeader { get; }

        /// <summary>
        /// Sorts by this key, or flips the direction when already sorted by it.
        /// </summary>
        void Click();
    }
}
