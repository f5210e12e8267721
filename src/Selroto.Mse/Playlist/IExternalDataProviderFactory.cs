namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// If you need to be notified whenever someone requests the data in the playlist, subscribe to this factory.
    /// </summary>
    public interface IExternalDataProviderFactory
    {
        /// <summary>
        /// Called once per entry whose data is requested.
        /// </summary>
        ExternalDataProvider CreateExternalDataProvider(PlaylistEntry entry);
    }
}
