using System;

namespace Selroto.Utilities.DragDrop
{
	/// <summary>
	/// Items that want to be the source of DragDrop operations must implement this interface.  Interacts heavily with the Drag and Drop handlers
    /// but contains some extra information that is very useful, source is read only for example, only the source and target are ever operated on
    /// no other parts of the drag code ever perform any modifications
	/// </summary>
    public interface IDragSource
    {
        /// <summary>
        /// Indicates if this Drag source is readonly
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Returns a Drag Object contain requests and data from the Drag Source, the params object is implementation specific
        /// sometimes its useful to know that the drag completed with a particular operation in place.  The filtering code should
        /// match the filtering code on : FilterSelection
        /// </summary>
        DragObject CreateDragObject(object input, DragDropOperation defaultOperation);

        /// <summary>
        /// Converts the object provided as input into a filtered selection for internal consumption
        /// some objects send a lot more back than their underlying selection, ie its useful to strip back the extra responses
        /// so this objects can be used for the delete and drag sources.
        /// </summary>
        Object FilterSelection(Object input, DragDropOperation operation);

        /// <summary>
        /// Indicates what kind of Drag Drop Operations are allowed on this Drag Source, 
        /// CreateDragObject must have the same number of flags set before and after
        /// </summary>
        DragDropOperation AllowedDragDropOperationsForSource();

        /// <summary>
		/// Called on the Drag Source when the drag has completed, allows the drag source to do some very
		/// complicated operations.  Start an undoable transaction here.
		/// </summary>
		void DragDropOperationFinished(DragObject dobj, DragDropOperation operationNeeded);
    }
}
