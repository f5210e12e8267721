/*
 * Creates a command handler for a target, both typed as plain object.
 */
namespace Selroto.Mse.Playlist
{
    public interface ICommandHandlerFactory
    {
        object CreateCommandHandler(object target);
    }
}
