using System.Net.Sockets;
using System.Threading.Tasks;

namespace Selroto.Threading.Tasks
{
    /// <summary>
    /// Task-based forms of TcpListener's Begin/End methods.
    /// </summary>
    public static class TcpListenerExtensions
    {
        /// <summary>
        /// Accepts the next pending client; the task faults when the listener is stopped.
        /// </summary>
        public static Task<TcpClient> AcceptTcpClientTask(this TcpListener listener)
        {
            return Task<TcpClient>.Factory.FromAsync(listener.BeginAcceptTcpClient, listener.EndAcceptTcpClient, null);
        }
    }
}
