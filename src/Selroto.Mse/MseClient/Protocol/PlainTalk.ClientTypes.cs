/*
 * Declares the parameterless callback type used for IPlainTalk.Callback.
 */
namespace Selroto.Mse.MseClient.Protocol
{
    public delegate void PlainTalkCallback();
}
