/*
 * Gets an entry's thumbnail either directly or through a callback receiving entry and bitmap,
 * optionally forcing the load.
 */
namespace Selroto.Mse.Playlist
{
    public delegate void ThumbnailReturnedDelegate(PlaylistEntry entry, object bitmap);

    public interface IPlaylistEntryThumbnailProvider
    {
        object GetThumbnail(PlaylistEntry entry, bool forceLoading);
        void GetThumbnailAsync(PlaylistEntry entry, ThumbnailReturnedDelegate callback, bool forceLoading);
    }
}
