
/*
 * Lists three playlist entry actions and declares the handler delegate taking
 * PlaylistEntryActionEventArgs.
 */
namespace Selroto.Mse.Controls.Wpf.Playlist
{
    public enum PlaylistAction
    {
        Opened, Selected, ContextOpened
    }

    public delegate void PlaylistEntryActionEventHandler(object sender, PlaylistEntryActionEventArgs args);
}
