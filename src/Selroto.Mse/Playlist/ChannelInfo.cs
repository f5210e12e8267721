/*
 * Exposes one playlist entry's per-channel state as bindable properties: whether the channel is
 * enabled, where the channel's ticker cursors sit relative to the entry, and how many runs an
 * element has on that channel. Reads and writes go straight to the entry's dictionaries and the
 * playlist's cursor maps, with nothing cached. Each property raises its change notification when
 * its setter runs. It also raises one when the internal notifiers are called from outside, which
 * is how changes made elsewhere reach bound views.
 */
using System;
using Selroto.Collections;
using Selroto.Mse.Playlist.Model;

namespace Selroto.Mse.Playlist
{
    public class ChannelInfo : NotifyPropertyChangedBase
    {
        IPlaylistModelEntry entry;
        string channel;

        public ChannelInfo(IPlaylistModelEntry entry, string channel)
        {
            this.entry = entry;
            this.channel = channel;
        }

        public bool IsEnabled
        {
            get
            {
                // A group marked as a section subgroup reports enabled on every channel, whatever
                // its dictionary holds. Any other entry is disabled when the channel has no key,
                // so a missing channel reads as false.
                if((entry is PlaylistGroupModel)
                    && (entry as PlaylistGroupModel).IsSectionSubGroup)
                    return true;
                else
                    return (entry.EnabledChannels.ContainsKey( channel ) && entry.EnabledChannels[ channel ]);
            }
            set
            {
                entry.EnabledChannels[ channel ] = value;
                IsEnabledChanged();
            }
        }

        public CursorValue Cursor
        {
            get
            {
                var cur = string.Empty;
                var next = string.Empty;
                var p = entry.Playlist;
                // Cursor maps hold element ids, so the full path is rebuilt as playlist path +
                // "/elements/" + id to compare it with entry paths.
                if ((p != null) && (p.TickerCursors != null) && p.TickerCursors.ContainsKey(channel))
                {
                    cur = p.Path + "/elements/" + p.TickerCursors[channel];
                }
                if ((p != null) && (p.TickerSetAsNextCursors != null) && p.TickerSetAsNextCursors.ContainsKey(channel))
                {
                    next = p.Path + "/elements/" + p.TickerSetAsNextCursors[channel];
                }
                // Current is tested before Next, so an entry that is both reports Current.
                if (cur == entry.Path)
                    return CursorValue.Current;
                else if (next == entry.Path)
                    return CursorValue.Next;
                else if ((cur + "/").StartsWith(entry.Path + "/"))
                    return CursorValue.Parent;
                else
                    return CursorValue.None;
            }
        }

        public int? Runs
        {
            get
            {
                // Non-elements have no runs and give null. An element with no entry for the
                // channel gives 0.
                if (entry is ElementModel)
                {
                    var elementModel = entry as ElementModel;
                    if (elementModel.RunsPerChannel.ContainsKey(channel))
                        return elementModel.RunsPerChannel[channel];
                    else
                        return 0;
                }
                else
                    return null;
            }
            set
            {
                if (entry is ElementModel)
                {
                    (entry as ElementModel).RunsPerChannel[channel] = value ?? 0;
                    RunsChanged();
                }
                else
                    throw new InvalidOperationException("Attempt to set 'Runs' for a playlist entry that is not an element");
            }
        }

        internal void HasCursorChanged()
        {
            FirePropertyChanged("Cursor");
        }

        internal void IsEnabledChanged()
        {
            FirePropertyChanged("IsEnabled");
        }

        internal void RunsChanged()
        {
            FirePropertyChanged("Runs");
        }
    }
}
