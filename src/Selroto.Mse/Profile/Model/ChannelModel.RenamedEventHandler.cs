using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile.Model
{
    /// <summary>
    /// This event will be dispatched when a channel is renamed
    /// </summary>
    /// <param name="oldName">The old channel name</param>
    /// <param name="newName">The new channel name</param>
    public delegate void ChannelModelRenamedEventHandler(string oldName, string newName);
}
