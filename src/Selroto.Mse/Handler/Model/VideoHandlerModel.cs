using System.Collections.ObjectModel;
using Selroto.Utilities.Logging;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Handler.Model
{
    public abstract class VideoHandlerModel : VizAndVideoHandlerBaseModel
    {
        private OutputChannelStatusModel _activeOutputChannelStatusModel;
        private OutputChannelStatusModel _transitionOutputChannelStatusModel;
        private readonly ObservableCollection<OutputChannelStatusModel> _outputChannelStatusModelList = new ObservableCollection<OutputChannelStatusModel>();

        private string _port = string.Empty;
        private string _host = string.Empty;

        /// <summary>
        /// Tag name of the host name parameter
        /// </summary>
        [BindTagName(SubPath = "hostname")]
        public string HostTag
        {
            get => "hostname";
            set { }
        }

        /// <summary>
        /// param hostname
        /// </summary>
        [BindText(SubPath = "hostname")]
        public override string Host
        {
            get => _host;
            set => Set(ref _host, value);
        }

        /// <summary>
        /// Tag name of the port parameter
        /// </summary>
        [BindTagName(SubPath = "port")]
        public string PortTag
        {
            get => "port";
            set { }
        }

        /// <summary>
        /// param port
        /// </summary>
        [BindText(SubPath = "port")]
        public string Port
        {
            get => _port;
            set => Set(ref _port, value);
        }

        /// <summary>
        /// Param plugin will be removed with MosRC.
        /// </summary>
        public virtual string Plugin { get; set; }

        /// <summary>
        /// The active output channel status model.
        /// </summary>
        [BindTarget(SubPath = "status/channels/active", CanBeInline = false)]
        public OutputChannelStatusModel ActiveOutputChannelStatusModel
        {
            get => _activeOutputChannelStatusModel;
            set => Set(ref _activeOutputChannelStatusModel, value);
        }

        /// <summary>
        /// The transition output channel status model.
        /// </summary>
        [BindTarget(SubPath = "status/channels/fade_out", CanBeInline = false)]
        public OutputChannelStatusModel TransitionOutputChannelStatusModel
        {
            get => _transitionOutputChannelStatusModel;
            set => Set(ref _transitionOutputChannelStatusModel, value);
        }

        /// <summary>
        /// Creates a new instance of <see cref="VideoHandlerModel"/>
        /// </summary>
        protected VideoHandlerModel()
        {
            // Subclasses may overwrite this type after the base constructor runs; MvcpHandlerModel
            // sets "mvcp_server".
            Type = "video";
        }

        /// <summary>
        /// Represents a human readable label of the handler
        /// </summary>
        public virtual string Label => Host;

        /// <summary>
        /// The path to the channel
        /// </summary>
        public virtual string ChannelPath => Name;

        /// <inheritdoc />
        public override string ToString()
        {
            return Name + " - " + Host;
        }
    }
}
