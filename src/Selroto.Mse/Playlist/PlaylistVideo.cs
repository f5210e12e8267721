/*
 * Wraps a video playlist model so the playlist can show and edit it. It maps the model's status
 * text to playout states, normalizes channel names, and derives the duration from the Mark In and
 * Mark Out times. Asset metadata arrives as syndication XML on the model, and BuildAssetItem
 * parses it into an AssetItem. That item supplies the preview path, thumbnail, title, frame rate
 * and total length, and each of these has a fallback when there is no item. Model change events
 * are relayed as this entry's own notifications. Setting a mark, or clearing the duration, runs
 * RecalculateAndSetDuration, which can also copy the result to a parent composite group.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using Selroto.Mse.Playlist.Model;
using Selroto.Mse.Profile;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.Web.OpenSearch;


namespace Selroto.Mse.Playlist
{
    public class PlaylistVideo : PlaylistEntry
    {
        #region Fields

        /// <summary>
        /// Offered channel names; UpdateChannels refills this list from Playlist.VideoChannels, and
        /// Channels always returns this same instance.
        /// </summary>
        private readonly ObservableCollection<string> channels = new ObservableCollection<string>();
        /// <summary>
        /// Model behind every persisted value of this entry; each constructor sets it once and
        /// subscribes to its change events.
        /// </summary>
        private readonly PlaylistVideoModel video;
        /// <summary>
        /// Parsed from video.AssetXml. It stays null while there is no XML, and a parse failure
        /// leaves the previous value in place. Every getter that reads it falls back when it is
        /// null.
        /// </summary>
        private AssetItem assetItem;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Used to create playlist video data
        /// </summary>
        public PlaylistVideo(Playlist playlist, PlaylistGroup parent, IPlaylistModelEntry entry)
            : base(playlist, parent, entry)
        {
            // The cast throws if the entry is not a PlaylistVideoModel.
            video = (PlaylistVideoModel)entry;
            video.PropertyChanged += VideoModelPropertyChanged;
            // Parses asset XML already on the model so the preview, thumbnail and duration getters
            // work straight away.
            BuildAssetItem();
        }

        /// <summary>
        /// Used to create a preloaded video element.
        /// </summary>
        /// <param name="mse">Active MSE connection.</param>
        /// <param name="path">The userMediaDir relative path.</param>
        public PlaylistVideo(MseClient.MseConnection mse, string path)
        {
            // Create model
            video = new PlaylistVideoModel();
            // The handler is attached before Load, so model changes caused by loading, including a
            // new AssetXml that builds the asset item, reach this entry.
            video.PropertyChanged += VideoModelPropertyChanged;
            
            // Execute "load"
            mse.Load(video, path, false);
        }

        #endregion Constructors

        #region Properties

#pragma warning disable 1591

        public override bool IsVideo
        {
            get { return true; }
        }

        public bool IsLegacyVideo
        {
            get { return video.IsLegacyVideo; }
        }

        public override string TypeDescription
        {
            get { return "Video"; }
        }

        public override PlayoutState PlayoutState
        {
            get
            {
                // The prefix is checked before the exact matches, so a status such as "ERROR: x"
                // maps to Error whatever follows the prefix.
                if (video.VideoStatus.StartsWith("ERROR"))
                    return PlayoutState.Error;
                switch (video.VideoStatus)
                {
                    case "loaded":
                        return PlayoutState.Loaded;

                    case "playing":
                        return PlayoutState.Playing;

                    case "paused":
                        return PlayoutState.Paused;

                    case "cued":
                        return PlayoutState.Cued;

                    case "stopped":
                        return PlayoutState.Stopped;

                    // Matching is exact and case-sensitive, so "Loaded", an empty status or any
                    // unknown text gives Unavailable.
                    default:
                        return PlayoutState.Unavailable;
                }
            }
        }

        public bool? HasSoundTracks
        {
            get
            {
                // Null means no asset metadata is known, which is distinct from false (the asset
                // has no sound channels).
                if (assetItem == null)
                    return null;
                return assetItem.HasSoundChannels;
            }
        }

        public override string Channel
        {
            get
            {
                // The stored value "video_program" and an empty channel are both shown as
                // Playlist.PROGRAM.
                if (video.Channel == "video_program")
                {
                    return Playlist.PROGRAM;
                }
                return string.IsNullOrEmpty(video.Channel) ? Playlist.PROGRAM : video.Channel;
            }
            set
            {
                // Writes are ignored when there is no playlist or while Playlist.InternalEvent is
                // set.
                if (Playlist == null || Playlist.InternalEvent)
                    return;

                // Auto clears only the override and leaves the stored Channel as it is.
                if (value == Playlist.VIDEOAUTO)
                {
                    video.ChannelOverride = string.Empty;                    
                    return;
                }

                // Program and bracketed names, e.g. "[Default]", are stored as the "video_program"
                // override with an empty Channel, which the getter reads back as PROGRAM.
                if (value == Playlist.PROGRAM || value.StartsWith("["))
                {
                    // Reset so video elem output matches "Video Program" if default media sequencer channel is changed.
                    video.Channel = string.Empty;

                    video.ChannelOverride = "video_program";
                }
                else
                {
                    // Any other name is stored as both the channel and the override.
                    video.Channel = value;
                    video.ChannelOverride = value;
                }                
            }
        }

        public override VizLayer DefaultVizLayer
        {
            get
            {
                if (Playlist == null || Playlist.CurrentProfile == null)
                    return VizLayer.Default;

                // Uses the first profile channel that matches by name, or the channel flagged as
                // video program when this entry is on PROGRAM. It returns the layer of that
                // channel's first VizVideoHandler output, and VizLayer.Default when nothing
                // matches.
                foreach (var profileChannel in Playlist.CurrentProfile.Channels)
                {
                    if (profileChannel.Name != Channel && (Channel != Playlist.PROGRAM || !profileChannel.IsVideoProgram)) continue;

                    foreach (var output in profileChannel.Outputs)
                    {
                        if (output.Handler is Handler.VizVideoHandler)
                            return ((Handler.VizVideoHandler)output.Handler).VizLayer;
                    }
                }

                return VizLayer.Default;
            }
        }

        public override string DraggableType
        {
            get { return "video"; }
        }

        public override string LowresPath
        {
            get
            {
                // Empty string when there is no asset item or it has no preview URI.
                return assetItem?.PreviewUri != null
                    ? assetItem.PreviewUri.AbsoluteUri
                    : string.Empty;
            }
        }

        public override TimeSpan LowresDuration
        {
            get { return assetItem == null ? TimeSpan.Zero : assetItem.PreviewDuration; }
        }

        public override string ThumbnailUri
        {
            get
            {
                // Thumbnail comes from the asset's media info URI; empty when any link in that
                // chain is null.
                return assetItem?.MediaInfo?.Uri != null
                    ? assetItem.MediaInfo.Uri.AbsoluteUri
                    : string.Empty;
            }
        }

        public override string Description
        {
            // With auto description on, the asset title is shown if an asset exists; otherwise the
            // typed description stored on the model.
            get { return ShowAutoDescription && assetItem != null ? assetItem.Title : video.Description; }
            set
            {
                video.Description = value;
                // Typing a description turns auto mode off so the typed text is what the getter
                // returns.
                ShowAutoDescription = false;
            }
        }

        public override bool ShowAutoDescription
        {
            get { return base.ShowAutoDescription; }
            set
            {
                base.ShowAutoDescription = value;
                // The Description getter depends on this flag, so its change is raised here.
                FirePropertyChanged("Description");
            }
        }

        public double FrameRate
        {
            get
            {
                // A positive asset frame rate wins; zero, a negative rate or no asset falls back
                // to the playlist rate. Every mark parse and duration calculation here uses this
                // value.
                return (assetItem != null && assetItem.FrameRate > 0)
                    ? assetItem.FrameRate
                    : Playlist.FrameRate;
            }
        }

        public override string MarkIn
        {
            get { return video.MarkIn; }
            set
            {
                TimeCode markInTc;
                // The text is stored as given only if it parses at the current frame rate; invalid
                // text is logged and the model keeps its old mark.
                if (TimeCode.TryParse(value, out markInTc, FrameRate))
                {
                    video.MarkIn = value;
                    // Keeps the duration in step with the new mark unless the duration is fixed.
                    RecalculateAndSetDuration();
                }
                else
                {
                    AppLog.Error("The Mark In value " + value + " is invalid.");
                }
            }
        }

        public override string MarkOut
        {
            get { return video.MarkOut; }
            set
            {
                TimeCode markOutTc;
                // Same rule as Mark In: only text that parses at the current frame rate is stored,
                // and the duration is then recalculated.
                if (TimeCode.TryParse(value, out markOutTc, FrameRate))
                {
                    video.MarkOut = value;
                    RecalculateAndSetDuration();
                }
                else
                {
                    AppLog.Error("The Mark Out value " + value + " is invalid.");
                }
            }
        }

        public override string Duration
        {
            get
            {
                // The stored model duration wins whenever it is non-empty. Only an empty stored
                // value is replaced by the figure computed from the marks, e.g. stored "" with
                // marks giving "10.48" returns "10.48".
                var duration = FindDuration();
                return duration != video.Duration && string.IsNullOrEmpty(video.Duration)
                    ? duration
                    : video.Duration;
            }
            set
            {
                // A non-empty value marks the duration fixed with "yes" and is stored as is. An
                // empty value clears the flag and recomputes the duration from the marks instead.
                video.FixedDuration = string.IsNullOrEmpty(value)
                    ? string.Empty
                    : "yes";

                if (string.IsNullOrEmpty(value))
                    RecalculateAndSetDuration();
                else
                    video.Duration = value;
            }
        }

        public override bool Loop
        {
            // An unset (null) model Loop reads as false.
            get { return video.Loop.HasValue && video.Loop.Value; }
            set { video.Loop = value; }
        }

        public override bool CanBeLooped
        {
            get { return true; }
        }

        public TimeSpan TotalDuration
        {
            get { return assetItem == null ? TimeSpan.Zero : assetItem.Duration; }
        }

        public override ObservableCollection<string> Channels { get { return channels; } }

        public bool Exists
        {
            get { return video.Exists; }
        }

        /// <summary>
        /// The composite group's HookUpCompositeVideo sets this on its child video.
        /// </summary>
        internal bool RunOnce
        {
            get { return video.RunOnce; }
            set { video.RunOnce = value; }
        }

#pragma warning restore 1591

        #endregion Properties

        public override void Dispose()
        {
            base.Dispose();

            // Removing the handler stops the model from keeping a reference to this entry through
            // its event.
            if (video != null)
                video.PropertyChanged -= VideoModelPropertyChanged;
        }

        internal override void UpdateChannels()
        {
            // The current channel is read before the list is cleared so it can be restored
            // afterwards.
            var channel = Channel;

            channels.Clear();

            foreach (var c in Playlist.VideoChannels)
                channels.Add(c);

            // The channel is rewritten through the setter only if it is not PROGRAM and is still
            // offered; otherwise the model keeps its previous value.
            if (channel != Playlist.PROGRAM && channels.Contains(channel))
            {
                Channel = channel;
            }
        }

        /// <summary>
        /// Recalculates the media duration from the Mark In and Mark Out properties and stores it, unless the duration is fixed.
        /// </summary>
        private void RecalculateAndSetDuration()
        {
            // Media duration can't be changed if frame duration is fixed
            if (FixedDuration || Parent is PlaylistVideoCompositeGroup && Parent.FixedDuration)
                return;

            // An empty result means the marks could not be parsed, so the stored duration is left
            // unchanged.
            var duration = FindDuration();
            if (!string.IsNullOrEmpty(duration))
            {
                video.Duration = duration;
                // A composite group's model duration mirrors its child video's duration.
                if(Parent is PlaylistVideoCompositeGroup)
                    Parent.Model.Duration = video.Duration;
            }
        }

        /// <summary>
        /// Find the media duration by recalculating the difference between the Mark In and Mark Out properties or, if Mark Out isn't defined, with the duration of the asset item.
        /// </summary>
        /// <returns>Returns a string with the duration between the mark times, or with a discretional value, an empty string if the action isn't allowed.</returns>
        private string FindDuration()
        {
            try
            {
                // Both marks are parsed at the current frame rate; any failure lands in the catch
                // and yields an empty string.
                var markIn = TimeCode.Parse(MarkIn, FrameRate);
                var markOut = TimeCode.Parse(MarkOut, FrameRate);
                var start = new TimeCode(0, FrameRate);
                // With no usable Mark Out, the end is the asset's full length, which is zero when
                // there is no asset.
                var end = markOut.HasDuration ? markOut : new TimeCode(TotalDuration, FrameRate);

                // Mark In moves the start only when it is positive; otherwise playback counts from
                // zero.
                if (markIn.HasDuration && markIn > start)
                {
                    start = markIn;
                }                

                // Example at 25 fps: Mark In 00:00:02:00 and Mark Out 00:00:12:12 give 10 s plus
                // 12 frames, that is 10.48 s, returned as "10.48". The "#.###" format gives at
                // most three decimals with an invariant dot, so 10 s gives "10" and 0.5 s gives
                // ".5".
                if (end > start)
                {                        
                    var dur = (end - start).ToTimeSpan();
                    var length = dur.TotalSeconds;
                    return length.ToString("#.###", System.Globalization.CultureInfo.InvariantCulture);
                }

                // When the end is not after the start, the stored duration is returned unchanged.
                return video.Duration;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private void VideoModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;

            // VideoStatus is raised as PlayoutState because that getter derives from it. AssetXml
            // rebuilds the asset item. The three names that follow are relayed under the same
            // name, and other names are ignored.
            switch (propertyName)
            {
                case "VideoStatus":
                    {
                        FirePropertyChanged("PlayoutState");
                        break;
                    }
                case "AssetXml":
                    {
                        BuildAssetItem();
                        break;
                    }
                case "IsComplete":
                case "MarkIn":
                case "MarkOut":
                    FirePropertyChanged(e.PropertyName);                
                    break;
            }
        }

        private void BuildAssetItem()
        {
            try
            {
                // The previous item is kept to detect a change. Each parse makes a new instance,
                // so any non-empty XML counts as changed, while null to null does not.
                var currentAssetItem = assetItem;

                if (video != null && !string.IsNullOrEmpty(video.AssetXml))
                {
                    var reader = XmlReader.Create(new System.IO.StringReader(video.AssetXml));
                    // SyndicationItem.Load reads a single syndication item from the XML. A parse
                    // exception skips the assignment and is logged below.
                    var item = System.ServiceModel.Syndication.SyndicationItem.Load(reader);

                    assetItem = new AssetItem(item);
                }
                else
                {
                    assetItem = null;
                }

                // If assetItem has changed, fire the property changed events for lowres and thumbnail path and duration
                if (currentAssetItem != assetItem)
                {
                    // These getters read the asset item, so they are raised whenever it is
                    // replaced.
                    FirePropertyChanged("Description");
                    FirePropertyChanged("LowresPath");
                    FirePropertyChanged("ThumbnailUri");
                    FirePropertyChanged("Duration");
                }
            }
            catch (Exception e)
            {
                AppLog.Exception(e);
            }
        }
    }
}
