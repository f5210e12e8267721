using System;
using System.Collections.Generic;
using System.Threading;
using Selroto.Collections;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using System.Net.Sockets;
using System.Net;
using Selroto.Utilities;

namespace Selroto.Mse.MseClient.Protocol
{
    /// <summary>
    /// TCP client for the plaintalk protocol. Socket completions are marshalled onto the dispatcher
    /// thread, a handshake must succeed before messages are delivered, and a one-second timer
    /// retries failed connects.
    /// </summary>
    public class PlainTalk : NotifyPropertyChangedBase, IPlainTalk, IDisposable
    {
        private delegate void VoidDelegate();
        private const int BufferSize = 8192;
        private readonly IPortableDispatcher mainThreadDispatcher;
        private string host;

        private TcpClient client;

        private bool handShaken;
        private bool disposed;
        private readonly PlainTalkParser messageParser = new PlainTalkParser();
        private readonly Queue<PlainTalkMessage> messages = new Queue<PlainTalkMessage>();
        private SocketConnectionState connectionState;
        private bool receiving;
        private Timer timer;
        /// <summary>
        /// This is the default port; Connect overwrites it.
        /// </summary>
        int port = 8594;
        private byte[] buffer = new byte[BufferSize];
        public event EventHandler ConnectionFailed;

        /// <summary>
        /// Expected to be set from main thread, will be used from main thread to disptach to mse thread.
        /// </summary>
        /// <param name="disp"></param>
        public PlainTalk(IPortableDispatcher disp)
        {
            mainThreadDispatcher = disp;
            messageParser.Callback = MsgCallback;

            AutoReconnect = true;
        }

        public IPortableDispatcher Dispatcher
        {
            get
            {
                return mainThreadDispatcher;
            }
        }

        /// <summary>
        /// Read Only
        /// Used by Ui for notification of connection issues.
        /// </summary>
        public SocketConnectionState ConnectionState
        {
            get
            {
                return connectionState;
            }
            private set
            {
                Set(ref connectionState, value, "ConnectionState");
            }
        }
        public bool AutoReconnect { get; set; }

        public string ConnectedHost
        {
            get
            {
                if (this.ConnectionState != SocketConnectionState.Connected)
                {
                    return String.Empty;
                }
                return host + ":" + port;
            }
        }

        public Queue<PlainTalkMessage> Messages
        {
            get
            {
                return messages;
            }
        }

        public PlainTalkCallback Callback { get; set; }

        /// <summary>
        /// Read Only
        /// </summary>
        public string Protocol { get; private set; }

        public bool PrettyPrint { get; set; }

        public int BytesReceived
        {
            get
            {
                return messageParser.BytesReceived;
            }
            set
            {
                messageParser.BytesReceived = value;
            }
        }

        /// <summary>
        /// Thread safe, shall set client to null before returning. Shall notify user of state change.
        /// </summary>
        public void Disconnect()
        {
            // Calling Disconnect with no client is a no-op and does not raise a state change.
            if (client == null)
            {
                return;
            }
            // The retry timer is stopped first, otherwise it would reconnect right after this
            // disconnect.
            StopTimer();
            if (client.Connected)
            {
                client.GetStream().Close();
            }
            client.Close();
            client = null;
            this.ConnectionState = SocketConnectionState.Disconnected;
        }

        /// <summary>
        /// Thread safe, shall set client.
        /// Shall notify user of state change. Shall return immediatley.
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="port"></param>
        public void Connect(string hostname, int port)
        {
            host = hostname;
            this.port = port;
            // A live client with no retry timer means a connection is already made or in progress,
            // so the call is ignored. Host and port are still updated first.
            if (client != null && timer == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(host))
            {
                AppLog.Error("Need a valid hostname in order to connect.");
                return;
            }
            IPAddress address;
            try
            {
                address = host.ToIpAddress();
            }
            catch (Exception)
            {
                AppLog.Error(string.Format("Unable to get ip address for host: {0}", host));
                return;
            }

            // A retry replaces the client of the failed or pending attempt, which is closed first.
            if (client != null)
            {
                client.Close();
            }
            // Linger is turned off so that Close does not wait for unsent data.
            client = new TcpClient(address.AddressFamily)
            {
                LingerState = new LingerOption(false, 0)
            };

            // Parser and handshake state are reset so that a partial message or handshake from the
            // previous socket cannot leak into the new one.
            messageParser.Clear();
            handShaken = false;
            receiving = false;
            this.ConnectionState = SocketConnectionState.Connecting;
            try
            {
                client.BeginConnect(address, port, ConnectCallback_OT, client);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException se)
            {
                AppLog.Error(string.Format("Connection to Viz Media Sequencer Engine™ at \"{0}:{1}\" failed ({2}).", host, port, se.Message));
                // Fire event
                if (ConnectionFailed != null)
                {
                    ConnectionFailed(this, null);
                }
                // With AutoReconnect on, the retry timer calls Connect again a second later, as
                // after a failed BeginConnect, so a connect that keeps failing here neither
                // recurses nor floods the dispatcher.
                if (AutoReconnect && !disposed)
                {
                    StartRetryTimer();
                }
                else
                {
                    LostConnection();
                }
            }
            catch (Exception e)
            {
                UnexpectedException("Connect", e);
            }
        }

