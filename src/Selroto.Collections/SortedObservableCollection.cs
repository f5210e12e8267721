namespace Selroto.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>Type that implements an <see cref="ObservableCollection{T}"/> whose items are automatically sorted whenever items are added.</summary>
    /// <typeparam name="T">Item type</typeparam>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>The unsorted collection the items are taken from.</summary>
        protected readonly ObservableCollection<T> UnSortedCollection;
        /// <summary>
        /// Order, insert position and sorting all read this value, so it must not be null when the
        /// collection is built or reassigned.
        /// </summary>
        private SortingCriteria<T> sortingCriteria;
        /// <summary>
        /// Set while mirroring a change from the unsorted source; the overrides then change this
        /// list directly instead of forwarding the change back to the source.
        /// </summary>
        private bool isInUnsortedChangeEvent;
        /// <summary>Whether the items are currently being sorted.</summary>
        private bool isSorting;

        /// <summary>Initializes a new instance of the <see cref="SortedObservableCollection{T}"/> class.</summary>
        /// <param name="criteria">The sorting criteria.</param>
        public SortedObservableCollection(SortingCriteria<T> criteria)
            : this(criteria, new ObservableCollection<T>()) {
        }

        /// <summary>Initializes a new instance of the <see cref="SortedObservableCollection{T}" /> class.</summary>
        /// <param name="criteria">The sorting criteria.</param>
        /// <param name="unSortedCollection">An unsorted observable of T to do the initial sorting and listen to changes on.</param>
        public SortedObservableCollection(SortingCriteria<T> criteria, ObservableCollection<T> unSortedCollection)
        {
            this.sortingCriteria = criteria;
            this.UnSortedCollection = unSortedCollection;
            for (int i = 0; i < unSortedCollection.Count; i++)
            {
                // The base insert skips the override so the initial copy is not written back into
                // the unsorted source.
                base.InsertItem(i, unSortedCollection[i]);
            }
            Sort();
            this.UnSortedCollection.CollectionChanged += UnSortedCollectionCollectionChanged;
        }

        /// <summary>Gets or sets the sorting criteria of the collection.</summary>
        public SortingCriteria<T> Sorting
        {
            get { return this.sortingCriteria; }
            set
            {
                // Only a different instance resorts; changing the comparer's behaviour behind the
                // same instance needs an explicit call to Sort.
                if (!(ReferenceEquals(value, this.sortingCriteria)))
                {
                    this.sortingCriteria = value;
                    this.Sort();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the changed event Should be triggered for each sorting operation.
        /// </summary>
        /// <remarks>
        /// If not disabled the changed event will be triggered for every change in the collection's sorting.
        /// </remarks>
        public bool DisableSortEvents { get; set; }

        /// <summary>Sorts the components of the observable collection properly.</summary>
        /// <remarks>This is required if an item's internal sorting values change.</remarks>
        public void Sort()
        {
            switch (this.sortingCriteria.Order)
            {
                case SortOrder.Ascending:
                    // Sorting the backing list in place raises no change events, whereas the other
                    // branch moves items one at a time and raises one event per move.
                    if (DisableSortEvents)
                    {
                        ((List<T>)Items).Sort((x, y) => Sorting.Comparer.Compare(x, y));
                    }
                    else
                    {
                        this.InternalSort(this.Items.OrderBy(a => a, this.Sorting.Comparer));
                    };
                    break;
                case SortOrder.Descending:
                    if (DisableSortEvents)
                    {
                        ((List<T>)Items).Sort((x, y) => Sorting.Comparer.Compare(y, x));
                    }
                    else
                    {
                        this.InternalSort(this.Items.OrderByDescending(a => a, this.Sorting.Comparer)); 
                    };
                    break;
                default:
                    // In original order every slot is copied from the source at the same index,
                    // which relies on both lists holding the same number of items.
                    for (int i = 0; i < this.Count; i++)
                    {
                        this.Items[i] = this.UnSortedCollection[i];
                    };
                    if (!DisableSortEvents)
                    {
                        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                    break;
            }
        }

        /// <summary>Inserts a new item before the item at the specified index.</summary>
        /// <param name="index">The index.</param>
        /// <param name="newItem">The new item.</param>
        protected override void InsertItem(int index, T newItem)
        {
            if (!this.isInUnsortedChangeEvent)
            {
                // Outside a mirrored change the insert goes to the source only, and this list
                // gains the item when the source raises its Add event.
                this.UnSortedCollection.Insert(index, newItem);
            }
            else
            {
                if (this.Sorting.Order == SortOrder.NoSort)
                {
                    base.InsertItem(index, newItem);
                }
                else
                {
                    // When sorted the source index is ignored; the item goes to its sorted
                    // position instead.
                    var newSortedIndex = this.FindSortedIndex(newItem);
                    base.InsertItem(newSortedIndex, newItem);
                }
            }
        }

        /// <summary>Sets an item of the collections as before.</summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        protected override void SetItem(int index, T item)
        {
            if (!this.isInUnsortedChangeEvent)
            {
                T oldItem = base[index];
                // The source slot is found by the first equal item, so with duplicates the first
                // matching source entry is the one replaced.
                int unsortedIndex = this.UnSortedCollection.IndexOf(oldItem);
                this.UnSortedCollection[unsortedIndex] = item;
            }
            else
            {
                base.SetItem(index, item);
            }
        }

        /// <summary>Moves the item inside of the collections that have different sorting criterias.</summary>
        /// <param name="oldIndex">Old index in the sorted collection.</param>
        /// <param name="newIndex">The new index in the sorted collection.</param>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // During sorting and mirroring the move is applied here; a caller's move is forwarded
            // only in original order and otherwise dropped, since the sort decides positions.
            if (this.isInUnsortedChangeEvent || this.isSorting)
            {
                base.MoveItem(oldIndex, newIndex);
            }
            else
            {
                if (this.Sorting.Order == SortOrder.NoSort)
                {
                    this.UnSortedCollection.Move(oldIndex, newIndex);
                }
            }
        }

        /// <summary>Begins sorting of collection.</summary>
        protected void BeginSorting()
        {
            this.isSorting = true;
        }

        /// <summary>Ends sorting of collection.</summary>
        protected void EndSorting()
        {
            this.isSorting = false;
        }

        /// <summary>Finds the index of item that has to be inserted for sorted insertion.</summary>
        /// <param name="item">Item that should be inserted.</param>
        /// <returns>First index where the item is supposed to be sorted-inserted.</returns>
        protected int FindSortedIndex(T item)
        {
            int newSortedIndex = 0;
            if (this.Sorting.Order == SortOrder.Ascending)
            {
                // Ascending stops at the first item greater than the new one, so equal items keep
                // their arrival order; [1,3,3,5] with a new 3 gives index 3.
                foreach (T componentItem in this)
                {
                    if (Sorting.Comparer.Compare(componentItem, item)>0)
                    {
                        return newSortedIndex;
                    }
                    newSortedIndex++;
                }
            }
            else if (this.Sorting.Order == SortOrder.Descending)
            {
                foreach (T componentItem in this)
                {
                    if (this.Sorting.Comparer.Compare(componentItem, item)<0)
                    {
                        return newSortedIndex;
                    }
                    newSortedIndex++;
                }
            }
            // When no larger (or smaller) item is found, or the order is unsorted, the item goes
            // at the end.
            return this.Count;
        }

        /// <summary>Removes the specified index.</summary>
        /// <param name="index">The index.</param>
        protected override void RemoveItem(int index)
        {
            if (!this.isInUnsortedChangeEvent)
            {
                // Removal is forwarded by value, so the source loses its first equal item, which
                // may not be the one at this index.
                this.UnSortedCollection.Remove(base[index]);
            }
            else
            {
                base.RemoveItem(index);
            }
        }

        /// <summary>Removes all items.</summary>
        protected override void ClearItems()
        {
            if (!this.isInUnsortedChangeEvent)
            {
                this.UnSortedCollection.Clear();
            }
            else
            {
                base.ClearItems();
            }
        }

        /// <summary>Internals the sorts the collection.</summary>
        /// <param name="sortedEnumeration">The sorted enumeration.</param>
        private void InternalSort(IEnumerable<T> sortedEnumeration)
        {
            int newIndex = 0;
            // The sorted sequence is materialised first because the moves below change the list
            // the lazy ordering reads from.
            List<T> actualItems = sortedEnumeration.ToList();
            this.BeginSorting();
            try
            {
                foreach (T item in actualItems)
                {
                    // Searching by value finds the first equal item, so duplicates land next to
                    // each other and the result still comes out sorted.
                    this.Move(base.IndexOf(item), newIndex);
                    newIndex++;
                }
            }
            finally
            {
                this.EndSorting();
            }
        }

        /// <summary>Handles the CollectionChanged event of the unSortedCollection control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void UnSortedCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Cleared in the finally block so a failing change does not leave later caller edits
            // applied only to this list.
            this.isInUnsortedChangeEvent = true;
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            this.InsertItem(e.NewStartingIndex + i, (T)e.NewItems[i]);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (T item in e.OldItems)
                        {
                            // Removed by value, since the source index does not match this list's
                            // position when sorted.
                            base.Remove(item);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            this.ReplaceItem((T)e.OldItems[i], (T)e.NewItems[i]);
                        }
                        if (this.Sorting.Order != SortOrder.NoSort)
                        {
                            // Replacing in place keeps the old item's position, so a sorted list
                            // is resorted afterwards.
                            this.Sort();
                        }
                        break;
                    case NotifyCollectionChangedAction.Move:
                        if (this.Sorting.Order == SortOrder.NoSort)
                        {
                            this.Move(e.OldStartingIndex, e.NewStartingIndex);
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Only the copy is cleared; items the source still holds after a reset are
                        // not copied back in.
                        this.Clear();
                        break;
                    default:
                        // Any action not listed here is rejected.
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally
            {
                this.isInUnsortedChangeEvent = false;
            }
        }

        /// <summary>Replaces item in the collection.</summary>
        /// <param name="oldItem">Old item.</param>
        /// <param name="newItem">New item.</param>
        private void ReplaceItem(T oldItem, T newItem)
        {
            int index = base.IndexOf(oldItem);
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("oldItem", "oldItem not found in the collection");
            }
            base[index] = newItem;
        }
    }
}
