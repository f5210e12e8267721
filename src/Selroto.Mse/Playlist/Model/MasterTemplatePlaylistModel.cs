/*
 * Exposes a playlist's entries from its invisible root, with bound children built by
 * MasterTemplatePlaylistEntryFactory.
 */
using System.Collections.ObjectModel;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Playlist.Model
{
    internal class MasterTemplatePlaylistModel : PlaylistModel
    {
        public MasterTemplatePlaylistModel(MseConnectionModel mse, string playlistPath) : base(mse, playlistPath)
        {
        }

        [BindChildren(ElementFactory = typeof(MasterTemplatePlaylistEntryFactory))]

        public override ObservableCollection<IPlaylistModelEntry> Elements
        {
            // Returns the root's own collection instance, so changes made through either reference
            // appear in both.
            get { return InvisibleRoot.Elements; }
        }
    }
}
