/*
 * Defines the socket client underneath the connection. It connects to a host and port, sends raw
 * bytes or a message, and exposes received messages as a queue, together with a byte counter, a
 * dispatcher, a callback, and flags for reconnecting and pretty printing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;

using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.Protocol
{
    public interface IPlainTalk : INotifyPropertyChanged, System.IDisposable
    {
        IPortableDispatcher Dispatcher { get; }
        Queue<PlainTalkMessage> Messages { get; }
        PlainTalkCallback Callback { get; set; }
        int BytesReceived { get; set; }
        string Protocol { get; }
        SocketConnectionState ConnectionState { get; }
        string ConnectedHost { get; }
        bool AutoReconnect { get; set; }
        bool PrettyPrint { get; set; }
        
        void Connect(string hostname, int port);
        void Disconnect();
        void Send(byte[] data);
        void Send(PlainTalkMessage msg);
    }
}
