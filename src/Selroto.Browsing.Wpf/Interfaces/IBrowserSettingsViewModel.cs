using System.ComponentModel;
using System.Windows.Controls;

namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// The browser's stored settings: sorting and the grid columns' order and widths.
    /// </summary>
    public interface IBrowserSettingsViewModel : INotifyPropertyChanged
    {
        bool Descending { get; set; }
        BrowserSortMode SortMode { get; set; }
        BrowserSortMode FolderSortMode { get; set; }

        /// <summary>
        /// Remembers the columns' order and widths.
        /// </summary>
        void CopyGridViewSettings(GridViewColumnCollection columnCollection);

        /// <summary>
        /// Puts the columns in the remembered order and widths.
        /// </summary>
        void ApplySettingsToGridView(GridViewColumnCollection columnCollection);
    }
}
