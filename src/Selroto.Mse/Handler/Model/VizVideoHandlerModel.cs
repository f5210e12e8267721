using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.Playlist.Model.Transformers;

namespace Selroto.Mse.Handler.Model
{
    public class VizVideoHandlerModel : VideoHandlerModel
    {
        /// <summary>
        /// Back is the layer used until the viz_layer parameter is bound.
        /// </summary>
        private VizLayer _vizLayer = VizLayer.Back;
        private int _clipChannel;
        private int _alternateClipChannel;
        private string _fullscreen;
        private string _useTransitions;
        private string _fullscreenScene;
        private string _clipMonitorPort = string.Empty;
        private string _clipInfoInterval = string.Empty;
        /// <summary>
        /// The plugin attribute should always be "viz_video". It will be removed in MosRc.
        /// </summary>
        private string _plugin = "viz_video";

        /// <summary>
        /// Creates a new instance of <see cref="VizVideoHandlerModel"/>
        /// </summary>
        public VizVideoHandlerModel()
        {
            // The default port replaces the one set by the base classes until a bound value
            // overrides it.
            Port = "6100";
        }

        /// <summary>
        /// param use_transitions
        /// </summary>
        [BindText(SubPath = "use_transitions")]
        public string UseTransitions
        {
            get => _useTransitions;
            set => Set(ref _useTransitions, value);
        }

        /// <summary>
        /// param fullscreen_scene
        /// </summary>
        [BindText(SubPath = "fullscreen_scene")]
        public string FullscreenScene
        {
            get => _fullscreenScene;
            set => Set(ref _fullscreenScene, value);
        }

        /// <summary>
        /// The plugin attribute should always be "viz_video". It will be removed in MosRc.
        /// </summary>
        [BindText(SubPath = "plugin")]
        public override string Plugin
        {
            get => _plugin;
            set => Set(ref _plugin, value);
        }

        /// <summary>
        /// Human readable label for this handler
        /// </summary>
        public override string Label => $"{Host}:{Port}";

        /// <summary>
        /// param viz_layer
        /// </summary>
        [BindText(SubPath = "viz_layer", Transformer = typeof(EnumWithDefaultValueTransformer))]
        public VizLayer VizLayer
        {
            get => _vizLayer;
            set => Set(ref _vizLayer, value);
        }

        /// <summary>
        /// param clip_monitor_port
        /// </summary>
        [BindText(SubPath = "clip_monitor_port")]
        public string ClipMonitorPort
        {
            get => _clipMonitorPort;
            set => Set(ref _clipMonitorPort, value);
        }

        /// <summary>
        /// param clip_info_interval
        /// </summary>
        [BindText(SubPath = "clip_info_interval")]
        public string ClipInfoInterval
        {
            get => _clipInfoInterval;
            set => Set(ref _clipInfoInterval, value);
        }

        /// <summary>
        /// param clip_channel
        /// </summary>
        [BindText(SubPath = "clip_channel")]
        public int ClipChannel
        {
            get => _clipChannel;
            set => Set(ref _clipChannel, value);
        }

        /// <summary>
        /// param alternate_clip_channel
        /// </summary>
        [BindText(SubPath = "alternate_clip_channel")]
        public int AlternateClipChannel
        {
            get => _alternateClipChannel;
            set => Set(ref _alternateClipChannel, value);
        }

        /// <summary>
        /// param fullscreen
        /// </summary>
        [BindText(SubPath = "fullscreen")]
        public string Fullscreen
        {
            get => _fullscreen;
            set => Set(ref _fullscreen, value);
        }

        /// <summary>
        /// Gives the string representation of this <see cref="VizVideoHandlerModel"/>, including host and name at the time this method was called.
        /// </summary>
        /// <returns>The string in the format "(name) - (host)". E.g. "EC1Studio1 - EC1VideoTXSD1:6100"</returns>
        public override string ToString()
        {
            return Name + " - " + Host;
        }
    }
}
