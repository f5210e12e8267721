/*
 * VideoHandler for MVCP server handler models. It creates MvcpChannels during construction,
 * exposes that object's channel list and raises NotifyChannelAdded for each new channel. MsbClips
 * is created lazily on first access from the model's ClipListPath. The event argument class for
 * channel additions is declared here too.
 */
namespace Selroto.Mse.Handler
{
    using System;
    using System.Collections.ObjectModel;

    using Selroto.Mse.Handler.Clip;
    using Selroto.Mse.Handler.Model;
    using Selroto.Mse.MseClient;

    public class MvcpHandler : VideoHandler
    {
        private readonly MvcpChannels mvcpChannels;
        private readonly MvcpHandlerModel handler;
        private readonly MseConnection mse;
        private MsbClips clips;

        internal MvcpHandler(MvcpHandlerModel handler, MseConnection mse)
            : base(handler)
        {
            this.mse = mse;
            this.handler = handler;

            // Created last, after the base constructor has set HandlerModel, which MvcpChannels
            // reads through MvcpHandlerModel.
            this.mvcpChannels = new MvcpChannels(this);
        }

        public event Handlers.NotifyHandlerAddedEvent NotifyChannelAdded;

        public MsbClips MsbClips
        {
            // The first read builds and loads the clip list; later reads return the same object,
            // even if ClipListPath has changed since.
            get { return this.clips ?? (this.clips = new MsbClips(this.mse, this.handler.ClipListPath)); }
        }

        public ObservableCollection<MvcpChannel> Channels { get { return this.mvcpChannels.Channels; } }

        /// <summary>
        /// Yields null when HandlerModel is not an MvcpHandlerModel.
        /// </summary>
        internal MvcpHandlerModel MvcpHandlerModel { get { return this.HandlerModel as MvcpHandlerModel; } }

        public void FireChannelAddedEvent(MvcpChannel addedChannel)
        {
            // Nothing is raised when no one has subscribed.
            if (this.NotifyChannelAdded != null)
            {
                this.NotifyChannelAdded(this, new NotifyHandlerAddedEventArgs(addedChannel));
            }
        }
    }

    public class NotifyHandlerAddedEventArgs : EventArgs
    {
        public NotifyHandlerAddedEventArgs(HandlerBase handler)
        {
            this.Handler = handler;
        }

        public HandlerBase Handler { get; set; }
    }
}
