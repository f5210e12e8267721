using System.Collections.ObjectModel;
using Selroto.Mse.Playlist.Model;



namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// An unknown entry
    /// </summary>
    public class UnknownEntry : PlaylistEntry
    {
        /// <summary>
        /// Creates a new unknown entry
        /// </summary>
        /// <param name="playlist">The playlist</param>
        /// <param name="parent">The parent group</param>
        /// <param name="entry">The data model</param>
        public UnknownEntry(Playlist playlist, PlaylistGroup parent, IPlaylistModelEntry entry) : base(playlist, parent, entry)
        {
        }



        /// <summary>
        /// The unknown value
        /// </summary>
        public override bool IsUnknown => true;

        /// <summary>
        /// If this entry has a channel warning
        /// </summary>
        public override bool ChannelWarning => false;

        /// <summary>
        /// If this entry can have a thumbnail
        /// </summary>
        public override bool CanHaveThumbnail => false;

        /// <summary>
        /// Gets a new empty observable collection
        /// </summary>
        public override ObservableCollection<string> Channels => new ObservableCollection<string>();
    }
}
