/*
 * A minimal playlist entry with no bound data of its own: Init only records the owning playlist,
 * UnInit does nothing, and SupportsScheduleCommand refuses every command.
 */
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Playlist.Model
{
    public class UnknownEntryModel : PlaylistVdomNodeBase, IPlaylistModelEntry, IDispatcherControlRelay
    {
        public PlaylistModel Playlist { get; private set; }

        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;
        }

        public void UnInit()
        {
        }

        public bool SupportsScheduleCommand(string command)
        {
            return false;
        }
    }
}
