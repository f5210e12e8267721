/*
 * Binds a playlist node tagged "video" to its channel, status, low-res locations, name, marks,
 * asset XML, pass count and run-once flag. Two channel sources coexist: an older value bound under
 * "video" and a newer one bound under "channel". Channel reads the newer value when it is
 * non-empty and falls back to the older one, and each setter keeps the two consistent. Exists and
 * IsLegacyVideo are bound with BindExists to the node and to its "video" sub-path.
 */
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Transformers;
using Selroto.Mse.Playlist.Model.Transformers;

namespace Selroto.Mse.Playlist.Model
{
    public class VideoModel : PlaylistVdomNodeBase, ICompletable
    {
        /// <summary>
        /// Both channel fields start empty rather than null, so Channel yields an empty string when
        /// neither is set.
        /// </summary>
        private string legacyChannel = string.Empty;

        private string channel = string.Empty;

        private string lowresSmb;

        private string lowresUri;

        private string videoName;

        private string markIn;

        private string markOut;

        private bool? loop;

        private bool runOnce;

        private bool isLegacyVideo;

        private string videoStatus;

        private string assetXml;

        private bool exists;

        private bool isComplete;

        /// <summary>
        /// Sets the node tag used by the base class for this element.
        /// </summary>
        public VideoModel()
        {
            Tag = "video";
        }

        [Bind("video")]
        public string LegacyChannel
        {
            get
            {
                return legacyChannel;
            }

            set
            {
                // When the legacy value actually changes, listeners of Channel are notified too,
                // since Channel may return that value.
                if (Set(ref legacyChannel, value))
                {
                    FirePropertyChanged("Channel");
                }
            }
        }

        [BindExists]
        public bool Exists
        {
            get
            {
                return exists;
            }

            set
            {
                Set(ref exists, value);
            }
        }

        [BindExists(SubPath = "video")]
        public bool IsLegacyVideo
        {
            get
            {
                return isLegacyVideo;
            }

            set
            {
                Set(ref isLegacyVideo, value);
            }
        }

        [Bind("video_status")]
        public string VideoStatus
        {
            get
            {
                return videoStatus;
            }

            set
            {
                Set(ref videoStatus, value);
            }
        }

        [Bind("channel")]
        public string Channel
        {
            get
            {
                // For example, channel "" with legacy "A" gives "A", while channel "B" gives "B"
                // whatever the legacy value is.
                return string.IsNullOrEmpty(channel) ? legacyChannel : channel;
            }

            set
            {
                // A changed new-style value clears the legacy one, so that setting Channel back to
                // empty later does not fall back to a stale value. For example, legacy "A", then
                // Channel "B", then Channel "" reads "" and not "A".
                if (Set(ref channel, value))
                {
                    LegacyChannel = string.Empty;
                }
            }
        }

        [BindText(SubPath = "lowres_smb")]
        public string LowresSmb
        {
            get
            {
                return lowresSmb;
            }

            set
            {
                Set(ref lowresSmb, value);
            }
        }

        [BindText(SubPath = "lowres_uri")]
        public string LowresUri
        {
            get
            {
                return lowresUri;
            }

            set
            {
                Set(ref lowresUri, value);
            }
        }

        [BindText(SubPath = "name")]
        public string VideoName
        {
            get
            {
                return videoName;
            }

            set
            {
                Set(ref videoName, value);
            }
        }

        [BindText(SubPath = "mark_in")]
        public string MarkIn
        {
            get
            {
                return markIn;
            }

            set
            {
                Set(ref markIn, value);
            }
        }

        [BindText(SubPath = "mark_out")]
        public string MarkOut
        {
            get
            {
                return markOut;
            }

            set
            {
                Set(ref markOut, value);
            }
        }

        [BindText(SubPath = "asset_xml")]
        public string AssetXml
        {
            get
            {
                return assetXml;
            }

            set
            {
                Set(ref assetXml, value);
            }
        }

        /// <summary>
        /// Null when no passes value is bound. The transformer turns 0 passes into true and any
        /// other count into false. The property is internal, so only this assembly reads it.
        /// </summary>
        [Bind("passes", Transformer = typeof(NumberOfPassesToLoopTransformer))]
        internal bool? Loop
        {
            get
            {
                return loop;
            }

            set
            {
                Set(ref loop, value);
            }
        }

        [Bind("run_once", Transformer = typeof(YesNoBooleanTransformer))]
        internal bool RunOnce
        {
            get
            {
                return runOnce;
            }

            set
            {
                Set(ref runOnce, value);
            }
        }

        /// <summary>
        /// Publicly settable as the ICompletable member and bound to no path, unlike the properties
        /// above.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return isComplete;
            }

            set
            {
                Set(ref isComplete, value);
            }
        }
    }
}
