/*
 * Describes a node of a directory tree that raises property change events. Only Description and
 * Tag are writable, and Children holds further nodes of the same interface.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Selroto.Mse.Directory.Model
{
    public interface IDirectoryItemModel : INotifyPropertyChanged
    {
        string CollectionType { get; }
        string Name { get; }
        string Path { get; }
        string Description { get; set; }
        string RefPath { get; }
        string Tag { get; set; }
        ObservableCollection<IDirectoryItemModel> Children { get; }
    }
}
