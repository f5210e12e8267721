using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile.Model
{
    /// <summary>
    /// This event will be dispatched when a profile is renamed
    /// </summary>
    /// <param name="oldName">The old profile name</param>
    /// <param name="newName">The new profile name</param>
    public delegate void ProfileModelRenamedEventHandler(string oldName, string newName);
}
