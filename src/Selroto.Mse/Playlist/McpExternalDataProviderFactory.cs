/*
 * Gives the custom-attribute provider to entries that have a parent and null to root entries,
 * using the same rule as the base factory.
 */
namespace Selroto.Mse.Playlist
{
    public class McpExternalDataProviderFactory : IExternalDataProviderFactory
    {
        public ExternalDataProvider CreateExternalDataProvider(PlaylistEntry entry)
        {
            return (entry.Parent != null)
                ? new McpExternalDataProvider(entry)
                : null;
        }
    }
}
