/*
 * Lists connection states, adding Refreshing to the socket-level three, and declares the state
 * change handler delegate.
 */
namespace Selroto.Mse.MseClient
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Refreshing
    }

    public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionStateChangedEventArgs e);
}
