/*
 * Mirrors a playlist entry as a timeline item. The constructor copies layer, description, start
 * time, duration and name from the entry, then subscribes to its PropertyChanged and refreshes
 * only the affected property. Writers to the entry bracket their work with
 * BeginUpdateEntryFromItem and EndUpdateEntryFromItem so that the resulting change events are not
 * copied back, and UnInit ends the subscription. Start time and duration changes from the entry
 * are applied only when they differ by at least two ticks and shouldUpdateFunc agrees.
 */
namespace Selroto.VideoTimeline.PlaylistIntegration
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Mse.Playlist;
    using Selroto.Utilities.General;
    using Selroto.VideoTimeline.Controls.Wpf;

    /// <summary>
    /// Extends a <see cref="SecondaryEventItem"/> with a link to a
    /// Playlist entry and overrides properties to get and set properties
    /// from and to the playlist entry.
    /// </summary>
    internal class PlaylistSecondaryEventItem : SecondaryEventItem
    {
        /// <summary>
        /// The playlist entry representing this item.
        /// </summary>
        private readonly PlaylistEntry entry;
        /// <summary>
        /// Supplies the frame rate for parsing timecodes and the mark-in used to compute absolute
        /// start times.
        /// </summary>
        private readonly PlaylistVideo video;
        /// <summary>
        /// Queried only for event-driven start time or duration changes that actually differ; a
        /// false return keeps the item's current value.
        /// </summary>
        private readonly Func<bool> shouldUpdateFunc;

        /// <summary>
        /// While true, every PropertyChanged from the entry is ignored.
        /// </summary>
        private bool isUpdatingEntry;

        public PlaylistSecondaryEventItem(PlaylistEntry entry, PlaylistVideo video, Func<bool> shouldUpdateFunc)
        {
            this.entry = entry;
            this.video = video;
            this.shouldUpdateFunc = shouldUpdateFunc;
            // The initial copy happens before subscribing and bypasses shouldUpdateFunc by forcing
            // the time updates.
            this.SetPropertiesFromPlaylistEntry();

            // Listen for changes in the playlist entry.
            entry.PropertyChanged += this.EntryOnPropertyChanged;
        }

        /// <summary>
        /// Up to three decimals with invariant culture: 1.5 gives "1.5", 2.0 gives "2", and 0.12345
        /// gives "0.123".
        /// </summary>
        public static string GetDurationText(double seconds)
        {
            return seconds.ToString("0.###", CultureInfo.InvariantCulture);
        }

        public static string GetTimeCodeText(double seconds)
        {
            return seconds.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Detaches from the entry; until this is called, the entry's event keeps calling into this
        /// item.
        /// </summary>
        public override void UnInit()
        {
            this.entry.PropertyChanged -= this.EntryOnPropertyChanged;
        }

        /// <summary>
        /// Update properties from the playlist entry.
        /// </summary>
        public void SetPropertiesFromPlaylistEntry()
        {
            this.UpdateTrackName();
            this.UpdateDescription();
            this.UpdateStartTime(true);
            this.UpdateDuration(true);
            this.UpdateId();
        }

        /// <summary>
        /// Must be paired with EndUpdateEntryFromItem; if End is skipped, the item stops following
        /// the entry.
        /// </summary>
        public void BeginUpdateEntryFromItem()
        {
            this.isUpdatingEntry = true;
        }

        public void EndUpdateEntryFromItem()
        {
            this.isUpdatingEntry = false;
        }

        /// <summary>
        /// Values less than two ticks apart count as equal: a 1-tick (100 ns) difference does not
        /// reassign, but a 2-tick difference does.
        /// </summary>
        private static bool AreEqual(TimeSpan timeSpan1, TimeSpan timeSpan2)
        {
            return Math.Abs(timeSpan1.Ticks - timeSpan2.Ticks) < 2;
        }
        #region Methods

        private void EntryOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (this.isUpdatingEntry)
            {
                // Don't update from entry if this is caused by dragging the item.
                return;
            }

            switch (args.PropertyName)
            {
                // Both groups recompute the track name, since it depends on the transition flag,
                // the layers and the Viz layer settings.
                case "HasTransitionLogic":
                case "Layers":
                    this.UpdateTrackName();
                    break;
                case "IsVizLayerDefault":
                case "DefaultVizLayer":
                case "VizLayer":
                    this.UpdateTrackName();
                    break;
                case "Description":
                    this.UpdateDescription();
                    break;
                case "Timecode":
                    this.UpdateStartTime(false);
                    break;
                case "Duration":
                    this.UpdateDuration(false);
                    break;
                case "Name":
                    this.UpdateId();
                    break;                
            }
        }

        private void UpdateTrackName()
        {
            this.TrackName = this.GetLayerFromPlaylistEntry();
        }

        private void UpdateDescription()
        {
            this.Description = this.entry.Description;
        }

        private void UpdateId()
        {
            this.Id = this.entry.Name;
        }

        private void UpdateDuration(bool force)
        {
            // The duration string is parsed at the video's frame rate. With force false, the
            // shouldUpdateFunc call is skipped when the values are within one tick.
            var durationTimeCode = TimeCode.Parse(this.entry.Duration, this.video.FrameRate).ToTimeSpan();
            if (force || (!AreEqual(this.Duration, durationTimeCode) && this.shouldUpdateFunc()))
            {
                this.Duration = durationTimeCode;
            }
        }

        private void UpdateStartTime(bool force)
        {
            // The absolute start is computed from the video's MarkIn and the entry's Timecode at
            // the video frame rate.
            var startTimeCode = TimeCodeCalculations.CalculateAbsoluteTimeCodeFromPlaylistEntry(this.video.MarkIn, this.entry.Timecode, this.video.FrameRate);
            if (force || ((!AreEqual(this.StartTime, startTimeCode)) && this.shouldUpdateFunc()))
            {
                this.StartTime = startTimeCode;
            }
        }

        /// <summary>
        /// The get layer from playlist entry.
        /// </summary>
        /// <returns>
        /// The layer
        /// </returns>
        private string GetLayerFromPlaylistEntry()
        {
            var layerName = string.Empty;
            if (this.entry.HasTransitionLogic)
            {
                if (this.entry.Layers.Count > 0)
                {
                    // Ordinal order picks the smallest name: layers "b", "A", "B" give "A". An
                    // empty list leaves the empty string.
                    layerName = this.entry.Layers.OrderBy(
                        layerIndex => layerIndex,
                        StringComparer.Ordinal).First();
                }
            }
            else
            {
                // Without transition logic, the default or the explicit Viz layer is used,
                // converted to text.
                layerName = this.entry.IsVizLayerDefault ? this.entry.DefaultVizLayer.ToString() : this.entry.VizLayer.ToString();
            }
            
            return layerName;
        }

        #endregion
    }
}
