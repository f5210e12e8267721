/*
 * Declares a view model that exposes the change-notifying model it wraps.
 */
using System.ComponentModel;

namespace Selroto.Collections
{
    public interface IViewModel<TModel> where TModel : INotifyPropertyChanged
    {
        TModel Model { get; }
    }
}
