/*
 * Event data pairing a playlist action with the single entry and the set of entries it applies to;
 * all three are set once here and only readable afterwards.
 */
using System;
using System.Collections.Generic;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
    public class PlaylistEntryActionEventArgs : EventArgs
    {
        #region constructors

        public PlaylistEntryActionEventArgs(
            PlaylistEntry entry, IEnumerable<PlaylistEntry> entries, PlaylistAction action)
        {
            // Stores the arguments as passed, without null checks; SelectedEntries keeps the
            // caller's sequence rather than a snapshot of it.
            SelectedEntry   = entry;
            SelectedEntries = entries;
            Action          = action;
        }

        #endregion //constructors

        #region properties

        public PlaylistAction Action { get; private set; }    
        public IEnumerable<PlaylistEntry> SelectedEntries { get; private set; }
        public PlaylistEntry SelectedEntry { get; private set; }

        #endregion //properties
    }
}