        /// <summary>
        /// Thread safe - can be called from user/ui thread.
        /// </summary>
        /// <param name="byteData"></param>
        public void Send(byte[] byteData)
        {
            if (client == null || !client.Connected)
            {
                AppLog.Error("Attempt to send data while not connected?");
                return;
            }
            try
            {
                var clientStream = client.GetStream();

                if (clientStream.CanWrite)
                {
                    clientStream.BeginWrite(byteData, 0, byteData.Length, SendCallback_OT, clientStream);
                    // Reading begins with the first send if it is not already running;
                    // BeginReceive returns early when receiving is already set.
                    BeginReceive();
                }
                else
                {
                    AppLog.Error("Could not write to network stream.");
                    LostConnection();
                }
            }
            catch (System.IO.IOException ioe)
            {
                AppLog.Error("IOException in Send: " + ioe.Message);
                LostConnection();
            }
            catch (InvalidOperationException ioe)
            {
                AppLog.Error("InvalidOperationException in Send: " + ioe.Message);
                LostConnection();
            }
        }

        void IDisposable.Dispose()
        {
            disposed = true;
            receiving = false;
            if (client != null)
            {
                client.Close();
                client = null;
            }
            StopTimer();
        }

        public void Send(PlainTalkMessage msg)
        {
            Send(msg.ToBytes());
        }

        private void MsgCallback(PlainTalkMessage msg)
        {
            if (disposed) return;

            if (!handShaken)
            {
                // Until the handshake reply names peptalk, every incoming message is dropped.
                if (msg[0].StartsWith("plaintalk.handshake") && msg.Contains("peptalk"))
                {
                    Protocol = "peptalk";
                    handShaken = true;
                    mainThreadDispatcher.BeginInvoke(new VoidDelegate(HandshakeCallback), null);
                }
            }
            else
            {
                // save msgs to queue here - need to wrap msg processing on main thread
                lock (Messages)
                {
                    Messages.Enqueue(msg);
                }

                // This throws if Callback is unset once messages start arriving after the
                // handshake.
                mainThreadDispatcher.BeginInvoke(new PlainTalkCallback(Callback.Invoke));
            }
        }

        private void HandshakeCallback()
        {
            if (disposed)
            {
                return;
            }
            this.ConnectionState = SocketConnectionState.Connected;
        }

        private void Handshake()
        {
            handShaken = false;
            if (PrettyPrint)
            {
                Send(new PlainTalkMessage("plaintalk.handshake", "protocol", "peptalk", "pretty"));
            }
            else
            {
                Send(new PlainTalkMessage("plaintalk.handshake", "protocol", "peptalk"));
            }
        }

        private void ConnectCallback_OT(IAsyncResult ar)
        {
            // The _OT methods run on the I/O thread and only forward the completion to the
            // dispatcher, so all state changes happen there.
            mainThreadDispatcher.BeginInvoke((Action<IAsyncResult>)ConnectCallback, ar);
        }

        // === Socket and Async methods ===

