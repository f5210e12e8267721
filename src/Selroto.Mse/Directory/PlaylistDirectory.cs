using System;
using System.Linq;
using System.ComponentModel;

using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Directory.Model;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Directory
{
    /// <summary>
    /// Directory class for one integer directory root and directory items
    /// </summary>
    public class PlaylistDirectory : NotifyPropertyChangedBase, ISortableTree, IDropTarget
    {
        private IDirectoryModel model;
        private SortingCriteria<PlaylistDirectoryItem> sorting;

        static PlaylistDirectory()
        {
            // Runs once per type so drag objects of this kind can be rebuilt by the drag and drop
            // factory.
            PlaylistDirectoryDragObject.RegisterInFactory();
        }

        public PlaylistDirectory(MseConnection mseConnection)
            :
            this()
        {
            MseConnection = mseConnection;

            var directoryModel = new PlaylistDirectoryModel(mseConnection.MseConnectionModel);
            directoryModel.PropertyChanged += DirModel_PropertyChanged;
            Root = new PlaylistDirectoryItem(this, directoryModel.Root, null);
            DirectoryModel = directoryModel;
        }

        /// <summary>
        /// Used by subclasses that set up their own model and root; sorting starts unsorted by
        /// description.
        /// </summary>
        protected PlaylistDirectory()
        {
            DirectoryModel = null;
            Root = null;

            var pred = new EntryComparison<PlaylistDirectoryItem>(k => k.Description);
            this.sorting = new SortingCriteria<PlaylistDirectoryItem>(SortOrder.None, pred);            
        }

        public bool IsComplete
        {
            // Throws if no model has been set yet, as in the protected constructor path.
            get { return DirectoryModel.IsComplete; }
        }

        public PlaylistDirectoryItem Root { get; set; }

        public bool HasValidPlaylistDirectory
        {
            get { return model != null; }
        }

        public bool IsReadOnly { get { return false; } }

        public MseConnection MseConnection { get; protected set; }

        /// <summary>
        /// Get or set the sorting criteria - resort all the elements when set
        /// </summary>
        public SortingCriteria<PlaylistDirectoryItem> Sorting
        {
            get
            {
                return sorting;
            }

            set
            {
                // A null value is ignored and keeps the current sorting.
                if (value == null)
                {
                    return;
                }

                sorting = value;
                // sort only when we are top-level
                this.Root.EnsureSortedElements();
                
                // Raising "Root" makes bound views rebind the resorted tree; "ResetSorting" tells
                // them the sort was cleared.
                base.FirePropertyChanged("Root");
                if (sorting.Order == SortOrder.None)
                {
                    base.FirePropertyChanged("ResetSorting");
                }                
            }
        }

        /// <summary>
        /// Placeholder: return null
        /// </summary>
        public ITreeNode LastSelectedItem
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the current sort mode
        /// </summary>
        public SortOrder SortDirection
        {
            get
            {
                return this.Sorting.Order;
            }
        }

        /// <summary>
        /// Get or set the model - protected and only visible for the playlist directory
        /// </summary>
        protected IDirectoryModel DirectoryModel
        {
            get { return model; }
            set { model = value; }
        }

        /// <summary>
        /// Move an entry from one relative location to another
        /// Decides which underlying model call to make
        /// </summary>
        public void Move(PlaylistDirectoryItem source, PlaylistDirectoryItem target, Where insertionPoint)
        {
            if (MseConnection == null || target == null) return;
            // Onto a folder, Above, Below and Unknown go into the folder itself, with Unknown
            // treated as Below and no reference entry.
            if (target.IsExpandable)
            {
                if (insertionPoint == Where.Above || insertionPoint == Where.Below || insertionPoint == Where.Unknown)
                {
                    if (insertionPoint == Where.Unknown)
                    {
                        insertionPoint = Where.Below;
                    }
                    MseConnection.MseConnectionModel.Move(source.Path, target.Path, insertionPoint, string.Empty);
                    return;
                }
            }

            // Onto a leaf, the move goes to the leaf's parent with the leaf as reference; Unknown
            // means Instead.
            if (insertionPoint == Where.Unknown)
            {
                insertionPoint = Where.Instead;
            }

            MseConnection.MseConnectionModel.Move(source.Path, target.Path.RemoveLastPathLevel(),
                          insertionPoint, target.Path);
        }

        /// <summary>
        /// Returns true if a dragged object of the required type is being moved to a
        /// valid location.  We need to check both whether
        /// the potential drop target folder is read-only, and whether the potential
        /// drop target folder's PARENT is read-only, to determine validity of the move.
        /// </summary>
        public bool CanDropRelativeToEntry(DragObject dragObject, object destinationEntry,
            Where insertionPoint, DragDropOperation dropOperation)
        {
            // must be move operation
            if (dropOperation != DragDropOperation.Move) return false;

            // do we know this object type ?
            if (dragObject.DragObjectType != DragDropObjectCreator.ObjectType) return false;
            
            // is it a known thing to be move relatively to ?
            var targetEntry = destinationEntry as PlaylistDirectoryItem;
            // Only directory items can be drop targets.
            if (targetEntry == null) return false;
            
            // is it a folder ?  if so, is it read-only ?
            if (targetEntry.IsExpandable)
            {
                // A folder target needs to be writable itself; its parent is also checked below.
                if (targetEntry.IsReadOnly) return false;
            }

            // do we have a relative position between two entries ?
            // in this case it really must be a folder (if readonly) for us to be able to move.
            else
            {
                // Above or Below a leaf is refused, so leaves only take Instead or Unknown drops.
                if (insertionPoint == Where.Above || insertionPoint == Where.Below)
                {
                    return false;
                }
            }

            // could there be a parent folder and is it read-only ?
            var parentEntry = targetEntry.ParentNode as PlaylistDirectoryItem;
            // A top-level item has no parent item, so only its own state decides.
            if (parentEntry != null && parentEntry.IsReadOnly) return false;

            return true;
        }

        /// <summary>
        /// moves the entries relative to the new location 
        /// </summary>
        /// <param name="dragObject">The dragged object in drag and drop operation</param>
        /// <param name="destinationEntry">The target or destination of the drag and drop</param>
        /// <param name="insertionPoint">The placement of the draged object relative to the destionEntry</param>
        /// <param name="adjustedOperation">The effect of the drag and drop operation (Move, Copy)</param>
        public DragDropOperation DropRelativeToEntry(DragObject dragObject, object destinationEntry,
            Where insertionPoint, DragDropOperation adjustedOperation)
        {
            var operation = DragDropOperation.None;

            // must be move operation
            if (adjustedOperation != DragDropOperation.Move) return operation;

            // do we know this object type ?
            if (dragObject.DragObjectType != DragDropObjectCreator.ObjectType) return operation;

            // is it a known thing to be move relatively to ?
            var targetEntry = destinationEntry as PlaylistDirectoryItem;
            if (targetEntry == null) return operation;

            // make sure we handle the selection in the right order
            bool orderInReverse = (insertionPoint == Where.Above || insertionPoint == Where.Instead);

            if (dragObject.HasEntries)
            {
                var selectedEntities = !orderInReverse ? dragObject.Entries : dragObject.Entries.AsEnumerable().Reverse();
                foreach (var entry in selectedEntities)
                {
                    var entityToMove = (PlaylistDirectoryItem) entry;
                    // Uses the directory owning each dragged item, which may differ from this one.
                    entityToMove.PlaylistDirectory.Move(entityToMove, targetEntry, insertionPoint);
                    // Copy is returned after a move so the drag source does not remove the entries
                    // itself; it stays None when nothing was dragged.
                    operation = DragDropOperation.Copy;
                }
            }

            return operation;
        }

        public DragDropOperation DetermineDropOperation(DragObject dragObject, object dropEntry,
            Where insertionPoint, DragDropOperation adjustedOperation)
        {
            // Every drop is offered as a move; the checks above decide whether it is allowed.
            return DragDropOperation.Move;
        }

        /// <summary>
        /// Sorts the entries based on the specified property and direction.
        /// </summary>
        public void SortByProperty(string property, SortOrder direction)
        {
            // create the key selectors
            var pred = new EntryComparison<PlaylistDirectoryItem>(k => k.Description);
            // The property name is ignored; sorting is always by description.
            Sorting = new SortingCriteria<PlaylistDirectoryItem>(direction, pred);
        }

        protected void DirModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only completion changes are forwarded; other model changes are not raised by this
            // directory.
            if (e.PropertyName == "IsComplete") {
                FirePropertyChanged(e.PropertyName);
            }
        }
    }
}
