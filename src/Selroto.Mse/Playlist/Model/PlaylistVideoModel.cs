/*
 * Lets a video model sit directly in a playlist. Init records the owning playlist and UnInit has
 * nothing to release. Its fixed schedule commands, unlike a ref's, include cue_append, pause and
 * stop but not update or clear_read.
 */
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Playlist.Model
{
    public class PlaylistVideoModel : VideoModel, IPlaylistModelEntry
    {
        private readonly string[] supportedScheduleCommands = { "take", "read", "out", "cue", "prepare", "continue", "cue_append", "pause", "cut", "stop" };
        public PlaylistModel Playlist { get; private set; }

        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;
        }

        public void UnInit() { }

        public bool SupportsScheduleCommand(string command)
        {
            return supportedScheduleCommands.Contains(command);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
