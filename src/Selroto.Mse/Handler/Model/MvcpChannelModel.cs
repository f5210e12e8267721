using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Handler.Model
{
    public class MvcpChannelModel: VideoHandlerModel
    {
        private string _description;

        /// <summary>
        /// Creates a new instance of <see cref="MvcpChannelModel"/>
        /// </summary>
        public MvcpChannelModel()
        {
            // Channels start with the server's default MVCP port.
            Port = MvcpHandlerModel.DEFAULT_PORT;
        }

        public string HandlerName { get; set; }

        /// <summary>
        /// Example: handler "mvcp1" with channel "A" gives "mvcp1/channels/A".
        /// </summary>
        public override string ChannelPath => $"{HandlerName}/channels/{Name}";

        [BindText(SubPath = "description")]
        public string Description
        {
            get => _description;
            set => Set(ref _description, value);
        }

        /// <summary>
        /// Path to the channel in the handler list
        /// </summary>
        [BindPath]
        public string Path { get; private set; }

        /// <summary>
        /// Provides a human friendly label for the handler
        /// </summary>
        public override string Label => $"{Host}({Name}) - {Description}";

        /// <inheritdoc />
        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// The channel has no status check of its own, so neither the base connection check nor any
        /// other request is sent.
        /// </summary>
        public override void RefreshStatus()
        {
          // Empty because all communication status etc. are all derived from the MVCP handler.
        }
    }
}
