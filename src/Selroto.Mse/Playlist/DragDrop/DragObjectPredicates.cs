namespace Selroto.Mse.Playlist.DragDrop
{
    using System.Linq;
    using System.Xml.Linq;
    using Collections.Trees;
    using Utilities.DragDrop;

    /// <summary>
    /// Predicates deciding whether a dragged item may be dropped on a playlist entry with a given
    /// operation. Each check accepts either a live model entry or a DragEntry parsed from drag
    /// data, matched by its Type string.
    /// </summary>
    public class DragObjectPredicates
    {
        public static bool IsReference(object entry)
        {
            if (entry is PlaylistRef)
                return true;
            if (entry is DragEntry && (entry as DragEntry).Type == "reference")
                return true;
            return false;
        }

        public static bool IsGroup(object entry)
        {
            if (entry is PlaylistGroup)
                return true;
            if (entry is DragEntry && (entry as DragEntry).Type == "group")
                return true;
            return false;
        }

        public static bool IsVideo(object entry)
        {
            if (entry is PlaylistVideo)
                return true;
            if (entry is DragEntry && (entry as DragEntry).Type == "video")
                return true;
            return false;
        }

        /// <summary>
        /// True only when the requested operations include operToCheck and the drop rules allow
        /// that single operation.
        /// </summary>
        internal static bool WantOperation(DragDropOperation operToCheck, DragDropOperation inputOper,
                                           DragEntry entry, object dropEntry, Where insertionPoint)
        {
            return DragObject.HasOperation(inputOper, operToCheck) && CanDropWithOperation(entry, dropEntry, insertionPoint, operToCheck);
        }

        internal static bool WantOperation(DragDropOperation operToCheck, DragDropOperation inputOper,
                                           IDraggableObject dragEntry, object dropEntry, Where insertionPoint)
        {
            return DragObject.HasOperation(inputOper, operToCheck) && CanDropWithOperation(dragEntry, dropEntry, insertionPoint, operToCheck);
        }

        /// <summary>
        /// Overload for live model entries. Any null playlist on either side refuses the drop, and
        /// a MOS target always refuses.
        /// </summary>
        internal static bool CanDropWithOperation(IDraggableObject dragEntry, object destinationEntry, Where insertionPoint,
                                                  DragDropOperation adjustedOperation)
        {
            var input = dragEntry as PlaylistEntry;
            if (input == null)
                return false;

            var entry = destinationEntry as PlaylistEntry;
            if (entry == null)
                return false;

            // Can not copy/move/add into MOS playlist as we can not predict the result.
            var dropEntryPlaylist = entry.Playlist;
            if (dropEntryPlaylist == null) return false;
            if (dropEntryPlaylist.PlaylistType == PlaylistType.Mos)
                return false;

            var dragEntryPlaylist = input.Playlist;
            if (dragEntryPlaylist == null) return false;

            // We can not move entries out of a MOS playlist
            if (dragEntryPlaylist.PlaylistType == PlaylistType.Mos && adjustedOperation == DragDropOperation.Move)
                return false;

            var isShowPlaylist = dropEntryPlaylist.PlaylistType == PlaylistType.Show;
            var isSourceShowPlaylist = dragEntryPlaylist.PlaylistType == PlaylistType.Show;
            // References and videos can never be transposed.
            if (input is PlaylistRef || IsVideo(input))
            {
                if (adjustedOperation == DragDropOperation.Transpose)  // Some reference model...
                    return false;
            }

            // We can not put down groups anywhere in a regular playlist. We can only move them. Hmm transpose list?
            if (input is PlaylistGroup && adjustedOperation == DragDropOperation.Transpose &&
                !isSourceShowPlaylist)
                return false;

            // We can not put groups into shows and we can not copy them either.
            if (input is PlaylistGroup && adjustedOperation == DragDropOperation.Copy && isShowPlaylist)
                return false;

            // Video can be dropped
            if (IsVideo(input) && DragObject.HasOperation(adjustedOperation, DragDropOperation.Copy))
                return true;

            // If target is show, we can not drop direct reference in here, also not regular plalists (only a section in them).
            if (isShowPlaylist || isSourceShowPlaylist)
            {
                // It's ok to drag a group from the regular playlist to a show playlist
                if (isSourceShowPlaylist && !isShowPlaylist && DragObject.HasOperation(adjustedOperation, DragDropOperation.Transpose))
                    return true;
                // Between show playlists only move, copy or rename is allowed, and only inside the
                // same show (paths compared exactly).
                return
                    (DragObject.HasOperation(adjustedOperation, DragDropOperation.Move) ||
                     DragObject.HasOperation(adjustedOperation, DragDropOperation.Copy) ||
                     DragObject.HasOperation(adjustedOperation, DragDropOperation.Rename))
                    && isShowPlaylist && isSourceShowPlaylist && dragEntryPlaylist.Path == dropEntryPlaylist.Path;
            }
            // Regular playlist to regular playlist: everything not refused above is allowed.
            return true;
        }

        /// <summary>
        /// Overload for serialised drag data, where the source playlist is not available and is
        /// inferred from the "playlistpath" attribute. With no attribute the path is empty and the
        /// source counts as a show only if IsShowPath says so.
        /// </summary>
        internal static bool CanDropWithOperation(DragEntry input, object destinationEntry, Where insertionPoint,
                                                  DragDropOperation adjustedOperation)
        {
            if (input == null)
                return false;
            var entry = destinationEntry as PlaylistEntry;
            if (entry == null)
                return false;

            // Can not copy/move/add into MOS playlist as we can not predict the result.
            var dropEntryPlaylist = entry.Playlist;
            if (dropEntryPlaylist == null) return false;
            if (dropEntryPlaylist.PlaylistType == PlaylistType.Mos)
                return false;

            // Unlike the model overload, references are refused on show targets even for a move.
            if ((input.Type == "reference" || input.Type == "video") && adjustedOperation == DragDropOperation.Transpose) // Some reference model...
                return false;

            // Can not put down references in shows. We can only move them.
            var isShowPlaylist = dropEntryPlaylist.PlaylistType == PlaylistType.Show;
            if (isShowPlaylist && input.Type == "reference")
                return false;

            // We try to get path from playlist, page or external playlist entry
            var dragEntryPath = string.Empty;
            if (input.AttributeMap.ContainsKey("playlistpath"))
                dragEntryPath = input.AttributeMap["playlistpath"];
            var isSourceShowPlaylist = Playlist.IsShowPath(dragEntryPath);

            // We can not put down groups anywhere in a regular playlist. We can only move them. Hmm transpose list?
            if (input.Type == "group" && adjustedOperation == DragDropOperation.Transpose && !isSourceShowPlaylist)
                return false;

            // We can not put groups into shows and we can not copy them either.
            if (input.Type == "group" && isShowPlaylist)
            {
                if (adjustedOperation == DragDropOperation.Copy)
                    return false;
                // Renaming a group into a show needs its XML data. Data with no '<' is refused
                // before parsing, so Parse only sees text that could be markup.
                if (adjustedOperation == DragDropOperation.Rename)
                {
                    if (input.Data == null || input.Data.IndexOf('<') < 0)
                        return false;
                    var groupElement = XElement.Parse(input.Data);
                    // Video composite groups, and groups holding refs or composites at any depth,
                    // cannot go into a show.
                    if (PlaylistGroup.IsVideoCompositeGroup(groupElement, entry.Playlist.Profiles.Handlers))
                        return false;
                    if (GroupContainsRefOrVideoComposite(groupElement, entry))
                        return false;
                }
            }

            // Video can be dropped
            if (input.Type == "video" && DragObject.HasOperation(adjustedOperation, DragDropOperation.Copy))
                return true;

            // If target is show, we can not drop direct reference or video in here, also not regular plalists (only a section in them).
            if (isShowPlaylist || isSourceShowPlaylist)
            {
                // It's ok to drag a group from the regular playlist to a show playlist
                if (isSourceShowPlaylist && !isShowPlaylist && DragObject.HasOperation(adjustedOperation, DragDropOperation.Transpose))
                    return true;
                // It's also ok to drag groups inside a show
                if (DragObject.HasOperation(adjustedOperation, DragDropOperation.Rename))
                    return true;
                return
                    (DragObject.HasOperation(adjustedOperation, DragDropOperation.Move) ||
                     DragObject.HasOperation(adjustedOperation, DragDropOperation.Copy)) &&
                    isShowPlaylist && isSourceShowPlaylist && dragEntryPath == dropEntryPlaylist.Path;
            }
            return true;
        }

        // Filter away any child of PlaylistSection. Can not drop or drag those.
        internal static System.Collections.Generic.IList<PlaylistEntry> AllowedEntriesInDragObject(
            System.Collections.Generic.IEnumerable<PlaylistEntry> entries)
        {
            // Drops children of sections first, then reduces the rest to the smallest compatible
            // subtree, so a parent and its child are not both dragged.
            return Playlist.SmallestCompatibleSubTree(FilterDraggableEntries(entries));
        }

        internal static System.Collections.Generic.IEnumerable<PlaylistEntry> FilterDraggableEntries(
            System.Collections.Generic.IEnumerable<PlaylistEntry> entries)
        {
            return entries.Where(x => !(x.Parent is PlaylistSection));
        }

        /// <summary>
        /// Recursive depth-first search: true on the first "ref" element or nested video composite
        /// group. Only child elements named "group" are searched further.
        /// </summary>
        private static bool GroupContainsRefOrVideoComposite(XContainer groupElement, PlaylistEntry dropEntry)
        {
            foreach (var element in groupElement.Elements())
            {
                var elementName = element.Name.LocalName;
                if (elementName == "ref")
                    return true;
                if (elementName == "group" &&
                    (PlaylistGroup.IsVideoCompositeGroup(element, dropEntry.Playlist.Profiles.Handlers) || GroupContainsRefOrVideoComposite(element, dropEntry)))
                    return true;
            }
            return false;
        }
    }
}
