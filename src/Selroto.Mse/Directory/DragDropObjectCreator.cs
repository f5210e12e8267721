/*
 * Packs playlist directory items into a drag object tagged with a fixed type string, which drop
 * targets compare against before accepting a move.
 */
using System.Collections.Generic;
using System.Linq;
using Selroto.Utilities.DragDrop;

namespace Selroto.Mse.Directory
{
    public static class DragDropObjectCreator
    {
        public static string ObjectType
        {
            get
            {
                return "playlistdirectoryitem";
            }
        }

        /// <summary>
        /// Function to create a drag drop object from a list of playlist entries
        /// </summary>
        public static PlaylistDirectoryDragObject DragObjectFromEntries(this IEnumerable<PlaylistDirectoryItem> entries, string host, DragDropOperation operation)
        {
            var dragObject = new PlaylistDirectoryDragObject(host, operation);
            foreach (var entry in entries)
            {
                dragObject.Entries.Add(entry);
            }

            // Drop handlers reject any object whose type differs from ObjectType, so this tag must
            // equal the string returned above.
            dragObject.DragObjectType = ObjectType;

            return dragObject;
        }
    }
}
