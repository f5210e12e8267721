using System.Windows.Input;

namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// Loading further pages of a paged folder.
    /// </summary>
    public interface IPagingViewModel
    {
        ICommand ShowMoreCommand { get; }

        /// <summary>
        /// Number of entries on all pages, null when unknown.
        /// </summary>
        long? TotalCount { get; }
    }
}
