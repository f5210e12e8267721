using System;

namespace Stomp.Client
{

    public interface IStompClient : IDisposable
    {
        /// <summary>
        /// Operations take no frame or headers; Send and the acknowledgement calls carry only what
        /// the client itself supplies.
        /// </summary>
        void Connect();
        void Subscribe(string destination);
        void Unsubscribe(string destination);
        void Disconnect();
        void Send(string body);
        void Begin();
        void Commit();
        void Abort();
        void Ack();
        void Nack();
    }

    /// <summary>
    /// StompConnectionHandler delegate.
    /// </summary>
    /// <param name="isError">Set to true when the connection status represents an error. False otherwise.</param>
    /// <param name="info">The name of the status or error.</param>
    public delegate void StompConnectionHandler(string connID, bool isError, string info);

    /// <summary>
    /// StompEventHandler delegate.
    /// </summary>
    /// <param name="e">StompFrame.</param>
    public delegate void StompEventHandler(string connID, StompFrame e);

}
