/*
 * One channel of an MVCP handler, shown as a VideoHandler built on the channel's own model. The
 * owning handler model supplies the status, host and port, and the channel path serves as both
 * Name and ToString.
 */
namespace Selroto.Mse.Handler
{
    using Selroto.Mse.Handler.Model;

    public class MvcpChannel : VideoHandler
    {
        internal MvcpChannel(MvcpHandlerModel owner, MvcpChannelModel channel)
            : base(channel)
        {
            this.Owner = owner;
            this.Channel = channel;
        }

        public override string Name
        {
            get { return this.Channel.ChannelPath; }
        }

        public HandlerStatus Status
        {
            // Comes from the owner, so all channels of one MVCP handler report the same status.
            get { return this.Owner.Status; }
        }

        public string Description
        {
            get { return this.Channel.Description; }
        }

        public string FullDescription
        {
            // Example: Host "srv", Port "9000" and Description "Main" give "srv:9000 - Main".
            get { return string.Format("{0}:{1} - {2}", this.Owner.Host, this.Owner.Port, this.Description); }
        }

        internal MvcpChannelModel Channel { get; private set; }

        internal MvcpHandlerModel Owner { get; private set; }

        public override string ToString()
        {
            return this.Channel.ChannelPath;
        }
    }
}
