/*
 * Declares the playlist drop delegates; one answers whether a drop is allowed, as a nullable bool
 * that may be null, and one performs the drop.
 */
using System.Windows;

using Selroto.Collections;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.Playlist.DragDrop;
using Selroto.Utilities.General;

namespace Selroto.Mse.Playlist
{
    public delegate System.Nullable<bool> PlaylistCanDropCallbackHandler(PlaylistDropEventArgs playlistDropEventArgs);

    public delegate void PlaylistDropActionCallbackHandler(PlaylistDropEventArgs playlistDropEventArgs);
}
