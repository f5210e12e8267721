/*
 * Enumerates the two focus targets: the playlist and the search box.
 */
namespace Selroto.Mse.Controls.Wpf.Playlist
{
    public enum FocusableControls
    {
        Playlist,
        SearchBox
    }
}
