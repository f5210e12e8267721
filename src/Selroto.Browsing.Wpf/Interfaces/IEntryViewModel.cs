using System.ComponentModel;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Wpf.Interfaces
{
    /// <summary>
    /// A browser entry as shown: the entry itself (title, path, date) plus its model and thumbnail.
    /// Folder view models are entries too, so comparers can sort both.
    /// </summary>
    public interface IEntryViewModel : IEntry, INotifyPropertyChanged
    {
        /// <summary>
        /// The browsed entry.
        /// </summary>
        IEntry Model { get; }

        /// <summary>
        /// An image source for the entry, or null.
        /// </summary>
        object Thumbnail { get; }
    }
}
