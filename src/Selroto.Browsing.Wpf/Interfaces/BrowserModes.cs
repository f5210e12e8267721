namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// How entries are laid out (settings attribute view_mode).
    /// </summary>
    public enum BrowserViewMode
    {
        Wrap,
        Grid
    }

    /// <summary>
    /// What entries or folders are sorted by (settings attributes sort_mode, folder_sort_mode).
    /// </summary>
    public enum BrowserSortMode
    {
        /// <summary>
        /// Not sorted: the order the folder delivers.
        /// </summary>
        Select,
        Title,
        LastUpdated
    }
}
