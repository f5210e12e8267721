/*
 * Keeps a list of MvcpChannel wrappers in step with the owner's MvcpHandlerModel.Channels. The
 * constructor subscribes first and then wraps the channels already present, and later add, remove
 * and reset changes are applied as they arrive. Each added channel is announced through the
 * handler's FireChannelAddedEvent, and each removed channel fires its own removal event before it
 * leaves the list.
 */
namespace Selroto.Mse.Handler
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    using Selroto.Mse.Handler.Model;

    public class MvcpChannels
    {
        private readonly MvcpHandler handler;
        private readonly ObservableCollection<MvcpChannel> channels = new ObservableCollection<MvcpChannel>();

        public MvcpChannels(MvcpHandler owner)
        {
            // Assigned first because AddChannel reads Handler.
            this.handler = owner;
            handler.MvcpHandlerModel.Channels.CollectionChanged += this.ChannelsCollectionChanged;

            // MvcpHandler builds this object inside its constructor, so NotifyChannelAdded has no
            // subscribers yet and the channels added here are not announced to anyone.
            foreach (MvcpChannelModel channelModel in owner.MvcpHandlerModel.Channels)
            {
                this.AddChannel(channelModel);
            }
        }

        public MvcpHandler Handler { get { return this.handler; } }

        public ObservableCollection<MvcpChannel> Channels { get { return this.channels; } }

        private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object newItem in e.NewItems)
                    {
                        // A direct cast, so an item that is not an MvcpChannelModel throws
                        // InvalidCastException.
                        this.AddChannel((MvcpChannelModel)newItem);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in e.OldItems)
                    {
                        this.RemoveChannel((MvcpChannelModel)oldItem);
                    }

                    break;

                // A Reset clears the wrappers without firing removal events for them.
                case NotifyCollectionChangedAction.Reset:
                    this.channels.Clear();

                    break;

                // Move and Replace actions throw ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(
                        "e", "There is no case for: " + e.Action);
            }
        }

        private void RemoveChannel(MvcpChannelModel channel)
        {
            foreach (MvcpChannel mvcpChannel in this.channels)
            {
                if (mvcpChannel.Channel.Equals(channel))
                {
                    // The removal event fires while the channel is still in the list. The break
                    // after Remove stops enumerating the modified collection.
                    mvcpChannel.FireHandlerRemovedEvent();
                    this.channels.Remove(mvcpChannel);
                    break;
                }
            }
        }

        private void AddChannel(MvcpChannelModel channel)
        {
            // The handler model, not the MvcpHandler, is passed as owner, and the event fires only
            // after the channel is in the list.
            var channelToAdd = new MvcpChannel(this.Handler.MvcpHandlerModel, channel);
            this.channels.Add(channelToAdd);
            this.Handler.FireChannelAddedEvent(channelToAdd);
        }
    }
}
