namespace Selroto.Collections
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>Extension methods for collections of <see cref="IViewModel{TModel}"/>.</summary>
    public static class ViewModelExtensions
    {
        /// <summary>Finds the view model that wraps the model.</summary>
        /// <typeparam name="TViewModel">View model type.</typeparam>
        /// <typeparam name="TModel">Model type.</typeparam>
        /// <param name="viewModels">The view models.</param>
        /// <param name="model">The model.</param>
        /// <returns>The first view model whose Model equals <paramref name="model"/>, or null.</returns>
        public static TViewModel FindViewModelForModel<TViewModel, TModel>(this IEnumerable<TViewModel> viewModels, TModel model)
            where TViewModel : IViewModel<TModel>
            where TModel : INotifyPropertyChanged
        {
            return viewModels.FirstOrDefault(vm => EqualityComparer<TModel>.Default.Equals(vm.Model, model));
        }
    }
}
