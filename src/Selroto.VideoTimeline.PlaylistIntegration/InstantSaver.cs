/*
 * Applies each timeline edit to the playlist entry as soon as it happens, so no state is ever
 * pending. The dirty-tracking members report constant values and ignore writes, which makes Save,
 * Cancel, ClearDirtyState and MarkEntryAsDirty no-ops. The drag, removal, mark-in, mark-out and
 * loop handlers fetch the entry's video where needed and write directly into it or into the entry.
 */
namespace Selroto.VideoTimeline.PlaylistIntegration
{
	using System.Collections.Generic;
	using System.Xml.Linq;
	using Mse.Playlist;
	using Selroto.Utilities.General;
	using Selroto.VideoTimeline.Controls.Wpf;

	internal class InstantSaver : SaveStrategyBase, ISaveStrategy
	{
		/// <summary>
		/// The is dirty changed.
		/// </summary>
        public event System.Action<bool> IsDirtyChanged = isDirty => { };

		/// <summary>
		/// Always false, and IsDirtyChanged is never raised, because no change is ever held back.
		/// </summary>
		public bool IsDirty
        {
            get
            {
                return false;
            }

            set
            {
                // Nothing to do.
            }
        }

        /// <summary>
        /// Null on every read, as are DirtyMarkOut and DirtyLoop: nothing is ever pending.
        /// </summary>
        public TimeCode DirtyMarkIn
        {
            get
            {
                return null;
            }

            set
            {
                // Nothing to do.
            }
        }

        public TimeCode DirtyMarkOut
        {
            get
            {
                return null;
            }

            set
            {
                // Nothing to do.
            }
        }

        public bool? DirtyLoop
        {
            get
            {
                return null;
            }

            set
            {
                // Nothing to do.
            }
        }

        public void ClearDirtyState()
        {
            // Nothing to do.
        }

        /// <summary>
        /// No-op, since every edit was already written by the On... handlers.
        /// </summary>
        public void Save(PlaylistEntry entryToOperateOn, IEnumerable<SecondaryEventItem> items)
        {
            // Nothing to do.
        }

        /// <summary>
        /// Nothing can be undone here; edits already written to the entry stay.
        /// </summary>
        public void Cancel(PlaylistEntry entryToOperateOn)
        {
            // Nothing to do.
        }
        public void MarkEntryAsDirty(XElement root)
        {
            // Nothing to do.
        }
        
        /// <summary>
        /// Writes the item straight into its entry using the supplied mark-in string and the
        /// video's frame rate.
        /// </summary>
        public void OnDragEnded(SecondaryEventItem item, PlaylistEntry entryToOperateOn, string markIn)
        {
            var video = PlaylistVideoTimelineIntegrator.GetVideo(entryToOperateOn);
            var fps = video.FrameRate;
            UpdateEntryFromItem(entryToOperateOn, item, markIn, fps);
        }

        public void OnRemovedItem(SecondaryEventItem item, PlaylistEntry entryToOperateOn)
        {
            var entry = PlaylistVideoTimelineIntegrator.FindEntry(item.Id, entryToOperateOn);
            // Without a matching entry, the item is left as it is and UnInit is not called.
            if (entry == null)
            {
                return;
            }

            entryToOperateOn.Elements.Remove(entry);
            item.UnInit();
        }

        /// <summary>
        /// Every item is rewritten against the new mark-in, because an item's absolute start is
        /// derived from the video MarkIn together with the entry's Timecode. A missing video skips
        /// both the mark-in write and the item updates.
        /// </summary>
        public void OnMarkInChanged(TimeCode newValue, PlaylistEntry entryToOperateOn, IEnumerable<SecondaryEventItem> items)
        {
            var video = PlaylistVideoTimelineIntegrator.GetVideo(entryToOperateOn);
            if (video == null)
            {
                return;
            }

            video.MarkIn = newValue.ToString();
            foreach (var secondaryEventItem in items)
            {
                this.OnDragEnded(secondaryEventItem, entryToOperateOn, video.MarkIn);
            }
        }

        public void OnMarkOutChanged(TimeCode newValue, PlaylistEntry entryToOperateOn)
        {
            var video = PlaylistVideoTimelineIntegrator.GetVideo(entryToOperateOn);
            if (video == null)
            {
                return;
            }

            video.MarkOut = newValue.ToString();
        }

        public void OnLoopChanged(bool newValue, PlaylistEntry entryToOperateOn)
        {
            entryToOperateOn.Loop = newValue;
        }
    }
}
