using System;
using System.ComponentModel;
using Selroto.Mse.Directory.Model;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Directory
{
  /// <summary>
  /// Wraps around a given <see cref="IElementCollectionModel"/> in order to facilitate easy reacting to - and modifying - the configuration that is stored in MSE.
  /// </summary>
  /// <remarks>
  /// Usage of this component preferably depends on the environment (view) that surfaces the actual <see cref="IElementCollectionModel"/>.
  /// The underlying <see cref="IElementCollectionModel"/> is a volatile component that can lose validity, and if it does, an exception is thrown when the underlying object is accessed.
  /// </remarks>
  public class ElementCollection : ICompletable, INotifyPropertyChanged
  {
    private readonly MseConnection mseConnection;
    private readonly IElementCollectionModelParent elementCollectionModel;
    private readonly CompositeEntityResolver compositeEntityResolver;
    private ResolvedCompositeEntity primaryCollection;
    private ResolvedCompositeEntity fallbackCollection;
    private bool isComplete;
    /// <summary>
    /// This is above zero while PropagateChange writes to the model, so the model's own change
    /// notifications for those writes are ignored.
    /// </summary>
    private int modelChangeNotificationListenerSuspensionCount;

    /// <summary>
    /// Initializes a new <see cref="ElementCollection"/> instance.
    /// </summary>
    /// <param name="mseConnection">The MSE connection to use when resolving the underlying MSE element collection.</param>
    /// <param name="elementCollectionModel">Element collection data model to have a facade around.</param>
    /// <param name="compositeEntityResolver">Resolver component for composite entities.</param>
    /// <exception cref="ArgumentNullException"><paramref name="mseConnection"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="elementCollectionModel"/> is null.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="compositeEntityResolver"/> is null.</exception>
    public ElementCollection(MseConnection mseConnection, IElementCollectionModelParent elementCollectionModel, CompositeEntityResolver compositeEntityResolver)
    {
      if (mseConnection == null) { throw new ArgumentNullException("mseConnection"); }
      if (elementCollectionModel == null) { throw new ArgumentNullException("elementCollectionModel"); }
      if (compositeEntityResolver == null) { throw new ArgumentNullException("compositeEntityResolver"); }

      this.mseConnection = mseConnection;
      this.elementCollectionModel = elementCollectionModel;
      this.compositeEntityResolver = compositeEntityResolver;

      // Until the model completes, IsComplete stays false and no property notifications are
      // raised.
      CompletionTrigger.CreateFor(elementCollectionModel).CompletionTask.ContinueWith(_ => OnModelCompleted(), System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Gets the primary collection.
    /// </summary>
    public ResolvedCompositeEntity PrimaryCollection { get { return primaryCollection; } private set { primaryCollection = value; OnPropertyChanged(new PropertyChangedEventArgs("PrimaryCollection")); } }

    /// <summary>
    /// Gets the fallback collection.
    /// </summary>
    public ResolvedCompositeEntity FallbackCollection { get { return fallbackCollection; } private set { fallbackCollection = value; OnPropertyChanged(new PropertyChangedEventArgs("FallbackCollection")); } }

    /// <summary>
    /// Gets/sets a value containing the local path to the profile that resides in the scene database.
    /// </summary>
    public string ProfilePath { get { return elementCollectionModel.ProfilePath; } set { elementCollectionModel.ProfilePath = value; } }

    /// <summary>
    /// Gets/sets a value containing the element identifier, specified by the user, when displaying lists of this element.
    /// </summary>
    public string ElementIdentifier { get { return elementCollectionModel.ElementIdentifier; } set { elementCollectionModel.ElementIdentifier = value; } }

    /// <summary>
    /// Gets a value indicating whether the underlying <see cref="IElementCollectionModel"/> instance has completed and is ready to be used.
    /// </summary>
    public bool IsComplete
    {
      get { return isComplete; }
      set { throw new NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, as this object manages its own state."); }
    }

    /// <summary>
    /// Sets the primary collection to <paramref name="collectionPath"/> instead.
    /// </summary>
    /// <param name="collectionPath">Path to the directory item that represents the primary collection.</param>
    public void SetPrimaryCollection(string collectionPath)
    {
      // This is treated as a client change. The path is written to the model, and ShowName is
      // cleared because no name is passed.
      PropagateChange(ChangeSource.Client, ChangeTarget.Primary, collectionPath, null);
    }

    /// <summary>
    /// Sets the fallback collection to <paramref name="collectionPath"/> instead.
    /// </summary>
    /// <param name="collectionPath">Path to the directory item that represents the fallback collection.</param>
    public void SetFallbackCollection(string collectionPath)
    {
      // Only FallbackCollectionPath is written. The fallback never resolves by name.
      PropagateChange(ChangeSource.Client, ChangeTarget.Fallback, collectionPath, null);
    }

    /// <summary>
    /// Gets the directory item that represents the collection type.
    /// </summary>
    public ResolvedCompositeEntity GetCollectionTarget(ElementCollectionTargetKind targetKind)
    {
      switch (targetKind)
      {
        case ElementCollectionTargetKind.Primary:
          return PrimaryCollection;
        case ElementCollectionTargetKind.Fallback:
          return FallbackCollection;
        default:
          // Values other than Primary and Fallback throw.
          throw new ArgumentException("An invalid ElementCollectionTargetKind enumeration value was specified.", "targetKind");
      }
    }

    /// <summary>
    /// Sets the collection to <paramref name="collectionPath"/> instead.
    /// </summary>
    /// <param name="targetKind">Indicates which collection to change.</param>
    /// <param name="collectionPath">Path to the directory item that represents the collection.</param>
    public void SetCollectionTarget(ElementCollectionTargetKind targetKind, string collectionPath)
    {
      switch (targetKind)
      {
        case ElementCollectionTargetKind.Primary:
          SetPrimaryCollection(collectionPath);
          break;
        case ElementCollectionTargetKind.Fallback:
          SetFallbackCollection(collectionPath);
          break;

        default:
          throw new ArgumentException("An invalid ElementCollectionTargetKind enumeration value was specified.", "targetKind");
      }
    }

    /// <summary>
    /// Both targets are resolved from the model's current values before listening for model
    /// changes.
    /// </summary>
    private void OnModelCompleted()
    {
      PropagateChange(ChangeSource.Mse, ChangeTarget.Primary, elementCollectionModel.CollectionPath, elementCollectionModel.ShowName);
      PropagateChange(ChangeSource.Mse, ChangeTarget.Fallback, elementCollectionModel.FallbackCollectionPath, null);
      elementCollectionModel.PropertyChanged += ElementCollectionModelChanged;

      // This is set only after both propagations, so their PrimaryCollection and
      // FallbackCollection notifications are dropped by OnPropertyChanged. The single notification
      // with a null property name stands for all properties.
      isComplete = true;
      OnPropertyChanged(new PropertyChangedEventArgs(null)); // notify about change in 'IsComplete'
    }

    private void ElementCollectionModelChanged(object sender, PropertyChangedEventArgs e)
    {
      // Ignores notifications caused by PropagateChange writing to the model, which would
      // otherwise resolve the same value again.
      if (modelChangeNotificationListenerSuspensionCount > 0) { return; }

      // Determine what change it is about, and propagate changes if relevant:
      switch (e.PropertyName)
      {
        case "ProfilePath":
          OnPropertyChanged(new PropertyChangedEventArgs("ProfilePath"));
          break;
        case "ElementIdentifier":
          OnPropertyChanged(new PropertyChangedEventArgs("ElementIdentifier"));
          break;

        // A change to either value re-resolves the primary from both. The path wins when both are
        // set.
        case "CollectionPath": case "ShowName":
          PropagateChange(ChangeSource.Mse, ChangeTarget.Primary, elementCollectionModel.CollectionPath, elementCollectionModel.ShowName);
          break;

        case "FallbackCollectionPath":
          PropagateChange(ChangeSource.Mse, ChangeTarget.Fallback, elementCollectionModel.FallbackCollectionPath, null);
          break;
      }
    }

    private void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      // Before completion, only an IsComplete notification gets through.
      if (!IsComplete && e.PropertyName != "IsComplete") { return; }

      if (PropertyChanged != null)
      {
        PropertyChanged(this, e);
      }
    }

    private void PropagateChange(ChangeSource changeSource, ChangeTarget changeTarget, string collectionPath, string collectionName)
    {
      #region Process input arguments

      // Empty strings become null, so empty and null compare equal in the write-back checks and
      // neither one triggers a resolve.
      if (collectionPath == string.Empty) { collectionPath = null; }
      if (collectionName == string.Empty) { collectionName = null; }

      #endregion

      #region Persist changed value back into the Element directory entry (when not this object that performed the change)

      if (changeSource != ChangeSource.Mse)
      {
        // Prevent the model from firing change notifications:
        try
        {
          // The counter is incremented inside try and decremented in finally, so it returns to its
          // earlier value even when a model setter throws.
          modelChangeNotificationListenerSuspensionCount++;

          if (changeTarget == ChangeTarget.Primary)
          {
            // Properties are assigned only when they differ, so unchanged values cause no model
            // writes.
            if (elementCollectionModel.CollectionPath != collectionPath)
            {
              elementCollectionModel.CollectionPath = collectionPath;
            }
            // When the client sets a path, collectionName is null, so any show name on the model
            // is cleared.
            if (elementCollectionModel.ShowName != collectionName)
            {
              elementCollectionModel.ShowName = collectionName;
            }
          }
          else
          {
            if (elementCollectionModel.FallbackCollectionPath != collectionPath)
            {
              elementCollectionModel.FallbackCollectionPath = collectionPath;
            }
          }
        }
        finally
        {
          modelChangeNotificationListenerSuspensionCount--;
        }
      }

      #endregion

      #region Update directory entry reference

      ResolvedCompositeEntity collection;
      // The path takes precedence over the name. With neither, the target is cleared to null.
      if (collectionPath != null)
      {
        collection = compositeEntityResolver.ResolveAndMonitorByPath(collectionPath);
      }
      else if (collectionName != null)
      {
        collection = compositeEntityResolver.ResolveAndMonitorByName(ShowDirectoryItemModel.TrioShowCollectionTypeName, collectionName);
      }
      else
      {
        collection = null;
      }

      if (changeTarget == ChangeTarget.Primary)
      {
        PrimaryCollection = collection;
      }
      else // ChangeTarget.Fallback
      {
        FallbackCollection = collection;
      }

      // Only entities resolved by show name wait for completion, so they can be rewritten as a
      // path afterwards. The lambda captures this call's own collection.
      if (collection != null && collection.PivotInformation.PivotKind == CompositeEntityPivotInformationKind.CollectionTypeAndName)
      {
        CompletionTrigger.CreateFor(collection).CompletionTask.ContinueWith(_ => OnShowNameResolved(collection), System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
      }

      #endregion
    }

    /// <summary>
    /// Once a show name resolves, the primary is stored by the item's path instead: the model gets
    /// the path and loses the show name. A result for a primary that has since been replaced, or
    /// for a name that found no item, is ignored.
    /// </summary>
    private void OnShowNameResolved(ResolvedCompositeEntity resolvedPrimaryCollection)
    {
      if (PrimaryCollection != resolvedPrimaryCollection) { return; }
      if (resolvedPrimaryCollection.DirectoryItem == null) { return; }

      // BeginInvoke queues the change on the connection's dispatcher, so it runs after this
      // completion callback returns rather than inside it.
      mseConnection.Dispatcher.BeginInvoke(new Action(() => PropagateChange(ChangeSource.Client, ChangeTarget.Primary, resolvedPrimaryCollection.DirectoryItem.RefPath, null)));
    }

    /// <summary>
    /// Mse means the value was read from the model and is not written back. Client means the value
    /// was set through this object and is written to the model first.
    /// </summary>
    private enum ChangeSource
    {
      Mse,
      Client
    }

    private enum ChangeTarget
    {
      Primary,
      Fallback
    }
  }
}
