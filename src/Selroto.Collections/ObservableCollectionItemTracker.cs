namespace Selroto.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>Type that helps tracking items in an <see cref="ObservableCollection{TItem}">observable collection</see>.
    /// An action plan determines what to do when items enter or leave the observable collection.</summary>
    /// <typeparam name="TItem">Item type</typeparam>
    public class ObservableCollectionItemTracker<TItem>
    {
        private readonly ObservableCollectionItemTrackerActionPlan<TItem> actionPlan;
        private readonly ObservableCollection<TItem> collection;
        /// <summary>
        /// Each distinct item is counted once per occurrence, so a duplicate in the collection
        /// starts tracking only once and stops only when its last copy leaves.
        /// </summary>
        private readonly CountedBag<TItem> trackedItems;
        /// <summary>Indicator that the tracker has been stopped.</summary>
        private bool isStopped;
        /// <summary>Indicator that the tracker is in a tracking-action.</summary>
        /// <remarks>Used to detect re-entrant modifications to the observable collection, which is not supported.</remarks>
        private bool isExecutingTrackingAction;

        /// <summary>Initializes a new instance of <see cref="ObservableCollectionItemTracker{TItem}"/>.</summary>
        /// <param name="actionPlan">The action-plan that determines what to do as items enter and leave the observable collection.</param>
        /// <param name="collection">The observable collection to track changes in.</param>
        public ObservableCollectionItemTracker(ObservableCollectionItemTrackerActionPlan<TItem> actionPlan, ObservableCollection<TItem> collection)
        {
            if (actionPlan == null)
            {
                throw new ArgumentNullException("actionPlan");
            }
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            this.actionPlan = actionPlan;
            this.collection = collection;
            // The handler is attached before the existing items are admitted; an action that
            // changes the collection during admission raises the re-entrancy exception instead of
            // going unseen.
            this.collection.CollectionChanged += this.OnCollectionChanged;
            this.trackedItems = new CountedBag<TItem>();
            foreach (var item in this.collection)
            {
                this.Admit(item);
            }
        }

        /// <summary>Gets the observable collection that is tracked.</summary>
        public ObservableCollection<TItem> Collection { get { return this.collection; } }

        /// <summary>Stops the tracker by invoking the action-plan <see cref="ObservableCollectionItemTrackerActionPlan{TItem}.OnTrackingStopped"/> for each admitted item,
        /// then ceases observing changes in the observable collection.</summary>
        public void Stop()
        {
            if (this.isStopped)
            {
                return;
            }
            foreach (var item in this.collection)
            {
                this.SignOff(item);
            }
            this.collection.CollectionChanged -= this.OnCollectionChanged;
            this.isStopped = true;
        }

        private void Admit(TItem item)
        {
            // Add returns the count held before this add, so zero means this is the first
            // occurrence and the start action fires once per distinct item.
            if (this.trackedItems.Add(item) == 0)
            {
                this.InvokeTrackingAction(this.actionPlan.OnTrackingStarted, item);
            }
        }
        private void SignOff(TItem item)
        {
            // Remove returns the count held before this removal, so one means the last occurrence
            // just left and the stop action fires once.
            if (this.trackedItems.Remove(item) == 1)
            {
                this.InvokeTrackingAction(this.actionPlan.OnTrackingStopped, item);
            }
        }
        private void InvokeTrackingAction(Action<TItem> action, TItem item)
        {
            // A tracking action that changes the collection would re-enter here through the change
            // handler and is rejected rather than left to corrupt the counts.
            if (this.isExecutingTrackingAction)
            {
                throw new InvalidOperationException("Re-entrant change detected in ObservableCollectionItemTracker.");
            }
            if (action == null)
            {
                return;
            }
            try
            {
                this.isExecutingTrackingAction = true;
                action(item);
            }
            finally
            {
                this.isExecutingTrackingAction = false;
            }
        }
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // New items are admitted before old ones are signed off, so replacing an item
                    // with itself keeps its count above zero and fires neither action.
                    if (e.NewItems != null)
                    {
                        foreach (TItem item in e.NewItems.Cast<TItem>())
                        {
                            this.Admit(item);
                        }
                    }
                    if (e.OldItems != null)
                    {
                        foreach (TItem item in e.OldItems.Cast<TItem>())
                        {
                            this.SignOff(item);
                        }
                    }
                    break;
                // Move needs no case because the set of items does not change.
                case NotifyCollectionChangedAction.Reset:
                    // update the tracking set and admit/sign-off changed/delta items
                    CountedBag<TItem> trackedCollection = this.trackedItems;
                    // After a reset the event carries no item lists, so the difference is worked
                    // out from counts; tracked {a,a,b} against actual {a,c} admits c once and
                    // signs off one a and b.
                    CountedBag<TItem> actualCollection = new CountedBag<TItem>(this.collection);
                    CountedBag<TItem> deltaAddedItems = actualCollection.Minus(trackedCollection);
                    CountedBag<TItem> deltaRemovedItems = trackedCollection.Minus(actualCollection);
                    foreach (TItem item in deltaAddedItems)
                    {
                        this.Admit(item);
                    }
                    foreach (TItem item in deltaRemovedItems)
                    {
                        this.SignOff(item);
                    }
                    break;
            }
        }
    }
}
