using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlParser;

namespace Selroto.Mse.Handler.Model
{
    public class MvcpHandlerModel : VideoHandlerModel
    {
        /// <summary>
        /// Channels use this value as their port before any binding sets one.
        /// </summary>
        internal const string DEFAULT_PORT = "5250";
        private readonly ObservableCollection<MvcpChannelModel> _channels = new ObservableCollection<MvcpChannelModel>();

        public MvcpHandlerModel()
        {
            Type = "mvcp_server";
            Port = DEFAULT_PORT;
            // The subscription is made in the constructor, so channels bound while loading already
            // get HandlerName and Host.
            _channels.CollectionChanged += ChannelsCollectionChanged;
        }

        private string _clipListPath = string.Empty;

        /// <summary>
        /// Param clip_list_path
        /// Path where MSE will search for MVCP clips.
        /// </summary>
        [BindText(SubPath = "cliplist_path")]
        public string ClipListPath { get => _clipListPath; set=>Set(ref _clipListPath, value); }

        /// <summary>
        /// Channels connected to this MVCP server.
        /// </summary>
        [BindChildren(SubPath = "channels", ElementFactory = typeof(IsMvcpChannel))]
        public ObservableCollection<MvcpChannelModel> Channels => _channels;

        /// <inheritdoc />
        public override string ToString()
        {
            return Name + " - " + Host + ":" + Port;
        }

        public override bool Equals(object obj)
        {
            // Two handlers are equal when their Name values match. GetHashCode still uses the base
            // hash, so equal handlers need not hash alike.
            return obj is MvcpHandlerModel model && model.Name == Name;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The MVCP server skips the connection check that the base class would schedule.
        /// </summary>
        public override void RefreshStatus()
        {
            // Empty because all communication status etc. are all derived from the MVCP handler.
        }

        protected override void OnCompletelyLoaded()
        {
            // After loading, every channel takes the server host, overwriting any host it had. The
            // Add handler only fills in empty hosts.
            base.OnCompletelyLoaded();
            // Hostname and port is shared in between all connections handled by the same server. This means that this hostname and port is inherited:
            foreach (MvcpChannelModel childChannel in _channels)
            {
                childChannel.Host = Host;
            }
        }

        /// <summary>
        /// Adds a host to each channel if it is not set
        /// </summary>
        private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the item at NewStartingIndex is handled. On a batch add, any later
                    // items would get no HandlerName or Host.
                    MvcpChannelModel newChannel = _channels[e.NewStartingIndex];
                    // The name is copied at the moment of adding. A later rename of the handler
                    // does not reach channels that are already present.
                    newChannel.HandlerName = Name;
                    // Hostname and port is shared in betweeen all connections handled by the same server. This means that this hostname and port is inherited:
                    if (string.IsNullOrEmpty(newChannel.Host))
                    {
                        newChannel.Host = Host;
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks if an xml node is a MVCP channel
        /// </summary>
        private class IsMvcpChannel : IBindPredicate<VdomParser>
        {
            public bool SatisfiesPredicate(VdomParser xmlParser)
            {
                return xmlParser.NodeTag.Equals("entry") && xmlParser.GetAttributeValue("type") == "video";
            }
        }
    }
}
