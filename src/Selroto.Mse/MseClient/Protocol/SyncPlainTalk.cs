using System;
using System.Net.Sockets;
using System.Collections.Generic;
using Selroto.Collections;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.Protocol
{
    /// <summary>
    /// Blocking client: every Send writes a request and then reads the socket until the parser
    /// reports a completed reply or the peer closes, so calls run strictly one at a time on the
    /// caller's thread.
    /// </summary>
    public class SyncPlainTalk : NotifyPropertyChangedBase, IPlainTalk
    {
        const int BufferSize = 4096;
        readonly Queue<PlainTalkMessage> messages = new Queue<PlainTalkMessage>();
        readonly PlainTalkParser plainTalkParser = new PlainTalkParser();
        TcpClient client = new TcpClient();
        bool messageCompleted;
        int port = 8594;
        string host;
        byte[] buffer = new byte[BufferSize];

        /// <summary>
        /// Created on first use; no lock, so two threads reading Dispatcher at once may each create
        /// an instance.
        /// </summary>
        SynchronousPortableDispatcher synchronousDispatcher;
        public IPortableDispatcher Dispatcher
        {
            get
            {
                if (synchronousDispatcher == null)
                    synchronousDispatcher = new SynchronousPortableDispatcher();
                return synchronousDispatcher;
            }
        }

        /// <summary>
        /// Are we currently connected to a MSE instance
        /// </summary>
        public bool Connected { get { return client.Connected; } }

        /// <summary>
        /// Indication if the client is active and ready to send
        /// </summary>
        public SocketConnectionState ConnectionState
        {
            get
            {
                return client != null && client.Connected 
                    ? SocketConnectionState.Connected : SocketConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Returns the connected host in [hostname]:[port] format
        /// </summary>
        public string ConnectedHost
        {
            get
            {
                return !Connected ? string.Empty : host + ":" + port;
            }
        }

        /// <summary>
        /// Number of bytes received in the last response from MSE
        /// </summary>
        public int BytesReceived
        {
            get { return plainTalkParser.BytesReceived; }
            set { plainTalkParser.BytesReceived = value; }
        }

        /// <summary>
        /// Messages from MSE
        /// </summary>
        public Queue<PlainTalkMessage> Messages { get { return messages; } }

        /// <summary>
        /// Set callback-method for MSE-event notifications
        /// </summary>
        public PlainTalkCallback Callback { get; set; }

        /// <summary>
        /// Get which protocol we're currently connected with (PepTalk=yes/blank=no)
        /// </summary>
        public string Protocol { get; private set; }

        /// <summary>
        /// Connect in PepTalk in a human readable format
        /// </summary>
        public bool PrettyPrint { get; set; }

        public bool AutoReconnect { get; set; }

        /// <summary>
        /// Connect to MSE
        /// </summary>
        /// <param name="host">Hostname or IP</param>
        /// <param name="port">Port (default: 8594)</param>
        public void Connect(string host, int port)
        {
            // A null or empty host returns without connecting and without raising any property
            // change.
            if (string.IsNullOrEmpty(host)) 
                return;
            // The handshake reply must be routed to HandshakeCallback before the handshake is
            // sent, because Send blocks until that reply completes.
            plainTalkParser.Callback = HandshakeCallback;
            this.host = host;
            this.port = port;
            // A refused or unreachable host is swallowed here; callers must check Connected
            // afterwards.
            client.Close();
            client = new TcpClient();
            plainTalkParser.Clear();
            try { client.Connect(host, port); }
            catch(SocketException) { return; } 
            
            // Client must do handshake to connect in PepTalk
            if(PrettyPrint)
                Send(new PlainTalkMessage("1.handshake", "protocol", "peptalk", "noevents", "pretty"));
            else
                Send(new PlainTalkMessage("1.handshake", "protocol", "peptalk", "noevents"));

            // Swapped only after the handshake reply has been read, so later replies go to the
            // message queue instead of setting Protocol.
            plainTalkParser.Callback = MsgCallback;

            FirePropertyChanged("Connected");
            FirePropertyChanged("ConnectionState");
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            client.Close(); 
        }

        /// <summary>
        /// Send byte-array
        /// </summary>
        /// <param name="byteData">Byte-array (utf8)</param>
        public void Send(byte[] byteData)
        {
            var clientStream = client.GetStream();
            clientStream.Write(byteData, 0, byteData.Length);

            messageCompleted = false;
            while (!messageCompleted)
            {
                // Reads in 4096-byte chunks; one reply may span several reads, and the loop ends
                // when a callback sets messageCompleted.
                var bytesRead = clientStream.Read(buffer, 0, BufferSize);
                // Zero bytes means the peer closed; leaving here stops the loop from spinning,
                // even though no reply completed.
                if (bytesRead == 0)
                    break;
                plainTalkParser.Process(buffer, bytesRead);
            }
        }

        /// <summary>
        /// Send MSE message
        /// </summary>
        /// <param name="msg">PepTalk message</param>
        public void Send(PlainTalkMessage msg)
        {
            Send(msg.ToBytes());
        }

        /// <summary>
        /// Dispose current socket
        /// </summary>
        public void Dispose()
        {
            // close the connection
            client.Client.Close();
            client.Close();
        }

        /// <summary>
        /// Handshake callback
        /// </summary>
        /// <param name="msg">Returned PepTalk message</param>
        private void HandshakeCallback(PlainTalkMessage msg)
        {
            // Any reply mentioning peptalk counts as acceptance; otherwise Protocol becomes empty.
            this.Protocol = msg.Contains("peptalk") ? "peptalk" : string.Empty;
            messageCompleted = true;
        }

        // Processes an incoming message by storing the message and calling
        // the events callback
        private void MsgCallback(PlainTalkMessage msg)
        {
            // Messages with fewer than two fields are dropped without being queued and do not end
            // the wait.
            if (msg.Count < 2) 
                return;
            Messages.Enqueue(msg);
            // Events ("*") and "begin" markers are queued but do not finish the pending Send, so
            // the read loop keeps going until the real reply arrives.
            if (!msg[0].Equals("*") && !msg[1].Equals("begin")) // If not event or "begin" command
            {
                if (Callback != null)
                    Callback();
                messageCompleted = true;
            }
        }

    }
}
