/*
 * Builds a PlaylistCommands handler for a PlaylistControllerViewModel target and throws
 * InvalidOperationException for any other target.
 */
using System;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Controls.Wpf.Playlist.Commands
{
	public class CommandFactory : ICommandHandlerFactory
	{
		public object CreateCommandHandler(object target)
		{
			return target is PlaylistControllerViewModel
				? new PlaylistCommands(target as PlaylistControllerViewModel)
				: throw new InvalidOperationException("CommandFactory does not support " + target.GetType());
		}
	}
}
