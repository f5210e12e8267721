/*
 * Loads thumbnails for playlist entries as image sources. It offers a quick attempt from the entry
 * itself, and an asynchronous load that can be forced and cancelled. Two providers can be plugged
 * in, and a flag disables fetching from the Atom thumbnail URI.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Utilities.General;

namespace Selroto.Mse.Playlist
{
    interface IThumbnailLoader
    {
        Selroto.Utilities.General.IBitmapProvider VizThumbnailProvider { get; set; }
        Selroto.Mse.Playlist.IPlaylistEntryThumbnailProvider ThumbnailProvider { get; set; }
        bool DisableFetchingFromAtomThumbnailUri { get; set; }
        System.Windows.Media.ImageSource TryGetThumbnailFromEntry(PlaylistEntry entry);
        System.Threading.Tasks.Task<System.Windows.Media.ImageSource> LoadThumbnailForEntry(PlaylistEntry entry, bool forceLoading);
        void Cancel();
    }
}
