using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// The values of the video handler dialog. The host is typed as "host" or "host:port".
    /// </summary>
    public class VideoHandlerConfigViewModel : BaseHandlerConfigViewModel
    {
        private string hostname = string.Empty;
        private int clipChannel;
        private int alternateClipChannel;
        private bool fullscreen;
        private string fullscreenScene;
        private bool useTransitions;
        private VideoDeviceType videoType;
        private MseCapabilities mseCapabilities;

        /// <summary>
        /// A dialog for a new handler.
        /// </summary>
        public VideoHandlerConfigViewModel()
        {
        }

        /// <summary>
        /// A dialog seeded from an existing handler.
        /// </summary>
        public VideoHandlerConfigViewModel(VideoHandlerViewModel handler)
        {
            var model = handler.Model;
            hostname = string.IsNullOrEmpty(model.Port) ? model.Host : model.Host + ":" + model.Port;
            clipChannel = model.ClipChannel;
            alternateClipChannel = model.AlternateClipChannel;
            fullscreen = model.Fullscreen;
            fullscreenScene = model.FullscreenScene;
            useTransitions = model.UseTransitions;
            videoType = model is MvcpHandler ? VideoDeviceType.MvcpServer
                : model.Plugin == "null" ? VideoDeviceType.DummyServer : VideoDeviceType.VizVideo;
        }

        /// <summary>
        /// The host as typed, with or without ":port".
        /// </summary>
        public string Hostname
        {
            get { return hostname; }
            set
            {
                if (Set(ref hostname, value, "Hostname"))
                {
                    FirePropertyChanged("HostnameWithoutPort");
                    FirePropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// The host without the port: "vs1" for "vs1:5250".
        /// </summary>
        public string HostnameWithoutPort
        {
            get
            {
                var text = hostname ?? string.Empty;
                var colon = text.LastIndexOf(':');
                return colon < 0 ? text : text.Substring(0, colon);
            }
        }

        /// <summary>
        /// The port typed after the host: "5250" for "vs1:5250", empty when none is typed.
        /// </summary>
        public string Port
        {
            get
            {
                var text = hostname ?? string.Empty;
                var colon = text.LastIndexOf(':');
                return colon < 0 ? string.Empty : text.Substring(colon + 1);
            }
        }

        public int ClipChannel
        {
            get { return clipChannel; }
            set { Set(ref clipChannel, value, "ClipChannel"); }
        }

        public int AlternateClipChannel
        {
            get { return alternateClipChannel; }
            set { Set(ref alternateClipChannel, value, "AlternateClipChannel"); }
        }

        public bool Fullscreen
        {
            get { return fullscreen; }
            set { Set(ref fullscreen, value, "Fullscreen"); }
        }

        public string FullscreenScene
        {
            get { return fullscreenScene; }
            set { Set(ref fullscreenScene, value, "FullscreenScene"); }
        }

        public bool UseTransitions
        {
            get { return useTransitions; }
            set { Set(ref useTransitions, value, "UseTransitions"); }
        }

        /// <summary>
        /// The kind of video server the handler talks to.
        /// </summary>
        public VideoDeviceType VideoType
        {
            get { return videoType; }
            set { Set(ref videoType, value, "VideoType"); }
        }

        /// <summary>
        /// What the MSE supports; null without a connection. Transitions need
        /// <see cref="Selroto.Mse.MseClient.MseCapabilities.VideoImageTransitions"/>.
        /// </summary>
        public MseCapabilities MseCapabilities
        {
            get { return mseCapabilities; }
            set { Set(ref mseCapabilities, value, "MseCapabilities"); }
        }
    }
}
