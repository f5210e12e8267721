namespace Selroto.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>Keeps a collection of view models in step with an observable collection of models, creating a
    /// view model for each model that arrives and dropping the one of each model that leaves.</summary>
    /// <typeparam name="TViewModel">View model type.</typeparam>
    /// <typeparam name="TModel">Model type.</typeparam>
    public class CollectionWrapper<TViewModel, TModel> : IDisposable
        where TViewModel : class, IViewModel<TModel>
        where TModel : INotifyPropertyChanged
    {
        /// <summary>The models.</summary>
        private readonly IEnumerable<TModel> source;
        /// <summary>The view models.</summary>
        private readonly ObservableCollection<TViewModel> target;
        /// <summary>Creates the view models; without one, the view model's constructor taking the model is used.</summary>
        private readonly IViewModelFactory<TViewModel, TModel> factory;

        /// <summary>Initializes a new instance of the <see cref="CollectionWrapper{TViewModel,TModel}"/> class and
        /// adds a view model for each model already in <paramref name="source"/>.</summary>
        /// <param name="source">The models; followed if it implements <see cref="INotifyCollectionChanged"/>.</param>
        /// <param name="target">The view models, kept in the order of the models.</param>
        /// <param name="factory">Creates the view models; null to use the constructor taking the model.</param>
        public CollectionWrapper(IEnumerable<TModel> source, ObservableCollection<TViewModel> target, IViewModelFactory<TViewModel, TModel> factory = null)
        {
            this.source = source;
            this.target = target;
            this.factory = factory;
            foreach (var model in source ?? Enumerable.Empty<TModel>())
            {
                this.Add(this.target.Count, model);
            }
            var observable = source as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged += this.SourceCollectionChanged;
            }
        }

        /// <summary>The handlers of <see cref="ItemAdded"/>.</summary>
        private Action<TViewModel> itemAdded;

        /// <summary>Occurs after a view model was added. A handler is first called for each view model already in
        /// the target, such as those the constructor added, since callers subscribe only once the wrapper exists.</summary>
        public event Action<TViewModel> ItemAdded
        {
            add
            {
                this.itemAdded += value;
                foreach (var viewModel in this.target.ToList())
                {
                    value(viewModel);
                }
            }
            remove { this.itemAdded -= value; }
        }

        /// <summary>Occurs before a view model is removed.</summary>
        public event Action<TViewModel> ItemAboutToBeRemoved;

        /// <summary>Occurs after a view model was removed.</summary>
        public event Action<TViewModel> ItemRemoved;

        /// <summary>Occurs before a view model is replaced by another (old, new).</summary>
        public event Action<TViewModel, TViewModel> ItemAboutToBeReplaced;

        /// <summary>Occurs after a view model was moved.</summary>
        public event Action<TViewModel> ItemMoved;

        /// <summary>Wraps the models into the view models.</summary>
        /// <param name="source">The models.</param>
        /// <param name="target">The view models.</param>
        /// <param name="factory">Creates the view models; null to use the constructor taking the model.</param>
        /// <returns>The wrapper.</returns>
        public static CollectionWrapper<TViewModel, TModel> WrapCollection(IEnumerable<TModel> source, ObservableCollection<TViewModel> target, IViewModelFactory<TViewModel, TModel> factory = null)
        {
            return new CollectionWrapper<TViewModel, TModel>(source, target, factory);
        }

        /// <summary>Stops following the models.</summary>
        public void Dispose()
        {
            var observable = this.source as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged -= this.SourceCollectionChanged;
            }
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this.Add(e.NewStartingIndex < 0 ? this.target.Count : e.NewStartingIndex + i, (TModel)e.NewItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        this.Remove(this.Find(e.OldStartingIndex, (TModel)e.OldItems[i]));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        var oldViewModel = this.Find(e.OldStartingIndex + i, (TModel)e.OldItems[i]);
                        var newViewModel = this.Create((TModel)e.NewItems[i]);
                        Raise(this.ItemAboutToBeReplaced, oldViewModel, newViewModel);
                        this.target[this.target.IndexOf(oldViewModel)] = newViewModel;
                        Raise(this.ItemRemoved, oldViewModel);
                        Raise(this.itemAdded, newViewModel);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    var moved = this.Find(e.OldStartingIndex, (TModel)e.OldItems[0]);
                    this.target.Move(this.target.IndexOf(moved), e.NewStartingIndex);
                    Raise(this.ItemMoved, moved);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (var viewModel in this.target.ToList())
                    {
                        this.Remove(viewModel);
                    }
                    foreach (var model in this.source)
                    {
                        this.Add(this.target.Count, model);
                    }
                    break;
            }
        }

        private TViewModel Create(TModel model)
        {
            return this.factory != null
                ? this.factory.CreateViewModel(model)
                : (TViewModel)Activator.CreateInstance(typeof(TViewModel), model);
        }

        private void Add(int index, TModel model)
        {
            var viewModel = this.Create(model);
            this.target.Insert(Math.Min(index, this.target.Count), viewModel);
            Raise(this.itemAdded, viewModel);
        }

        private void Remove(TViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }
            Raise(this.ItemAboutToBeRemoved, viewModel);
            this.target.Remove(viewModel);
            Raise(this.ItemRemoved, viewModel);
        }

        /// <summary>Finds the view model of a model: at the model's index when the target is in model order
        /// (e.g. with duplicates), else the first one that wraps it.</summary>
        private TViewModel Find(int index, TModel model)
        {
            var comparer = EqualityComparer<TModel>.Default;
            if (index >= 0 && index < this.target.Count && comparer.Equals(this.target[index].Model, model))
            {
                return this.target[index];
            }
            return this.target.FirstOrDefault(vm => comparer.Equals(vm.Model, model));
        }

        private static void Raise(Action<TViewModel> handler, TViewModel viewModel)
        {
            if (handler != null)
            {
                handler(viewModel);
            }
        }

        private static void Raise(Action<TViewModel, TViewModel> handler, TViewModel oldViewModel, TViewModel newViewModel)
        {
            if (handler != null)
            {
                handler(oldViewModel, newViewModel);
            }
        }
    }
}
