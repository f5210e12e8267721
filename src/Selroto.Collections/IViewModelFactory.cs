/*
 * Declares a factory that wraps a change-notifying model in a new view model instance.
 */
using System.ComponentModel;

namespace Selroto.Collections
{
    public interface IViewModelFactory<TViewModel, TModel>
     where TViewModel : class, IViewModel<TModel>
     where TModel : INotifyPropertyChanged
    {
        TViewModel CreateViewModel(TModel model);
    }
}
