/*
 * Keeps the ChannelInfo objects of one playlist entry current by listening to the entry's
 * enabled-channel dictionary, its per-channel runs dictionary (elements only) and its
 * cursor-change event. The handlers forward each change as a property notification on the matching
 * ChannelInfo. The constructor first makes sure the dictionaries exist, so the subscriptions
 * always have a target.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Selroto.Collections;
using Selroto.Mse.Playlist.Model;

namespace Selroto.Mse.Playlist
{
    class ChannelInfoController
    {
        IPlaylistModelEntry entry;

        public ChannelInfoController(IPlaylistModelEntry entry)
        {
            this.entry = entry;
            // The map is built with CreateChannelInfo as its factory, so every ChannelInfo it
            // yields wraps this controller's entry.
            ChannelInfoMap = new LazyDictionary<string, ChannelInfo>(CreateChannelInfo);

            if (entry.EnabledChannels == null)
                entry.EnabledChannels = new ObservableDictionary<string, bool>();

            if (entry is ElementModel)
            {
                var e = entry as ElementModel;
                if (e.RunsPerChannel == null)
                    e.RunsPerChannel = new ObservableDictionary<string, int>();
                e.RunsPerChannel.CollectionChanged += RunsPerChannel_CollectionChanged;
            }
            entry.EnabledChannels.CollectionChanged += EnabledChannels_CollectionChanged;
            entry.ChannelCursorChanged += Entry_ChannelCursorChanged;
        }

        public IDictionary<string, ChannelInfo> ChannelInfoMap { get; private set; }

        private ChannelInfo CreateChannelInfo(string channel)
        {
            return new ChannelInfo(entry, channel);
        }

        /// <summary>
        /// Yields every removed key, then the added keys not already yielded, so that each channel
        /// is notified once per change. For example, replacing "A:true" with "A:false" yields "A"
        /// only once. Items are cast to KeyValuePair&lt;string, TValue&gt;, so TValue must match
        /// the dictionary's value type.
        /// </summary>
        private IEnumerable<string> EnumerateChannelNames<TValue>(NotifyCollectionChangedEventArgs e)
        {
            var oldKeys = new HashSet<string>();
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    var kv = (KeyValuePair<string, TValue>)oldItem;
                    yield return kv.Key;
                    oldKeys.Add(kv.Key);
                }
            }

            if (e.NewItems != null)
            {
                foreach (KeyValuePair<string, TValue> kv in e.NewItems)
                {
                    if (!oldKeys.Contains(kv.Key))
                        yield return kv.Key;
                }
            }
        }

        private void EnabledChannels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var channelName in EnumerateChannelNames<bool>(e))
            {
                // Only channels the map reports as present are notified.
                if (ChannelInfoMap.ContainsKey(channelName))
                    ChannelInfoMap[channelName].IsEnabledChanged();
            }
        }

        private void RunsPerChannel_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var channelName in EnumerateChannelNames<int>(e))
            {
                if (ChannelInfoMap.ContainsKey(channelName))
                    ChannelInfoMap[channelName].RunsChanged();
            }
        }

        private void Entry_ChannelCursorChanged(string channelName)
        {
            if (ChannelInfoMap.ContainsKey(channelName))
                ChannelInfoMap[channelName].HasCursorChanged();
        }
    }
}
