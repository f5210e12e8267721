/*
 * Base node for the playlist entries here (refs, viz commands and sections), holding shared
 * timing, channel, status, error, effect and thumbnail values. Most properties are bound to one
 * XML attribute or text node and store through Set, announcing a change under the property's own
 * name. Some string fields start as empty strings and others start null, so callers must handle
 * both. Availability and load values and their error texts have internal setters, so only this
 * assembly updates them. FireChannelCursorChanged forwards a channel name to ChannelCursorChanged
 * subscribers.
 */
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.KeyConverters;
using Selroto.Mse.Playlist.Model.Transformers;

namespace Selroto.Mse.Playlist.Model
{
    public class PlaylistVdomNodeBase : VdomNodeBase
    {
        /// <summary>
        /// One shared zero-length array that stands for "no image"; imageData starts with it, and
        /// subclasses return it when they have no thumbnail source.
        /// </summary>
        protected static readonly byte[] EmptyImageData = new byte[0];
        /// <summary>
        /// Catch-all attribute map bound without a key converter; the property has no setter, so
        /// the instance never changes.
        /// </summary>
        private readonly ObservableDictionary<string, string> customAttributes = new ObservableDictionary<string, string>();
        private string channelOverride;
        private string channelStatus;
        private byte[] imageData = EmptyImageData;
        private string thumbnailUri;
        /// <summary>
        /// These fields start as empty strings, so their getters return "" rather than null before
        /// binding.
        /// </summary>
        private string begin = string.Empty;
        private string end = string.Empty;
        private string eventId = string.Empty;
        private string duration = string.Empty;
        private string takeDuration = string.Empty;
        private string timecode = string.Empty;
        private string guiColor = string.Empty;
        private string beginAt = string.Empty;
        /// <summary>
        /// Unlike the fields around it, this one starts null.
        /// </summary>
        private string showAutoDescription;
        /// <summary>
        /// Has no initial instance, unlike customAttributes; it stays null until it is bound or
        /// assigned, and the setter replaces the whole dictionary.
        /// </summary>
        private ObservableDictionary<string, bool> enabledChannels;
        private string available;
        private string loaded;
        private string loadedErrors = string.Empty;
        private string availableErrors = string.Empty;
        private VizLayer vizLayer;
        private string status = string.Empty;
        private string takeCount;
        private string mediaId;
        private string timelineError = string.Empty;
        private string effect = string.Empty;
        private string effectPath = string.Empty;
        private string errors;
        private string effectDuration;
        private string pageStatus;
        private string fixedDuration;
        private ExtObjAir objAir;
        private string objectId;


        [Bind("pagestatus")]
        public string PageStatus
        {
            get { return pageStatus; }
            set
            {
                Set(ref pageStatus, value, "PageStatus");
            }
        }

        /// <summary>
        /// Converted by EnumWithDefaultValueTransformer; the field holds the enum's default value
        /// until it is bound.
        /// </summary>
        [Bind("viz_layer", Transformer = typeof(EnumWithDefaultValueTransformer))]
        public VizLayer VizLayer
        {
            get { return vizLayer; }
            set
            {
                Set(ref vizLayer, value, "VizLayer");
            }
        }

        /// <summary>
        /// Keys pass through the EnabledPrefix converter, and each value is a boolean.
        /// </summary>
        [BindAttributes(KeyConverter = typeof(EnabledPrefix))]
        public ObservableDictionary<string, bool> EnabledChannels
        {
            get
            {
                return enabledChannels;
            }
            set
            {
                Set(ref enabledChannels, value, "EnabledChannels");
            }
        }
        
        [Bind("channel_override")]
        public string ChannelOverride
        {
            get { return channelOverride; }
            set { Set(ref channelOverride, value, "ChannelOverride"); }
        }

        [Bind("channel_status")]
        public string ChannelStatus
        {
            get { return channelStatus; }
            set { Set(ref channelStatus, value, "ChannelStatus"); }
        }
        /// <summary>
        /// Only this assembly sets these; PlaylistRefModel does not relay a target's changes to
        /// Available or Loaded.
        /// </summary>
        [Bind("available")]
        public string Available
        {
            get { return available; }
            internal set { Set(ref available, value, "Available"); }
        }

        [Bind("loaded")]
        public string Loaded
        {
            get { return loaded; }
            internal set { Set(ref loaded, value, "Loaded"); }
        }

        [Bind("loaded_errors")]
        public string LoadedErrors
        {
            get { return loadedErrors; }
            internal set { Set(ref loadedErrors, value, "LoadedErrors"); }
        }

        [Bind("available_errors")]
        public string AvailableErrors
        {
            get { return availableErrors; }
            internal set { Set(ref availableErrors, value, "AvailableErrors"); }
        }

