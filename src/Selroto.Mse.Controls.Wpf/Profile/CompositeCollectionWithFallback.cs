using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;

namespace Selroto.Mse.Controls.Wpf.Profile
{
	/// <summary>
	/// Composite collection that can contain an item to be displayed when all other items
	/// are removed from the collection.
	/// </summary>
	internal class CompositeCollectionWithFallback : CompositeCollection
	{
		/// <summary>
		/// True while the fallback item is one of the top-level items; every add or remove of it
		/// also updates this flag.
		/// </summary>
		private bool isFallbackItemPresent;
		private object fallbackItem = "No outputs found";

		/// <summary>
		/// Create a new instance of the <see cref="CompositeCollectionWithFallback"/> class.
		/// <remarks>
		/// Initially, the default fallback item is displayed.
		/// </remarks>
		/// </summary>
		public CompositeCollectionWithFallback()
		{
			this.isFallbackItemPresent = true;
			this.Add(this.fallbackItem);
			this.CollectionChanged += TopLevelCollectionChanged;
		}

		/// <summary>
		/// Gets or sets the fallback item to display when all other items are removed
		/// from the collection.
		/// </summary>
		public object FallbackItem
		{
			get 
			{
				return this.fallbackItem;
			}
			set
			{
				if (this.isFallbackItemPresent)
				{
					// Swapping the item while it is shown keeps exactly one fallback entry in the
					// collection.
					this.Remove(this.fallbackItem);
				}
				this.fallbackItem = value;
				if (this.isFallbackItemPresent)
				{
					this.Add(this.fallbackItem);
				}
			}
		}

		private void TopLevelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions are inspected here; removals at the top level never bring back the
			// fallback item.
			if (e.NewItems != null && e.NewItems.Count > 0)
			{
				// Subscribe to CollectionChanged events for all collections whose items
				// are displayed in this collection.
				foreach (var newItem in e.NewItems)
				{
					var newItemCollection = newItem as INotifyCollectionChanged;
					if (newItemCollection != null)
					{
						// Child handlers are never unsubscribed, so a removed container keeps
						// driving fallback updates.
						newItemCollection.CollectionChanged += ChildCollectionChanged;
					}
				}
				// Remove the fallback item as soon as a second item is added to this collection.
				if (this.isFallbackItemPresent && this.CountLeafItems() > 1)
				{
					// Removing raises CollectionChanged again, but it carries no new items, so
					// this handler does nothing further.
					this.Remove(this.FallbackItem);
					this.isFallbackItemPresent = false;
				}
			}
		}

		private void ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Re-add the fallback item if all displayed items have been removed.
			if (e.Action == NotifyCollectionChangedAction.Remove 
				|| e.Action == NotifyCollectionChangedAction.Reset)
			{
				// With the fallback absent, 0 means every child is empty; this also runs when the
				// fallback is already present.
				if (this.CountLeafItems() == 0)
				{
					this.Add(this.FallbackItem);
					this.isFallbackItemPresent = true;
				}
			}
			else
			{
				// Remove the fallback item as soon as a new item is added to this collection.
				if (this.isFallbackItemPresent && this.CountLeafItems() > 1)
				{
					this.Remove(this.FallbackItem);
					this.isFallbackItemPresent = false;
				}
			}
		}

		/// <summary>
		/// Counts items as displayed: each container contributes its collection's size, any other
		/// entry counts as 1, including the fallback item.
		/// </summary>
		private int CountLeafItems()
		{
			int count = 0;
			foreach (var dataContext in this)
			{
				CollectionContainer collectionContainer = dataContext as CollectionContainer;
				if (collectionContainer != null)
				{
					// Cannot use a normal 'is' check to catch CompositeCollection instances here,
					// because CompositeCollection implements IEnumerable and more importantly
					// IEnumerable<object> (which is derived from IEnumerable).
					// Luckily, this framework also contains a built-in wrapper for such cases: 
					// CollectionContainer.
					if (collectionContainer.Collection != null)
					{
						count += collectionContainer.Collection.Cast<object>().Count();
					}
				}
				else
				{
					count++;
				}
			}
			return count;
		}
	}
}