        /// <summary>
        /// Since we don't change thread here we should not need to the dispatcher
        /// </summary>
        /// <param name="ar"></param>
        private void ConnectCallback(IAsyncResult ar)
        {
            // A disconnect that happened while the connect was pending makes this completion
            // stale.
            if (client == null)
            {
                return;
            }
            AppLog.Info("ConnectCallback. Checking if we're connected.");
            try
            {
                // Retrieve the socket from the state object.
                var connectingClient = (TcpClient)ar.AsyncState;

                if (connectingClient == null || connectingClient.Client == null)
                {
                    return;
                }

                // Complete the connection.
                connectingClient.EndConnect(ar);
                StopTimer();

                // We are connected (Channel.Connected is false until handshake is complete)
                AppLog.Info(string.Format("Connected to Viz Media Sequencer Engine™ at: {0}", client.Client.RemoteEndPoint));

                BeginReceive();

                // The handshake is sent only when a read is actually pending, so its reply cannot
                // arrive unread.
                if (receiving)
                {
                    // Send handshake from seq thread
                    mainThreadDispatcher.BeginInvoke((Action)Handshake);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException se)
            {
                AppLog.Info(string.Format("Connection to Viz Media Sequencer Engine™ failed: {0}. Retrying...", se.Message));
                // Fire event
                if (ConnectionFailed != null)
                {
                    ConnectionFailed(this, null);
                }

                // Only one retry timer is created; it calls Connect every second until StopTimer
                // runs after a successful EndConnect.
                if (timer == null && client != null)
                {
                    StartRetryTimer();
                }
                else if (disposed)
                {
                    StopTimer();
                }
            }
            catch (Exception e)
            {
                UnexpectedException("ConnectCallback", e);
            }
        }

        /// <summary>
        /// The timer ticks on a pool thread, so each retry is queued on the dispatcher. A tick
        /// queued before StopTimer ran is dropped there, so Disconnect and Dispose stay final.
        /// </summary>
        private void StartRetryTimer()
        {
            if (timer == null)
            {
                timer = new Timer(source => mainThreadDispatcher.BeginInvoke((Action)(() =>
                {
                    if (timer != null)
                    {
                        Connect(host, port);
                    }
                })), this, 1000, 1000);
            }
        }

        private void StopTimer()
        {
            if (timer != null)
            {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                timer.Dispose();
                timer = null;
            }
        }

        private void BeginReceiveFrom(NetworkStream stream)
        {
            try
            {
                if (stream.CanRead)
                {
                    // The shared buffer is safe only because at most one read is outstanding;
                    // receiving guards against starting a second one.
                    stream.BeginRead(buffer, 0, BufferSize, ReceiveCallback_OT, stream);
                    receiving = true;
                }
                else
                {
                    AppLog.Error("Could not read from network stream.");
                    LostConnection();
                }
            }
            catch (System.IO.IOException ioe)
            {
                AppLog.Error(string.Format("IOException: receiving data from Viz Media Sequencer Engine™ failed ({0})", ioe.Message));
                LostConnection();
            }
        }

        private void BeginReceive()
        {
            try
            {
                if (receiving || client == null || !client.Connected)
                {
                    return;
                }

                BeginReceiveFrom(client.GetStream());
            }
            catch (InvalidOperationException ioe)
            {
                // Seems to trigger if we delete the command server while connected.
                AppLog.Warning("InvalidOperationException in BeginReceive: " + ioe.Message);
            }
            catch (Exception e)
            {
                UnexpectedException("BeginReceive", e);
            }
        }

        private void UnexpectedException(string functionName, Exception e)
        {
            AppLog.Error("Caught an unexpected exception in "+functionName+": " + e.Message);
            AppLog.Exception(e);
            LostConnection();
        }

        private void ReceiveCallback_OT(IAsyncResult ar)
        {
            mainThreadDispatcher.BeginInvoke((Action<IAsyncResult>)ReceiveCallback, ar);
        }

        /// <summary>
        /// Since the processing done here is sync, and quite resource heavy, we choose not to do this on the main thread. However no state should be changed on
        /// a none main thread. Work in progress is sent to main thread, so that main thread can 'syncronize' data insert/delete.
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            if (disposed) return;

            try
            {
                if (client == null)
                {
                    return;
                }

                var state = ar.AsyncState as NetworkStream;
                int size = state.EndRead(ar);

                if (size > 0)
                {
                    // The parser copies what it needs, so the buffer can be reused right away by
                    // the next read.
                    messageParser.Process(buffer, size);
                    BeginReceiveFrom(state);
                }
                else
                {
                    // A zero-byte read is the TCP end-of-stream signal.
                    AppLog.Info("Read 0 bytes, assume server was closed gracefully.");
                    LostConnection();
                }
            }
            catch (ObjectDisposedException)
            { // ignore - Socket was probably closed
            }
            catch (System.IO.IOException)
            {
                LostConnection();
            }
            catch (Exception e)
            {
                // UnexpectedException calls LostConnection as well, so with AutoReconnect a
                // reconnect may already be under way before the second call runs.
                LostConnection();
                UnexpectedException("ReceiveCallback", e);
            }
        }

        /// <summary>
        /// Thred safe - shall only be called from network/working thread.
        /// Shall set client to null. Shall notify user of state change.
        /// </summary>
        private void LostConnection()
        {
            // After Dispose, no state change or reconnect happens.
            if (disposed) return;
            this.ConnectionState = SocketConnectionState.Disconnected;
            messageParser.Clear();
            receiving = false;
            if (client != null)
            {
                client.Close();
                client = null;
            }

            if (AutoReconnect)
            {
                EnsureConnection();
            }
        }

        private void EnsureConnection()
        {
            if (this.ConnectionState == SocketConnectionState.Connected)
            {
                return;
            }

            Connect(host, port);
        }

        private void SendCallback_OT(IAsyncResult ar)
        {
            mainThreadDispatcher.BeginInvoke((Action<IAsyncResult>)SendCallback, ar);
        }

        private void SendCallback(IAsyncResult ar)
        {
            if (disposed || client == null) return;
            try
            {
                var s = ar.AsyncState as NetworkStream;
                s.EndWrite(ar);
            }
            catch (System.IO.IOException ioe)
            {
                AppLog.Error("IOException in SendCallback: " + ioe.Message);
                LostConnection();
            }
            catch (ObjectDisposedException ode)
            {
                // No need to call LostConnection. 
                // Call to Disconnect from Dispose has already called Close and nulled client.
                AppLog.Info("ObjectDisposedException in SendCallback: " + ode.Message);
            }
            catch (Exception e)
            {
                UnexpectedException("SendCallback", e);
            }
        }
    }
}