        /// <summary>
        /// The names cross over here: Effect maps to the transition attribute and EffectPath to the
        /// effect attribute.
        /// </summary>
        [Bind("transition")]
        public string Effect
        {
            get { return effect; }
            set { Set(ref effect, value, "Effect"); }
        }

        [Bind("effect")]
        public string EffectPath
        {
            get { return effectPath; }
            set { Set(ref effectPath, value, "EffectPath"); }
        }
        /// <summary>
        /// Bound from the text of the image child element; virtual so a ref can serve its target's
        /// thumbnail instead.
        /// </summary>
        [BindText(SubPath = "image")]
        public virtual byte[] ThumbnailData
        {
            get
            {
                return imageData;
            }
            internal set
            {
                Set(ref imageData, value, "ThumbnailData");
            }
        }

        [Bind("thumbnail_uri")]
        public string ThumbnailUri
        {
            get { return thumbnailUri; }
            set { Set(ref thumbnailUri, value, "ThumbnailUri"); }
        }

        [Bind("begin")]
        public string BeginTime
        {
            get { return begin; }
            set { Set(ref begin, value, "BeginTime"); }
        }

        [Bind("end")]
        public string EndTime
        {
            get { return end; }
            set { Set(ref end, value, "EndTime"); }
        }

        [Bind("event_id")]
        public string EventId
        {
            get { return eventId; }
            set { Set(ref eventId, value, "EventId"); }
        }

        /// <summary>
        /// Timing values stay raw strings; nothing here parses or checks them.
        /// </summary>
        [Bind("duration")]
        public string Duration
        {
            get { return duration; }
            set { Set(ref duration, value, "Duration"); }
        }

        [Bind("fixed_duration")]
        public string FixedDuration
        {
            get { return fixedDuration; }
            set { Set(ref fixedDuration, value, "FixedDuration"); }
        }

        [Bind("timecode")]
        public string Timecode
        {
            get { return timecode; }
            set { Set(ref timecode, value, "Timecode"); }
        }

        [Bind("take_duration")]
        public string TakeDuration
        {
            get { return takeDuration; }
            set { Set(ref takeDuration, value, "TakeDuration"); }
        }

        [Bind("effect_duration")]
        public string EffectDuration
        {
            get { return effectDuration; }
            set { Set(ref effectDuration, value, "EffectDuration"); }
        }

        [Bind("gui_color")]
        public string GuiColor
        {
            get { return guiColor; }
            set { Set(ref guiColor, value, "GuiColor"); }
        }

        [Bind("begin_at")]
        public string BeginAt
        {
            get { return beginAt; }
            set { Set(ref beginAt, value, "BeginAt"); }
        }

        /// <summary>
        /// Not bound to any attribute; virtual so subclasses can supply their own value.
        /// </summary>
        public virtual string InstanceId { get; set; }


        public event ChannelCursorChangedHandler ChannelCursorChanged;

        [Bind("obj_id")]
        public string ObjectId
        {
            get { return objectId; }
            set
            {
                Set(ref objectId, value, "ObjectId");
            }
        }

        [Bind("showautodescription")]
        public string ShowAutoDescription
        {
            get { return showAutoDescription; }
            set { Set(ref showAutoDescription, value, "ShowAutoDescription"); }
        }

        [BindAttributes]
        public ObservableDictionary<string, string> CustomAttributes
        {
            get { return customAttributes; }
        }

        [Bind("take_count")]
        public string TakeCount
        {
            get { return takeCount; }
            set { Set(ref takeCount, value, "TakeCount"); }
        }
        [Bind("timeline_error")]
        public string TimelineError
        {
            get { return timelineError; }
            set { Set(ref timelineError, value, "TimelineError"); }
        }
        [Bind("status")]
        public string Status
        {
            get { return status; }
            set { Set(ref status, value, "Status"); }
        }
        /// <summary>
        /// Read from the trigger_id attribute, despite the property name.
        /// </summary>
        [Bind("trigger_id")]
        public string MediaId
        {
            get { return mediaId; }
            set { Set(ref mediaId, value, "MediaId"); }
        }

        [Bind("errors")]
        public string Errors
        {
            get { return errors; }
            set { Set(ref errors, value, "Errors"); }
        }

        /// <summary>
        /// Converted from the attribute by ExtObjAirEnumTransformer.
        /// </summary>
        [Bind("ext_obj_air", Transformer = typeof(ExtObjAirEnumTransformer))]
        public ExtObjAir ObjAir
        {
            get { return objAir; }
            set { Set(ref objAir, value, "ObjAir"); }
        }

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise the handlers run synchronously
        /// with the given channel.
        /// </summary>
        internal void FireChannelCursorChanged(string channel)
        {
            if (ChannelCursorChanged != null)
                ChannelCursorChanged(channel);
        }
    }
}
