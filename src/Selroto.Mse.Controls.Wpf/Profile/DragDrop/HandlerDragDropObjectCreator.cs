/*
 * Packs a sequence of handler view models into a handler drag object for a given host and drag
 * operation, through an extension method on that sequence.
 */
using System.Collections.Generic;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Utilities.DragDrop;

namespace Selroto.Mse.Controls.Wpf.Profile.DragDrop
{
    public static class HandlerDragDropObjectCreator
    {
        /// <summary>
        /// Creates a drag object holding the given handlers, in their order.
        /// </summary>
        public static HandlerDragObject DragObjectFromEntries(this IEnumerable<HandlerViewModel> entries, string host, DragDropOperation operation)
        {
            var dragObject = new HandlerDragObject(host, operation);
            // Entries are added in enumeration order, so the drop side sees them in the same
            // order; an empty sequence yields a drag object with no entries.
            foreach (var entry in entries)
            {
                dragObject.Entries.Add(entry);
            }
            return dragObject;
        }
    }
}
