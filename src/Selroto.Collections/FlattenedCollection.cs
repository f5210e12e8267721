namespace Selroto.Collections
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>Observable collection that holds the items of several observable collections one after another
    /// and follows their changes.</summary>
    /// <typeparam name="T">Item type.</typeparam>
    public class FlattenedCollection<T> : ObservableCollection<T>
    {
        /// <summary>The collections, in the order their items appear.</summary>
        private readonly ObservableCollection<T>[] parts;

        /// <summary>Initializes a new instance of the <see cref="FlattenedCollection{T}"/> class.</summary>
        /// <param name="parts">The collections whose items are joined, in this order.</param>
        public FlattenedCollection(params ObservableCollection<T>[] parts)
        {
            this.parts = parts;
            foreach (var part in parts)
            {
                part.CollectionChanged += this.PartCollectionChanged;
            }
            this.Rebuild();
        }

        private void PartCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items of the collections before the changed one come first.
            int offset = this.parts.TakeWhile(part => !ReferenceEquals(part, sender)).Sum(part => part.Count);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this.Insert(offset + e.NewStartingIndex + i, (T)e.NewItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        this.RemoveAt(offset + e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        this[offset + e.NewStartingIndex + i] = (T)e.NewItems[i];
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    this.Move(offset + e.OldStartingIndex, offset + e.NewStartingIndex);
                    break;
                default:
                    this.Rebuild();
                    break;
            }
        }

        private void Rebuild()
        {
            this.Clear();
            foreach (var item in this.parts.SelectMany(part => part))
            {
                this.Add(item);
            }
        }
    }
}
