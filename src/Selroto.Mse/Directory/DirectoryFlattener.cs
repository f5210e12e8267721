using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selroto.Mse.Directory.Model;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Directory
{
  /// <summary>
  /// Creates a collection that represents all reachable items in a directory hierarchy.
  /// </summary>
  /// <remarks>
  /// <para>Be sure to call the <see cref="ICompletable.IsComplete"/> property, and/or listen to
  /// the <see cref="ICompletable.IsComplete"/> property so that the data model contents can be verified, before it can be manipulated/used.</para>
  /// </remarks>
  internal class DirectoryFlattener : ICompletable, System.ComponentModel.INotifyPropertyChanged
  {
    private readonly IDirectoryModel directory;
    private readonly ObservableCollection<IDirectoryItemModel> flatView;
    private readonly ReadOnlyObservableCollection<IDirectoryItemModel> readOnlyFlatView; // constructed around flatView
    private readonly Dictionary<IDirectoryItemModel, DirectoryEntryWrapper> wrapperDictionary;
    private bool isComplete;

    /// <summary>
    /// Initializes a new <see cref="DirectoryFlattener"/> instance.
    /// </summary>
    /// <param name="directory">Directory that is to be flattened.</param>
    /// <exception cref="ArgumentNullException"><paramref name="directory"/> is null.</exception>
    public DirectoryFlattener(IDirectoryModel directory)
    {
      if (directory == null) { throw new ArgumentNullException("directory"); }
      this.directory = directory;

      // Initialize:
      flatView = new ObservableCollection<IDirectoryItemModel>();
      // Consumers get this read-only wrapper, so every change made through flatView still reaches
      // their CollectionChanged handlers.
      readOnlyFlatView = new ReadOnlyObservableCollection<IDirectoryItemModel>(flatView);
      wrapperDictionary = new Dictionary<IDirectoryItemModel, DirectoryEntryWrapper>();

      // Flatten directory when it's done loading:
      CompletionTrigger.CreateFor(this.directory).CompletionTask.ContinueWith(_ => OnDirectoryLoaded(), TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Gets a value indicating whether flattening of the directory has been completed.
    /// </summary>
    public bool IsComplete
    {
      get { return isComplete; }
      // Any assignment throws. The value only turns true inside OnDirectoryLoaded.
      set { throw new NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, as this object manages its own state."); }
    }

    /// <summary>
    /// Gets a read-only collection consisting of all reachable items in the directory.
    /// </summary>
    public ReadOnlyObservableCollection<IDirectoryItemModel> FlatView { get { return readOnlyFlatView; } }

    /// <summary>
    /// The continuation executes synchronously, so this normally runs on whichever thread completes
    /// the load task.
    /// </summary>
    private void OnDirectoryLoaded()
    {
      // This is set before the entries are added, so FlatView change handlers already see
      // IsComplete as true. The IsComplete notification below fires only after the whole tree is
      // in FlatView.
      isComplete = true;

      // The root itself is included. Every entry gets a wrapper that keeps watching its children.
      OnChildrenAdded(GetAllDirectoryEntries(directory.Root));

      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsComplete"));
      }
    }

    /// <summary>
    /// Each removed or added child stands for its whole subtree, walked as it is at the time of the
    /// event, not as it was when added. Removals are applied before additions.
    /// </summary>
    private void OnChildrenCollectionChanged(object sender, EasyCollectionChangedEventArgs<IDirectoryItemModel> e)
    {
      // SelectMany is lazy, so each subtree is walked while OnChildrenRemoved iterates.
      OnChildrenRemoved(e.Removed.SelectMany(entry => GetAllDirectoryEntries(entry)));
      OnChildrenAdded(e.Added.SelectMany(entry => GetAllDirectoryEntries(entry)));
    }

    private void OnChildrenRemoved(IEnumerable<IDirectoryItemModel> removed)
    {
      foreach (var directoryEntry in removed)
      {
        // The indexer throws KeyNotFoundException for an entry that was never added. Detach
        // unhooks the wrapper from the entry's events before the wrapper leaves the dictionary.
        wrapperDictionary[directoryEntry].Detach();
        wrapperDictionary.Remove(directoryEntry);
        flatView.Remove(directoryEntry);
      }
    }

    private void OnChildrenAdded(IEnumerable<IDirectoryItemModel> added)
    {
      foreach (var directoryEntry in added)
      {
        var wrapper = new DirectoryEntryWrapper(directoryEntry);

        // Each item may be reachable only once. A second occurrence throws ArgumentException here,
        // and the entries before it stay added.
        wrapperDictionary.Add(directoryEntry, wrapper);

        // The wrapper snapshots the entry's children on construction. Later differences against
        // that snapshot come back through this handler.
        wrapper.ChildrenCollectionChanged += OnChildrenCollectionChanged;

        flatView.Add(directoryEntry);
      }
    }

    /// <summary>
    /// Creates a sequence that represents a breadth-first traversal of the <paramref name="root"/> entry's reachable children.
    /// </summary>
    private IEnumerable<IDirectoryItemModel> GetAllDirectoryEntries(IDirectoryItemModel root)
    {
      // The walk is breadth-first, root first. A root R with children A and B, where A has child
      // C, yields R, A, B, C. The iterator is lazy, so Children is read when each entry is
      // dequeued, and a null Children counts as a leaf.
      var queue = new Queue<IDirectoryItemModel>();

      queue.Enqueue(root);

      while (queue.Count > 0)
      {
        var entry = queue.Dequeue();

        yield return entry;

        if (entry.Children != null)
        {
          foreach (var child in entry.Children)
          {
            queue.Enqueue(child);
          }
        }
      }
    }

    /// <summary>
    /// Facilitates simple/easy detection of whether the members of a collection have changed.
    /// It does this by calculating (and storing internally) the difference between two collections.
    /// </summary>
    private static class EasyCollectionChangedEventArgs
    {
      /// <summary>
      /// Null on either side counts as empty. Except compares by Equals and drops duplicates:
      /// previous {A, B} and current {B, C} give removed [A] and added [C]. ToArray fixes the
      /// result now, because the caller edits the previous set right afterwards.
      /// </summary>
      public static EasyCollectionChangedEventArgs<TItem> Calculate<TItem>(IEnumerable<TItem> previousItems, IEnumerable<TItem> currentItems)
      {
        previousItems = previousItems ?? Enumerable.Empty<TItem>();
        currentItems = currentItems ?? Enumerable.Empty<TItem>();

        var removed = previousItems.Except(currentItems).ToArray();
        var added = currentItems.Except(previousItems).ToArray();

        return new EasyCollectionChangedEventArgs<TItem>(removed, added);
      }
    }

    private class EasyCollectionChangedEventArgs<TItem> : EventArgs
    {
      private readonly TItem[] removed;
      private readonly TItem[] added;
      
      public EasyCollectionChangedEventArgs(TItem[] removed, TItem[] added)
      {
        this.removed = removed;
        this.added = added;
      }

      public TItem[] Removed { get { return removed; } }
      public TItem[] Added { get { return added; } }
      public bool HasChanges { get { return (Removed.Length > 0) || (Added.Length > 0); } }
    }

    /// <summary>
    /// Watches one entry both for replacement of its Children collection and for changes inside it.
    /// It reports the difference in direct children only, and the flattener expands those into
    /// subtrees.
    /// </summary>
    private class DirectoryEntryWrapper
    {
      private readonly IDirectoryItemModel directoryEntry;
      /// <summary>
      /// Holds the last known direct children. Diffs are taken against this snapshot, not the event
      /// arguments, so Reset and batched changes are handled the same way.
      /// </summary>
      private readonly HashSet<IDirectoryItemModel> children;
      /// <summary>
      /// Holds the collection currently subscribed to, so the handler can be removed from it after
      /// Children is replaced.
      /// </summary>
      private ObservableCollection<IDirectoryItemModel> directoryEntryChildrenCollectionReference;

      public DirectoryEntryWrapper(IDirectoryItemModel directoryEntry)
      {
        this.directoryEntry = directoryEntry;
        this.children = new HashSet<IDirectoryItemModel>();

        if (directoryEntry.Children != null)
        {
          foreach (var child in directoryEntry.Children)
          {
            children.Add(child);
          }
        }

        this.directoryEntry.PropertyChanged += DirectoryEntryPropertyChanged;

        UpdateDirectoryEntryChildrenCollectionChangeSubscription();
      }

      public event EventHandler<EasyCollectionChangedEventArgs<IDirectoryItemModel>> ChildrenCollectionChanged;

      public void Detach()
      {
        if (directoryEntry.Children != null)
        {
          directoryEntry.Children.CollectionChanged -= OnDirectoryEntryChildrenCollectionChanged;
        }

        directoryEntry.PropertyChanged -= DirectoryEntryPropertyChanged;
      }

      private void UpdateDirectoryEntryChildrenCollectionChangeSubscription()
      {
        // The same instance, including both being null, means the subscription is already right.
        // Returning here avoids subscribing twice.
        if (directoryEntry.Children == directoryEntryChildrenCollectionReference) { return; }

        if (directoryEntryChildrenCollectionReference != null)
        {
          directoryEntryChildrenCollectionReference.CollectionChanged -= OnDirectoryEntryChildrenCollectionChanged;
          directoryEntryChildrenCollectionReference = null;
        }

        if (directoryEntry.Children != null)
        {
          directoryEntryChildrenCollectionReference = directoryEntry.Children;
          directoryEntry.Children.CollectionChanged += OnDirectoryEntryChildrenCollectionChanged;
        }
      }

      /// <summary>
      /// The event arguments are ignored, and the change is worked out from the snapshot instead.
      /// </summary>
      private void OnDirectoryEntryChildrenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
        OnChildrenCollectionChanged();
      }

      private void DirectoryEntryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
        if (e.PropertyName != "Children") { return; }

        // Transfer children collection, and react to change in the collection contents:
        UpdateDirectoryEntryChildrenCollectionChangeSubscription();
        // The diff runs after resubscribing, so it compares against the new collection's contents.
        OnChildrenCollectionChanged();
      }

      private void OnChildrenCollectionChanged()
      {
        // A null Children counts as empty, so every previous child is reported removed.
        var childrenCollectionDifference = EasyCollectionChangedEventArgs.Calculate(children, directoryEntry.Children);

        // Replacing Children with a collection holding the same items, or moving an item within
        // it, raises nothing.
        if (!childrenCollectionDifference.HasChanges) { return; }

        // The snapshot is updated before the event is raised, so a handler that triggers another
        // diff compares against the new state.
        foreach (var removedChild in childrenCollectionDifference.Removed)
        {
          children.Remove(removedChild);
        }
        foreach (var addedChild in childrenCollectionDifference.Added)
        {
          children.Add(addedChild);
        }

        // Notify about post-operation state, but don't provide new directory entries:
        if (ChildrenCollectionChanged != null)
        {
          ChildrenCollectionChanged(this, childrenCollectionDifference);
        }
      }
    }
  }
}
