/*
 * Lists the three socket states reported by IPlainTalk; Disconnected is the default.
 */
namespace Selroto.Mse.MseClient.Protocol
{
    public enum SocketConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
