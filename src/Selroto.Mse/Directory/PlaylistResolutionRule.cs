/*
 * A resolution rule keyed to the playlist collection type name that, when asked to load a
 * directory, builds a playlist directory model over the connection's model.
 */
using Selroto.Mse.MseClient;
using Selroto.Mse.Directory.Model;

namespace Selroto.Mse.Directory
{
    /// <summary>
    /// Resolves to a playlist
    /// </summary>
    public sealed class PlaylistResolutionRule : CompositeEntityResolutionRule
    {
        public PlaylistResolutionRule()
            : base(PlaylistDirectoryItemModel.PlaylistCollectionTypeName)
        {
        }

        protected override IDirectoryModel LoadDirectoryCore(MseConnection mseConnection)
        {
            return new PlaylistDirectoryModel(mseConnection.MseConnectionModel);
        }
    }
}
