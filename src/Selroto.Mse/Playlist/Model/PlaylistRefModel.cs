/*
 * Models a playlist entry that points at another node, the Target, and lays its own description,
 * channel, marks and context attributes over that target. Setting Target moves the PropertyChanged
 * subscription from the old target to the new one. Most of the target's changes are then re-raised
 * as this entry's own changes, with Sender briefly set to the original object. Element and Video
 * are typed views of the same target, and Category, SubCategory and ThumbnailData pass through to
 * whichever one is present. A master template can be registered with the owning playlist only once
 * Init has supplied it; Init registers the template of a target that was assigned earlier.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.KeyConverters;
using Selroto.Mse.Playlist.Model.Transformers;

namespace Selroto.Mse.Playlist.Model
{
    public class PlaylistRefModel : PlaylistVdomNodeBase, IPlaylistModelEntry
    {
        /// <summary>
        /// Attributes bound through the AlternativePrefix key converter; the constructor hooks a
        /// handler so that any change inside the dictionary is re-raised as a RefContext property
        /// change.
        /// </summary>
        private readonly ObservableDictionary<string, string> refContext = new ObservableDictionary<string, string>();
        private string refPath;
        private string refChannel;
        private string refDescription;
        private string fallbackDescription;
        private string markIn;
        private string markOut;
        private string legacyVizChannel;
        private string legacyVideoChannel;
        /// <summary>
        /// Starts null, so the loop state stays unset rather than false until it is bound from the
        /// passes attribute.
        /// </summary>
        private bool? loop = null;
        private VdomNodeBase target;

        /// <summary>
        /// Commands this entry accepts; SupportsScheduleCommand matches them with exact,
        /// case-sensitive string equality.
        /// </summary>
        private readonly string[] supportedScheduleCommands = new[] { "take", "read", "out", "cue", "prepare", "cut", "continue", "update", "clear_read" };

        public PlaylistRefModel()
        {
            // Tag and Name are both "ref", and ToString returns Name, so an entry prints as "ref"
            // unless Name is changed later.
            Tag = Name = "ref";
            RefContext.CollectionChanged += RefContext_CollectionChanged;
        }

        [BindAttributes(KeyConverter = typeof(AlternativePrefix))]
        public ObservableDictionary<string, string> RefContext
        {
            get
            {
                return refContext;
            }
        }

        [Bind("description")]
        public string RefDescription
        {
            get { return refDescription; }
            set
            {
                // Description is derived from RefDescription, so listeners of Description are told
                // as well, but only when Set reports a change.
                if (Set(ref refDescription, value, "RefDescription"))
                    FirePropertyChanged("Description");
            }
        }

        [Bind("fallback_description")]
        public string FallbackDescription
        {
            get { return fallbackDescription; }
            set
            {
                if (Set(ref fallbackDescription, value, "FallbackDescription"))
                    FirePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Returns the first non-empty text in a fixed order. With no target it gives
        /// RefDescription, else FallbackDescription, which may itself be null or empty. With a
        /// target it tries RefDescription, then target.Description, then FallbackDescription, and
        /// finally the target's Name. Example: RefDescription "", target.Description "News open"
        /// and fallback "X" give "News open".
        /// </summary>
        public override string Description
        {
            get
            {
                if (target == null)
                    return !string.IsNullOrEmpty(RefDescription)
                        ? RefDescription
                        : FallbackDescription;
                if (!string.IsNullOrEmpty(RefDescription))
                    return RefDescription;
                if (!string.IsNullOrEmpty(target.Description))
                    return target.Description;
                if (!string.IsNullOrEmpty(FallbackDescription))
                    return FallbackDescription;
                return target.Name;
            }
            set
            {
                // True only when the incoming value and the stored RefDescription are both empty
                // strings while the displayed Description is not empty. In that case the
                // assignment below stores the same empty value again, so Description is announced
                // explicitly afterwards.
                var refDescriptionIsEmptyAndAboutToBecomeModelDescription =
                    string.Empty.Equals(value)
                    && string.Empty.Equals(refDescription)
                    && !string.Equals(value, Description);
                // This fixes the problem where the value set into the directors name would be accepted and dispatched as the refs Description change.
                if (target != null && target.Description != null && target.Description.Equals(value))
                {
                    // Storing text equal to the target's own description would pin it as an
                    // override; an empty override lets the getter keep falling through to
                    // target.Description instead.
                    value = string.Empty;
                }
                RefDescription = value;
                if (refDescriptionIsEmptyAndAboutToBecomeModelDescription)
                    FirePropertyChanged("Description");
            }
        }

        [BindText]
        public string RefPath
        {
            get { return refPath; }
            set { Set(ref refPath, value, "RefPath"); }
        }

        [Bind("mark_in")]
        public string MarkIn
        {
            get { return markIn; }
            set { Set(ref markIn, value, "MarkIn"); }
        }

        [Bind("mark_out")]
        public string MarkOut
        {
            get { return markOut; }
            set { Set(ref markOut, value, "MarkOut"); }
        }

        public PlaylistModel Playlist { get; private set; }

        [BindTarget(ElementFactory = typeof(PlaylistEntryFactory))]
        public VdomNodeBase Target
        {
            get { return target; }
            set
            {
                // Kept so the handler can be detached from the previous target; the wiring below
                // runs only when Set reports a change, so assigning the same target twice does not
                // subscribe twice.
                var oldTarget = target;
                if (Set(ref target, value, "Target"))
                {
                    if (oldTarget != null)
                    {
                        oldTarget.PropertyChanged -= Target_PropertyChanged;
                    }
                    if (target != null)
                    {
                        target.PropertyChanged += Target_PropertyChanged;
                    }
                    // Only element targets carry a master template; registration is skipped until
                    // Init has supplied a playlist, and Init then registers it itself.
                    var model = value as ElementModel;
                    if (model != null)
                    {
                        if (Playlist != null)
                        {
                            Playlist.RegisterMasterTemplate(model.MasterTemplate);
                            FirePropertyChanged("IsPilotDataElement");
                        }
                    }
                    // Video and Element are computed from target, so both are re-announced on
                    // every change of target.
                    FirePropertyChanged("Video");
                    FirePropertyChanged("Element");
                }
            }
        }

        public ElementModel Element
        {
            get { return target as ElementModel; }
        }

        public VideoModel Video
        {
            get { return target as VideoModel; }
        }

        public string Category
        {
            get
            {
                if (Element != null)
                    return Element.Category;
                return string.Empty;
            }
            set
            {
                if (Element != null)
                    Element.Category = value;
            }
        }
        public string SubCategory
        {
            get
            {
                if (Element != null)
                    return Element.SubCategory;
                return string.Empty;
            }
            set
            {
                if (Element != null)
                    Element.SubCategory = value;
            }
        }
        /// <summary>
        /// An element target is never a video. Otherwise a VideoModel target, or a category
        /// attribute equal to "video" (case-sensitive), makes the entry a video, so with no target
        /// the attribute alone decides.
        /// </summary>
        public bool IsVideo
        {
            get
            {
                if (Element != null)
                    return false;
                return Video != null || "video".Equals(CategoryAttribute);
            }
        }

        /// <summary>
        /// An explicit channel attribute wins. When it is null or empty, IsVideo chooses between
        /// the legacy video and viz channels. Example: no channel attribute, video "V1" and a
        /// VideoModel target give "V1".
        /// </summary>
        public virtual string Channel
        {
            get
            {
                // At this point we should know if this element is really is a video or not
                if (string.IsNullOrEmpty(refChannel))
                {
                    return IsVideo
                        ? legacyVideoChannel
                        : legacyVizChannel;
                }
                else
                {
                    return refChannel;
                }
            }
            set
            {
                // Both legacy channels are cleared first, so a later empty channel does not fall
                // back to stale legacy values in the getter.
                LegacyVizChannel = string.Empty;
                LegacyVideoChannel = string.Empty;
                RefChannel = value;
            }
        }

        [Bind("viz_program")]
        public string LegacyVizChannel
        {
            get { return legacyVizChannel; }
            set { Set(ref legacyVizChannel, value, "LegacyVizChannel"); }
        }

        [Bind("video")]
        public string LegacyVideoChannel
        {
            get { return legacyVideoChannel; }
            set { Set(ref legacyVideoChannel, value, "LegacyVideoChannel"); }
        }

        [Bind("category")]
        public string CategoryAttribute { get; set; }

        public override byte[] ThumbnailData
        {
            get
            {
                if (Element != null)
                    return Element.ThumbnailData;
                if (Video != null)
                    return Video.ThumbnailData;
                return EmptyImageData;
            }
            // Writes go to the element, else to the video; with neither, the value is dropped and
            // the getter keeps returning the shared empty array.
            internal set
            {
                if (Element != null)
                    Element.ThumbnailData = value;
                else if (Video != null)
                    Video.ThumbnailData = value;
            }
        }

        [Bind("passes", Transformer = typeof(NumberOfPassesToLoopTransformer))]
        internal bool? Loop
        {
            get { return loop; }
            set { Set(ref loop, value, "Loop"); }
        }

        [Bind("channel")]
        internal string RefChannel
        {
            get
            {
                return refChannel;
            }
            set
            {
                // Stored and announced on every assignment, even when the value is unchanged.
                refChannel = value;
                FirePropertyChanged("RefChannel");
            }
        }

        /// <summary>
        /// Records the owning playlist and registers the element's master template when there is
        /// one; a target assigned after this is registered by the Target setter.
        /// </summary>
        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;
            if (Element != null && Element.MasterTemplate != null)
                Playlist.RegisterMasterTemplate(Element.MasterTemplate);
        }

        /// <summary>
        /// Unregisters the element's master template from the playlist; the Playlist reference
        /// itself is left set.
        /// </summary>
        public void UnInit()
        {
            if (Playlist != null && Element != null)
                Playlist.UnregisterMasterTemplate(Element.MasterTemplate);
        }

        public bool SupportsScheduleCommand(string command)
        {
            return supportedScheduleCommands.Contains(command);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A MasterTemplate change is registered and relayed only once Init has run. An Effect
        /// change is relayed only while this entry's own Effect is empty. Loaded and Available are
        /// swallowed, so this entry's own values of those names are not signalled. Every other
        /// property is relayed under its own name.
        /// </summary>
        private void Target_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "MasterTemplate":
                    if (Playlist != null)
                    {
                        Playlist.RegisterMasterTemplate(Element.MasterTemplate);
                        FirePropertyChangedWithOriginalSender(sender, args.PropertyName);
                    }
                    break;
                case "Effect":
                    if (string.IsNullOrEmpty(Effect))
                    {
                        FirePropertyChangedWithOriginalSender(sender, args.PropertyName);
                    }
                    break;
                case "Loaded":
                    break;
                case "Available":
                    break;
                default:
                    FirePropertyChangedWithOriginalSender(sender, args.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Exposes the original sender through Sender only while the notification runs; the finally
        /// block resets it to null even when a handler throws.
        /// </summary>
        private void FirePropertyChangedWithOriginalSender(object sender, string propertyName)
        {
            Sender = sender;
            try
            {
                FirePropertyChanged(propertyName);
            }
            finally
            {
                Sender = null;
            }
        }

        private void RefContext_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.FirePropertyChanged("RefContext");
        }
    }
}
