/*
 * Declares the message callback that SendCommand on the connection model receives.
 */
namespace Selroto.Mse.MseClient.Protocol
{
    public delegate void PlainTalkEventCallback(PlainTalkMessage message);
}
