namespace Selroto.Collections
{
    using System;

    /// <summary>Type that contains tracking actions for the <see cref="ObservableCollectionItemTracker{TItem}"/> type.</summary>
    /// <typeparam name="TItem">Item type</typeparam>
    public class ObservableCollectionItemTrackerActionPlan<TItem>
    {
        /// <summary>Gets or sets the tracking action that is performed when an item starts being tracked.</summary>
        public Action<TItem> OnTrackingStarted { get; set; }

        /// <summary>Gets or sets the tracking action that is performed when an item stops being tracked.</summary>
        public Action<TItem> OnTrackingStopped { get; set; }
    }
}
