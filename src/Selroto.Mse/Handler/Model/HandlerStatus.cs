/*
 * Lists handler states; Uninitialized is first, so it is the value an unset HandlerStatus holds.
 */
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Transformers;
using Selroto.Mse.Profile.Model;

namespace Selroto.Mse.Handler.Model
{
    public enum HandlerStatus
    {
        Uninitialized,
        Good,
        Error,
        Fail,
        Caching,
        Connecting
    }
}
