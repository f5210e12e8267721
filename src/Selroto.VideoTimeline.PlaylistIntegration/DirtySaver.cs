/*
 * Collects timeline edits for a playlist entry and applies them only when Save is called, or drops
 * them on Cancel. The On... handlers record moved items, removed items, and pending mark-in,
 * mark-out and loop values in fields, and set IsDirty, which raises IsDirtyChanged only when the
 * flag flips. Save writes the pending video marks, rewrites entries from moved items, sets Loop,
 * strips the custom attribute, removes queued deletions and then clears all pending state. Entries
 * marked through MarkEntryAsDirty carry that attribute, so Cancel can remove them and
 * OnRemovedItem can drop them at once instead of queueing them.
 */
namespace Selroto.VideoTimeline.PlaylistIntegration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Mse.Playlist;
    using Mse.Playlist.Model;
    using Selroto.Utilities.General;
    using Selroto.VideoTimeline.Controls.Wpf;

    internal class DirtySaver : SaveStrategyBase, ISaveStrategy
    {
        /// <summary>
        /// Attribute key that flags an entry as added through the timeline and not yet saved; Save
        /// removes the key from the group's children, while Cancel removes those children entirely.
        /// </summary>
        private const string CustomTimelineMark = "_dropped_on_timeline_";

        /// <summary>
        /// The dirty items.
        /// </summary>
        private readonly List<SecondaryEventItem> dirtyItems = new List<SecondaryEventItem>();
       
        /// <summary>
        /// The deleted items.
        /// </summary>
        private readonly List<SecondaryEventItem> deletedItems = new List<SecondaryEventItem>();

        /// <summary>
        /// Backing field for IsDirty; write through the property so that IsDirtyChanged fires.
        /// </summary>
        private bool isDirty;

        #region ISaveStrategy implementation

        public event System.Action<bool> IsDirtyChanged;

        public bool IsDirty
        {
            get => this.isDirty;

            set
            {
	            // The event is raised only on a real transition: setting true twice in a row
	            // raises it once, with true.
	            var isChanged = value != this.isDirty;
                this.isDirty = value;
	            if (isChanged && this.IsDirtyChanged != null)
	                this.IsDirtyChanged(this.isDirty);
            }
        }

        /// <summary>
        /// Null means the mark-in was not touched since the last save or cancel; a TimeCode without
        /// duration means it is to be cleared.
        /// </summary>
        public TimeCode DirtyMarkIn { get; set; }

        public TimeCode DirtyMarkOut { get; set; }

        /// <summary>
        /// Nullable so that null can mean the loop flag has no pending change.
        /// </summary>
        public bool? DirtyLoop { get; set; }

        /// <summary>
        /// Drops every pending change, and ClearDeletedItems also calls UnInit on the queued
        /// deletions. IsDirty is set last, so IsDirtyChanged handlers see the already emptied
        /// state.
        /// </summary>
        public void ClearDirtyState()
        {
            this.dirtyItems.Clear();
            this.ClearDeletedItems();
            this.DirtyMarkIn = null;
            this.DirtyMarkOut = null;
            this.DirtyLoop = null;
            this.IsDirty = false;
        }

        public void Save(PlaylistEntry entryToOperateOn, IEnumerable<SecondaryEventItem> allItems)
        {
            // With nothing pending, the entry is left untouched, including the server notification
            // below.
            if (!this.IsDirty) return;

            var video = PlaylistVideoTimelineIntegrator.GetVideo(entryToOperateOn);
            if (video != null)
            {
                if (this.DirtyMarkIn != null)
                {
                    const string emptyTimecode = "";
                    // Skips the write when clearing a mark-in that is already empty: a DirtyMarkIn
                    // without duration and a video.MarkIn of "" leave both the video and
                    // dirtyItems as they are.
                    if (this.DirtyMarkIn.HasDuration || !string.IsNullOrEmpty(video.MarkIn))
                    {
                        video.MarkIn = this.DirtyMarkIn.HasDuration ? this.DirtyMarkIn.ToString() : emptyTimecode;
                        // Markin was changed, make sure items reflect the change.
                        UpdateEntriesFromItems(allItems, entryToOperateOn, video.MarkIn, video.FrameRate);
                        // Every item was just rewritten against the new mark-in, so the dirty ones
                        // need no second update below.
                        this.dirtyItems.Clear();
                    }
                }
                if (this.DirtyMarkOut != null)
                {
                    const string emptyTimecode = "";
                    if (this.DirtyMarkOut.HasDuration || !string.IsNullOrEmpty(video.MarkOut))
                    {
                        video.MarkOut = this.DirtyMarkOut.HasDuration ? this.DirtyMarkOut.ToString() : emptyTimecode;
                    }
                }
                // Moved items are written relative to the current, possibly just changed, video
                // mark-in. Without a video, no marks or items are saved.
                UpdateEntriesFromItems(this.dirtyItems, entryToOperateOn, video.MarkIn, video.FrameRate);
            }

            if (this.DirtyLoop != null)
            {
                entryToOperateOn.Loop = this.DirtyLoop.Value;
            }

            // Remove custom timeline marks.
            var compositeGroup = entryToOperateOn as PlaylistVideoCompositeGroup;
            if (compositeGroup != null)
            {
                // Only the attribute is removed here, not the child, so the Elements collection is
                // not modified during enumeration.
                foreach (var child in compositeGroup.Elements.Where(HasCustomTimelineMark))
                {
                    RemoveCustomTimelineMark(child);
                }
            }

            // Delete elements from playlist.
            foreach (var deleteItem in this.deletedItems)
            {
                // Entries are looked up by item Id; items whose entry is already gone are skipped.
                var entry = PlaylistVideoTimelineIntegrator.FindEntry(deleteItem.Id, entryToOperateOn);
                if (entry != null)
                {
                    entryToOperateOn.Elements.Remove(entry);
                }
            }

            // Clearing here also calls UnInit on the deleted items and raises
            // IsDirtyChanged(false) before the server notification below.
            ClearDirtyState();

            if (entryToOperateOn is PlaylistVideoCompositeGroup && entryToOperateOn.Playlist.PlaylistType == PlaylistType.OnAirUnscheduled)
            {
                // Simply saving doesn't cause the element to notify about the change, because
                // the element lives in the CG Server. Thus we have to notify explicitly about the change.
                // This is only true when the playlist is OnAirUnscheduled.
                // In other cases the element will not even be present until the dirty items are saved.
                var parameters = new Dictionary<string, string>
                                 {
                                     { "element", entryToOperateOn.Path }
                                 };
                entryToOperateOn.Playlist.MseConnection.Schedule("/logic/element/notify_on_modified", string.Empty, parameters);
            }
        }

        /// <summary>
        /// Discards pending changes: entries still carrying the custom attribute are removed from
        /// the group, and pending marks, loop and moved items are forgotten without touching the
        /// video.
        /// </summary>
        public void Cancel(PlaylistEntry entryToOperateOn)
        {
            // Remove dirty tags.
            var compositeGroup = entryToOperateOn as PlaylistVideoCompositeGroup;
            if (compositeGroup != null)
            {
                // Use .ToList() because we are deleting in an enumeration.
                foreach (var child in compositeGroup.Elements.Where(HasCustomTimelineMark).ToList())
                {
                    compositeGroup.Elements.Remove(child);
                }
            }
            ClearDirtyState();
        }
        #endregion

        /// <summary>
        /// Sets, on the XML root, the same key that HasCustomTimelineMark later looks up in an
        /// entry's custom attributes.
        /// </summary>
        public void MarkEntryAsDirty(XElement root)
        {
            root.SetAttributeValue(CustomTimelineMark, "true");
            this.IsDirty = true;
        }

        public void OnDragEnded(SecondaryEventItem item, PlaylistEntry entryToOperateOn, string markIn)
        {
            // Each item is recorded once; its entry is written at Save time using the video's
            // mark-in and frame rate.
            if (!this.dirtyItems.Contains(item))
            {
                this.dirtyItems.Add(item);
                this.IsDirty = true;
            }
        }

        public void OnRemovedItem(SecondaryEventItem item, PlaylistEntry entryToOperateOn)
        {
            var entry = PlaylistVideoTimelineIntegrator.FindEntry(item.Id, entryToOperateOn);
            // An unknown entry leaves the pending state and IsDirty unchanged.
            if (entry == null) return;

            this.IsDirty = true;

            // Removed from dirtyItems so that Save does not write a deleted item back to its
            // entry.
            if (this.dirtyItems.Contains(item))
            {
                this.dirtyItems.Remove(item);
            }


            // An entry still marked as added through the timeline was never saved, so it is
            // removed immediately. Other entries wait for Save, and Cancel keeps them.
            if (HasCustomTimelineMark(entry))
            {
                entryToOperateOn.Elements.Remove(entry);
                item.UnInit();
            } else {
                // Item is not custom, remove on save.
                this.deletedItems.Add(item);
            }
        }

        /// <summary>
        /// The value is only stored here; Save applies it to the video and then rewrites every item
        /// passed to Save.
        /// </summary>
        public void OnMarkInChanged(TimeCode newValue, PlaylistEntry entryToOperateOn, IEnumerable<SecondaryEventItem> items)
        {
            this.DirtyMarkIn = newValue;
            this.IsDirty = true;
        }

        public void OnMarkOutChanged(TimeCode newValue, PlaylistEntry entryToOperateOn)
        {
            this.DirtyMarkOut = newValue;
            this.IsDirty = true;
        }

        public void OnLoopChanged(bool newValue, PlaylistEntry entryToOperateOn)
        {
            this.DirtyLoop = newValue;
            this.IsDirty = true;
        }

        private static void RemoveCustomTimelineMark(PlaylistEntry entry)
        {
	        entry.Model.CustomAttributes.Remove(CustomTimelineMark);
        }

        private static bool HasCustomTimelineMark(PlaylistEntry entry)
        {
            return entry.Model.CustomAttributes.ContainsKey(CustomTimelineMark);
        }
        /// <summary>
        /// Writes each item into its entry through UpdateEntryFromItem, using the given mark-in
        /// string and frame rate; an empty sequence does nothing.
        /// </summary>
        private static void UpdateEntriesFromItems(IEnumerable<SecondaryEventItem> items, PlaylistEntry entryToOperateOn, string markIn, double fps)
        {
            foreach (var secondaryEventItem in items)
            {
                UpdateEntryFromItem(entryToOperateOn, secondaryEventItem, markIn, fps);
            }
        }

        /// <summary>
        /// UnInit is called before the list is cleared so that each queued item is released while
        /// it is still reachable.
        /// </summary>
        private void ClearDeletedItems()
        {
            foreach (var item in this.deletedItems)
            {
                item.UnInit();
            }
            this.deletedItems.Clear();
        }
    }
}
