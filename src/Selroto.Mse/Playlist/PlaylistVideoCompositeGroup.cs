/*
 * Presents a group holding a video as if it were one video entry. Most playback, timing and
 * thumbnail properties delegate to the first child video with a timecode, found anew by each
 * GetCompositeVideo call, and fall back to neutral values when there is none. IsVideoComposite
 * also needs the group to be relative. When child videos are added or removed, the handlers
 * re-hook the current child, set its RunOnce and subscribe to its changes, then raise the group's
 * dependent notifications. Child events are relayed, or their duration and fixed flag are copied
 * into the group model. The playout concept is taken from the playlist or its show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Selroto.Collections;
using Selroto.Mse.Playlist.Comparer;
using Selroto.Mse.Playlist.Model;


namespace Selroto.Mse.Playlist
{
    public class PlaylistVideoCompositeGroup : PlaylistGroup
    {
        /// <summary>
        /// Only these exact, case-sensitive names pass SupportsScheduleCommand.
        /// </summary>
        private static readonly string[] SupportedScheduleCommands = new string[] {"take", "read", "out", "cue", "prepare", "cut"};

        /// <summary>
        /// Used to create a playlist entry.
        /// </summary>
        public PlaylistVideoCompositeGroup(Playlist playlist, PlaylistGroup parent, IPlaylistModelEntry entry)
            : base(playlist, parent, entry)
        {
            // Child additions and removals drive re-hooking of the composite video and the group's
            // change notifications.
            CollectionWrapper.ItemAdded += CollectionWrapper_ItemAdded;
            CollectionWrapper.ItemRemoved += CollectionWrapper_ItemRemoved;
            // ResolvePlayoutContext is sealed, so this call from the constructor cannot run an
            // override in a derived class.
            ResolvePlayoutContext();
        }

        #region public overloaded Properties
        public override string Description
        {
            // The child video's description is used in auto mode, otherwise the group model's;
            // setting it turns auto mode off.
            get { return ShowAutoDescription && IsVideoComposite ? GetCompositeVideo().Description : Model.Description; }
            set
            {
                Model.Description = value;
                ShowAutoDescription = false;
            }
        }

        public override bool ShowAutoDescription
        {
            get { return base.ShowAutoDescription; }
            set
            {
                base.ShowAutoDescription = value;
                FirePropertyChanged("Description");
            }
        }

        public override string TypeDescription
        {
            get { return "Video"; }
        }

        public override ObservableCollection<string> Channels
        {
            get { return Playlist.CompositeChannels; }
        }

        public override string Channel
        {
            // The channel is the child video's; empty when the group is not a video composite.
            get { return IsVideoComposite ? GetCompositeVideo().Channel : string.Empty; }
            set
            {
                // Program and bracketed names are stored as an empty channel on both the group
                // entry and the base.
                var channel = (value == Playlist.PROGRAM || value.StartsWith("[")) ? string.Empty : value;
                EntryGroup.Channel = channel;
                base.Channel = channel;
            }
        }

        /// <summary>
        /// GetCompositeVideo scans Elements on each call, and most getters below call it twice.
        /// </summary>
        public override bool IsVideoComposite { get { return IsRelative && GetCompositeVideo() != null; } }

        public override bool Loop
        {
            // Reads false whenever looping is not allowed, even if EntryGroup.Loop holds true.
            get { return CanBeLooped && EntryGroup.Loop; }
            set
            {
                // Only enabling is checked; disabling is always allowed and clears Loop on the
                // group and on any child video.
                if (value && !IsVideoComposite)
                {
                    throw new InvalidOperationException("Only video composite groups can be looped.");
                }

                if (value && !CanBeLooped)
                {
                    throw new InvalidOperationException("Your version of Media Sequencer doesn't support looping of video composite groups.");
                }

                // The child may be null when looping is being turned off on a group with no
                // composite video.
                var composite = GetCompositeVideo();
                EntryGroup.Loop = value;
                if (composite != null)
                    composite.Loop = value;
            }
        }

        public override bool CanBeLooped
        {
            get { return IsVideoComposite && Playlist.AllowVideoCompositeGroupLooping; }
        }

        public override double? Available
        {
            get { return IsVideoComposite ? GetCompositeVideo().Available : null; }
        }

        public override ProgressState AvailableState
        {
            get { return IsVideoComposite ? GetCompositeVideo().AvailableState : ProgressState.Unknown; }
        }

        public override string AvailableErrors
        {
            get { return IsVideoComposite ? GetCompositeVideo().AvailableErrors : "No video available."; }
        }

        public override string LowresPath
        {
            get { return IsVideoComposite ? GetCompositeVideo().LowresPath : string.Empty; }
        }

        public override string Duration
        {
            get
            {
                var vid = GetCompositeVideo();
                var duration = vid != null ? vid.Duration : string.Empty;
                // The group model's duration wins whenever it is non-empty; otherwise the child's
                // is shown.
                return Model.Duration != duration && string.IsNullOrEmpty(Model.Duration)
                    ? duration
                    : Model.Duration;
            }
            set
            {
                // Read-only playlists reject this. Otherwise the value goes to the group model and
                // to the child, whose setter marks a non-empty value as fixed and recomputes from
                // its marks on an empty one.
                if (Playlist.IsReadOnly)
                    throw new InvalidOperationException("Someone tries to set duration on a video composite group in a read-only playlist.");

                Model.Duration = value;
                var vid = GetCompositeVideo();

                if(vid != null)
                    vid.Duration = value;
            }
        }

        public override bool IsRunnable { get { return true; } }

        public override string MarkIn
        {
            get { return IsVideoComposite ? GetCompositeVideo().MarkIn : string.Empty; }
            // Mark, layer and cursor setters here are silently ignored when there is no composite
            // video.
            set { if (IsVideoComposite) GetCompositeVideo().MarkIn = value; }
        }

        public override string MarkOut
        {
            get { return IsVideoComposite ? GetCompositeVideo().MarkOut : string.Empty; }
            set { if (IsVideoComposite) GetCompositeVideo().MarkOut = value; }
        }

        public override VizLayer VizLayer
        {
            get { return IsVideoComposite ? GetCompositeVideo().VizLayer : VizLayer.Default; }
            set { if (IsVideoComposite) GetCompositeVideo().VizLayer = value; }
        }

        public override VizLayer DefaultVizLayer
        {
            get { return IsVideoComposite ? GetCompositeVideo().DefaultVizLayer : VizLayer.Default; }
        }

        public override bool CurrentRunningCursor
        {
            get { return IsVideoComposite && GetCompositeVideo().CurrentRunningCursor; }
            set { if (IsVideoComposite) GetCompositeVideo().CurrentRunningCursor = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether thumbnail generation is running for this element.
        /// </summary>
        public override bool IsThumbnailLoading
        {
            get { return IsVideoComposite && GetCompositeVideo().IsThumbnailLoading; }
            set { if (IsVideoComposite) GetCompositeVideo().IsThumbnailLoading = value; }
        }

        /// <summary>
        /// Gets the thumbnail loading progress value, like 17% or 46 frames (3s, 2fr).
        /// </summary>
        public override string ThumbnailLoadingProgress
        {
            get { return IsVideoComposite ? GetCompositeVideo().ThumbnailLoadingProgress : string.Empty; }
        }

        /// <summary>
        /// Gets the text to copy to clipboard when clicking on a thumbnail loading error hint.
        /// </summary>
        public override string ThumbnailErrorHint
        {
            get { return IsVideoComposite ? GetCompositeVideo().ThumbnailErrorHint : string.Empty; }
        }

        /// <summary>
        /// Gets the error message related to the playlist group and/or one or more of the group's child elements.
        /// </summary>
        public override string TimelineError
        {
            // The child's timeline error is preferred when it has one; otherwise the group's own
            // error is shown.
            get { return IsVideoComposite && GetCompositeVideo().HasTimelineError ? GetCompositeVideo().TimelineError : EntryGroup.TimelineError; }
        }

        /// <summary>
        /// The media ID of the video composite group or it's child video.
        /// </summary>
        public override string MediaId { get { return EntryGroup.MediaId; } set { EntryGroup.MediaId = value; if (IsVideoComposite) GetCompositeVideo().MediaId = value; } }

        public override bool CanHaveThumbnail
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the composite's background color. If the GuiColor is empty a transparent brush will be applied.
        /// </summary>
        public override Brush BackgroundBrush
        {
            get
            {
                // With no GuiColor set, the group background is transparent.
                return string.IsNullOrEmpty(GuiColor) ? Brushes.Transparent : base.BackgroundBrush;
            }
        }

        protected override SortingCriteria<PlaylistEntry> PreferredSortingCriteria
        {
            // Children compare ascending by timecode through TimeCodeComparer.
            get { return new SortingCriteria<PlaylistEntry>(SortOrder.Ascending, new TimeCodeComparer<PlaylistEntry>()); }
        }

        #endregion

        #region public custom members

        /// <summary>
        /// Get the first child element that's a video with a timecode.
        /// </summary>
        /// <returns>Returns a video element.</returns>
        public PlaylistVideo GetCompositeVideo()
        {
            // Returns the first child that is a video and has a non-empty Timecode, or null. The
            // cast assumes such a child is a PlaylistVideo.
            return (PlaylistVideo)Elements.FirstOrDefault(child => child.IsVideo && !string.IsNullOrEmpty(child.Timecode));
        }

        /// <summary>
        /// Determines if the specified <paramref name="command"/> is supported.
        /// </summary>
        /// <param name="command">Can be any one of: take, read, out, cue, prepare or cut.</param>
        /// <returns>Returns <c>true</c> if supported, otherwise <c>false</c>.</returns>
        public override bool SupportsScheduleCommand(string command)
        {
            // A null or unknown command returns false.
            return SupportedScheduleCommands.Contains(command);
        }

        /// <summary>
        /// Generates a (key-value) collection of playout context properties.
        /// </summary>
        /// <returns>Returns a (key-value) collection of playout context properties.</returns>
        public override IDictionary<string, string> GetPlayoutContext()
        {
            // The only key is "concept", added only when Concept is non-empty; otherwise the
            // dictionary is empty.
            var context = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(Concept))
                context.Add("concept", Concept);
            return context;
        }

        #endregion

        /// <summary>
        /// This empty override leaves the children in the order they are held instead of sorting
        /// them.
        /// </summary>
        internal override void EnsureSortedElements()
        {
            // Prevent composite group elements from being sorted, like gallery and sequence.
        }

        internal sealed override void ResolvePlayoutContext()
        {
            // Precedence is the playlist's concept, then the show playlist's concept, else empty.
            // Each branch ends with the concept marked as default and the warning cleared.
            if (!string.IsNullOrEmpty(Playlist.Concept))
            {
                Concept = Playlist.Concept;
            }
            else if (Playlist.ShowPlaylist != null && !string.IsNullOrEmpty(Playlist.ShowPlaylist.Concept))
            {
                Concept = Playlist.ShowPlaylist.Concept;
            }
            else
            {
                Concept = string.Empty;
            }
            IsConceptDefault = true;
            ConceptWarning = false;
        }

        #region Private methods and handlers

        /// <summary>
        /// Does nothing when the group has no child video with a timecode.
        /// </summary>
        private void HookUpCompositeVideo()
        {
            var vid = GetCompositeVideo();
            if (vid == null)
                return;

            // The child video is marked RunOnce, which PlaylistVideo stores on its model.
            vid.RunOnce = true;
            vid.PropertyChanged += CompositeVideo_PropertyChanged;
        }

        private void CompositeVideo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Duration":
                    // The child's duration is copied into the group model, which the group's
                    // Duration getter prefers when non-empty.
                    Model.Duration = ((PlaylistVideo)sender).Duration;
                    break;
                case "FixedDuration":
                    // The fixed-duration flag is copied from the child's model, not through a
                    // PlaylistVideo property.
                    Model.FixedDuration = ((PlaylistVideo)sender).Model.FixedDuration;
                    break;
                case "MarkIn":
                case "MarkOut":
                case "Description":
                case "Available":
                case "AvailableErrors":
                case "AvailableState":
                case "Channel":
                case "ChannelWarning":
                case "Channels":
                case "VizLayer":
                case "DefaultVizLayer":
                case "IsVizLayerDefault":
                case "PlayoutState":
                case "IsThumbnailLoading":
                case "ThumbnailLoadingProgress":
                case "ThumbnailErrorHint":
                case "CurrentRunningCursor":
                    // These group getters delegate to the child, so re-raising the same name makes
                    // listeners read the child's new value.
                    FirePropertyChanged(e.PropertyName);
                    break;
                case "TimelineError":
                    // HasTimelineError is raised too, since it follows the timeline error.
                    FirePropertyChanged("TimelineError");
                    FirePropertyChanged("HasTimelineError");
                    break;
            }
        }

        /// <summary>
        /// Re-fires the property changed events that may be affected by changes in element entries.
        /// </summary>
        private void FireCompositePropertyChangedEvents()
        {
            // These are all raised whenever the composite child may have changed, because each
            // getter depends on which child GetCompositeVideo finds.
            FirePropertyChanged("IsVideoComposite");
            FirePropertyChanged("Description");
            FirePropertyChanged("Thumbnail");
            FirePropertyChanged("Duration");
            FirePropertyChanged("MarkIn");
            FirePropertyChanged("MarkOut");
            FirePropertyChanged("VizLayer");
            FirePropertyChanged("DefaultVizLayer");
            FirePropertyChanged("IsVizLayerDefault");
            FirePropertyChanged("Channel");
            FirePropertyChanged("ChannelWarning");
            FirePropertyChanged("Available");
            FirePropertyChanged("AvailableState");
            FirePropertyChanged("AvailableErrors");
            FirePropertyChanged("PlayoutState");
            FirePropertyChanged("IsThumbnailLoading");
            FirePropertyChanged("TimelineError");
            FirePropertyChanged("HasTimelineError");
        }

        private void CollectionWrapper_ItemAdded(PlaylistEntry entryVm)
        {            
            // Only an added video, while the group qualifies as a composite, triggers hooking and
            // notifications.
            if (entryVm.IsVideo && IsVideoComposite)
            {
                HookUpCompositeVideo();
                FireCompositePropertyChangedEvents();
            }
        }

        private void CollectionWrapper_ItemRemoved(PlaylistEntry entry)
        {
            if (entry.IsVideo)
            {
                // The removed entry no longer relays into this group.
                entry.PropertyChanged -= CompositeVideo_PropertyChanged;
                if (IsVideoComposite)
                {
                    // Removing before re-hooking keeps the current composite child from gaining an
                    // extra subscription.
                    GetCompositeVideo().PropertyChanged -= CompositeVideo_PropertyChanged;
                    HookUpCompositeVideo();
                }
                // Raised for any video removal, including the case where no composite video
                // remains.
                FireCompositePropertyChangedEvents();
            }
        }

        #endregion
    }
}
