using System;
using System.ComponentModel;
using Selroto.Mse.Directory.Model;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Directory
{
  /// <summary>
  /// Represents a resolved <see cref="CompositeEntityKind.Element"/>, or similar entity, such as a template.
  /// </summary>
  public sealed class ResolvedCompositeEntity : ICompletable, INotifyPropertyChanged
  {
    /// <summary>
    /// This is null when the instance is built from an already resolved directory item, which turns
    /// off the check in the DirectoryItem setter.
    /// </summary>
    private readonly CompositeEntityPivotInformation pivotInformation;
    private IDirectoryItemModel directoryItem;
    private bool isComplete;

    /// <summary>
    /// Initializes a new <see cref="ResolvedCompositeEntity"/> instance.
    /// </summary>
    /// <param name="pivotInformation">Information structure indicating the pivot kind (from where we can obtain the <see cref="DirectoryItem"/> on a whim).</param>
    /// <exception cref="ArgumentNullException"><paramref name="pivotInformation"/> is null.</exception>
    public ResolvedCompositeEntity(CompositeEntityPivotInformation pivotInformation)
    {
      if (pivotInformation == null) { throw new ArgumentNullException("pivotInformation"); }
      // DirectoryItem stays null and IsComplete stays false until they are set.
      this.pivotInformation = pivotInformation;
    }

    /// <summary>
    /// Initializes a new <see cref="ResolvedCompositeEntity"/> instance around an already resolved <see cref="IDirectoryItemModel"/>.
    /// </summary>
    /// <param name="directoryItem">Resolved directory item.</param>
    /// <exception cref="ArgumentNullException"><paramref name="directoryItem"/> is null.</exception>
    public ResolvedCompositeEntity(IDirectoryItemModel directoryItem)
    {
      if (directoryItem == null) { throw new ArgumentNullException("directoryItem"); }
      this.directoryItem = directoryItem;
      // The item is already resolved, so the instance is complete from the start.
      this.isComplete = true;
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Gets/sets a value indicating whether resolving of this entity has completed.
    /// </summary>
    public bool IsComplete
    {
      get { return isComplete; }
      set
      {
        // Completion is one-way, from false to true only. Assigning the current value returns
        // without raising an event.
        if (isComplete && !value) { throw new InvalidOperationException("ICompletable.IsComplete is not supposed to change from true to false."); }
        if (isComplete == value) { return; }
        isComplete = value;
        OnPropertyChanged(new PropertyChangedEventArgs("IsComplete"));
      }
    }

    /// <summary>
    /// Gets the information structure representing the composite entity by its pivot kind.
    /// </summary>
    public CompositeEntityPivotInformation PivotInformation { get { return pivotInformation; } }

    /// <summary>
    /// Gets/sets the directory item that represents the entity in the directory.
    /// </summary>
    public IDirectoryItemModel DirectoryItem
    {
      get
      {
        return directoryItem;
      }
      set
      {
        // Try to ensure that we are assigning the entity that we expect:
        if (value != null && pivotInformation != null)
        {
          // A CollectionPath pivot needs an exact RefPath match. A CollectionTypeAndName pivot
          // checks only the collection type, not the name. Other pivot kinds and a null value are
          // accepted without a check.
          bool throwException = false;

          switch (pivotInformation.PivotKind)
          {
            case CompositeEntityPivotInformationKind.CollectionPath:
              if (value.RefPath != pivotInformation.CollectionPath)
              {
                throwException = true;
              }
              break;

            case CompositeEntityPivotInformationKind.CollectionTypeAndName:
              if (value.CollectionType != pivotInformation.CollectionType)
              {
                throwException = true;
              }
              break;
          }

          if (throwException)
          {
            throw new InvalidOperationException("The specified directory item does not match the pivot information of this instance.");
          }
        }

        // The event is raised even when the same item is assigned again.
        directoryItem = value;
        OnPropertyChanged(new PropertyChangedEventArgs("DirectoryItem"));
      }
    }

    private void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, e);
      }
    }
  }
}
