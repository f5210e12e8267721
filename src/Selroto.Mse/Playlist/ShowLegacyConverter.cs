using System;

namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// Upgrades older shows so that it can update itself and all it's entries when the file/show itself is fully loaded.
    /// </summary>
    public class ShowLegacyConverter
    {
        /// <summary>
        /// Invokes immediate upgrade of the specified <paramref name="showPlaylist"/> and its entries, when the show is loaded, or waits for the asynchronous load to finish.
        /// </summary>
        public void UpgradeEntriesWhenComplete(Playlist showPlaylist)
        {
            if (showPlaylist == null)
                throw new ArgumentNullException("showPlaylist", "Cannot convert a legacy show without a valid Playlist instance.");
                
            if (showPlaylist.IsComplete)
            {
                UpgradeEntries(showPlaylist);
            }
            else
            {
                // Postpone upgrade until the show is complete
                showPlaylist.PropertyChanged += ShowPlaylistPropertyChanged;
            }
        }

        private static void ShowPlaylistPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only reacts to IsComplete. The value is not checked, so the upgrade runs on the
            // first IsComplete notification even if the show is not yet complete.
            if (!e.PropertyName.Equals("IsComplete"))
                return;

            var show = (Playlist)sender;
            show.PropertyChanged -= ShowPlaylistPropertyChanged;
            UpgradeEntries(show);
        }

        private static void UpgradeEntries(Playlist playlist)
        {
            Playlist.EntryAction(playlist.InvisibleRoot, UpgradeElement);
        }

        private static void UpgradeElement(PlaylistEntry entry)
        {
            var item = entry as PlaylistElement;
            // Groups and other non-element entries are skipped.
            if (item == null)
                return;

            var model = item.GetElementModel();
            // Only fills an empty element channel and never overwrites one already set, so running
            // it again changes nothing.
            if(!String.IsNullOrEmpty(model.ProgramChannel) && String.IsNullOrEmpty(model.ElementChannel))
                model.ElementChannel = model.ProgramChannel;
        }
    }
}
