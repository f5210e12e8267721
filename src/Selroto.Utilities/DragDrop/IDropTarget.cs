/*
 * Contract for accepting a DragObject relative to a destination entry at an insertion point:
 * checking the drop, performing it and choosing its operation.
 */
using Selroto.Collections.Trees;

namespace Selroto.Utilities.DragDrop
{
    public interface IDropTarget
    {
        bool CanDropRelativeToEntry(DragObject dragObject, object destinationEntry, Where insertionPoint, DragDropOperation dropOperation);
        DragDropOperation DropRelativeToEntry(DragObject dragObject, object destinationEntry, Where insertionPoint, DragDropOperation adjustedOperation);
        DragDropOperation DetermineDropOperation(DragObject dragObject, object dropEntry, Where insertionPoint, DragDropOperation adjustedOperation);
    }
}
