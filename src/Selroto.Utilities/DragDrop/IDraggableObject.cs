using System;

namespace Selroto.Utilities.DragDrop
{
    /// <summary>
    /// Any data element that want's to be an element in a Drag and Drop operation must implement this interface
    /// </summary>
    public interface IDraggableObject
    {
        /// <summary>
        /// Type returned should be unique it is used in the serialisation to / from XML
        /// </summary>
        string DraggableType { get; }

        /// <summary>
        /// Indicates if the element is Read only, dropping onto a read only element is not possible
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// The Drag Dop system uses this method to determine if one draggable is a parent of the other for drag drop and delete operations
        /// </summary>
        bool IsAncestorOf(object obj);

        /// <summary>
        /// The Drag Dop system uses this method to determine if one draggable is a sibling of the other for drag drop and delete operations
        /// </summary>
        bool IsSiblingOf(object obj);
    }
}
