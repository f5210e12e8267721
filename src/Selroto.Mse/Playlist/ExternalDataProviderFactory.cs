/*
 * Gives a plain ExternalDataProvider to entries that have a parent, and null to root entries.
 */
namespace Selroto.Mse.Playlist
{
	public class ExternalDataProviderFactory : IExternalDataProviderFactory
	{
		public ExternalDataProvider CreateExternalDataProvider(PlaylistEntry entry)
		{
            return ( entry.Parent != null )
                ? new ExternalDataProvider(entry)
                : null;
		}
	}
}
