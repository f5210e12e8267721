/*
 * Serves a shared PepTalkServer over TCP. AsynchronousRun starts a background thread that binds a
 * listener, sets Running, and then loops with one pending accept at a time. Each accepted socket
 * becomes a PepTalkSocketClient that is added to Clients and reads on its own. That client runs
 * messages through the shared PepTalkServer and calls TriggerMessageProcessed. Stop clears the
 * accept flag, wakes the loop and closes each client. Set Hostname and Port before
 * AsynchronousRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using Selroto.Utilities.General;
using Selroto.Mse.MseClient.Protocol;

namespace Selroto.Mse.MseClient.Protocol.SocketServer
{
    public class PepTalkSocketServer : IDisposable
    {
        public delegate void ProcessMessageCallback(PlainTalkMessage command, PlainTalkMessage result);
        /// <summary>
        /// Raised on the client's receive path after its reply is sent, with the incoming message
        /// and the reply.
        /// </summary>
        public event ProcessMessageCallback MessageProcessed;

        private Thread _workerThread;
        /// <summary>
        /// Volatile, because Stop writes it from the caller's thread while the worker loop and the
        /// accept callbacks read it.
        /// </summary>
        private volatile bool _keepAccepting = true;

        // Hostname where we should accept connections from
        private string _hostname = string.Empty;
        private int _port;

        // Manual signals for coordinating threads
        private ManualResetEvent _allDone = new ManualResetEvent(false);
        private PepTalkServer _pepTalkServer;
        /// <summary>
        /// Set once the listener is bound and listening, so waiters can read the real Port. If
        /// binding throws, it is never set.
        /// </summary>
        private ManualResetEvent _running = new ManualResetEvent(false);

        /// <summary>
        /// Clients remove themselves in Close while holding a lock on this list. The same lock
        /// guards the add and the event broadcast.
        /// </summary>
        List<PepTalkSocketClient> _clients = new List<PepTalkSocketClient>();

        private HighResolutionTimer timer = new HighResolutionTimer(); 

        public PepTalkSocketServer()
        {
            _pepTalkServer = new PepTalkServer();
        }

        /// <summary>
        /// Builds the vdom from the XML and prints how long that took.
        /// </summary>
        public PepTalkSocketServer(string xml)
        {
            timer.Restart();
            _pepTalkServer = new PepTalkServer(xml);
            Console.WriteLine("Time to populate vdom: " + timer.ToString());
        }

        public string Hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy. Client code locks on it before reading or changing
        /// it.
        /// </summary>
        public IList<PepTalkSocketClient> Clients
        {
            get { return _clients; }
        }

        public ManualResetEvent Running
        {
            get { return _running; }
        }

        public PepTalkServer Server
        {
            get { return _pepTalkServer; }
        }

        /// <summary>
        /// Keeps the address and port that were asked for. With Port 0 the system picks a free
        /// port, say 50123: Port returns 50123 once Running is set, while this still shows 0.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get;
            private set;
        }

        /// <summary>
        /// The flag is cleared first so a late accept callback returns at once. Setting _allDone
        /// releases the worker's WaitOne so its loop ends, and the worker gets up to 500 ms to
        /// finish. Each Close removes its client from the list, which is what lets the while loop
        /// end.
        /// </summary>
        public void Stop()
        {
            _keepAccepting = false;
            _allDone.Set();

            if (_workerThread != null)
            {
                _workerThread.Join(500);
                _workerThread = null;
            }
            // Close all of the client sockets
            while (_clients.Count > 0)
                _clients[0].Close();
        }

        /// <summary>
        /// A background thread does not keep the process alive once the caller exits.
        /// </summary>
        public void AsynchronousRun()
        {
            _workerThread = new Thread(StartListening);
            _workerThread.IsBackground = true;
            _workerThread.Start();
        }

        public void Dispose()
        {
            this.Stop();
        }

        internal void TriggerMessageProcessed(PlainTalkMessage command, PlainTalkMessage result)
        {
            if (MessageProcessed != null)
                MessageProcessed(command, result);
        }

        /// <summary>
        /// A missing file returns an empty string. Other exceptions propagate.
        /// </summary>
        static string LoadStringFromFile(string filename)
        {
            try
            {
                // Open the file for reading
                StreamReader sr = new StreamReader(filename, System.Text.Encoding.UTF8);
                return sr.ReadToEnd();
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("Error: File not found");
                return String.Empty;
            }
        }

        /// <summary>
        /// Returns false on any exception and true once the data is written.
        /// </summary>
        static bool SaveStringToFile(string data, string filename)
        {
            try
            {
                // Open the file for writing
                StreamWriter sw = new StreamWriter(filename, false, System.Text.Encoding.UTF8);
                sw.Write(data);
                sw.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                return false;
            }
            return true;
        }

        private void StartListening()
        {
            try
            {
                IPAddress localAddress = null;
                // An empty hostname binds to all interfaces. Otherwise the name is resolved
                // through ToIpAddress.
                if (_hostname == string.Empty)
                    localAddress = IPAddress.Any;
                else
                    localAddress = _hostname.ToIpAddress();
                LocalEndPoint = new IPEndPoint(localAddress, _port);

                using (Socket listener = new Socket(localAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    listener.Bind(LocalEndPoint);
                    listener.Listen(100);

                    IPEndPoint localEp = listener.LocalEndPoint as IPEndPoint;
                    // Reads back the bound port so that Port 0 becomes the port the system chose.
                    _port = localEp.Port;
                    _keepAccepting = true;
                    _running.Set();

                    // Each pass resets the event, posts one BeginAccept and blocks. AcceptCallback
                    // sets the event to allow the next pass.
                    while (_keepAccepting)
                    {
                        // Set the event to nonsignaled state.  
                        _allDone.Reset();

                        // Start an asynchronous socket to listen for connections.  
                        Console.WriteLine("Waiting for a connection ({0})...", localEp);
                        listener.BeginAccept(
                            new AsyncCallback(AcceptCallback),
                            listener);

                        // Wait until a connection is made before continuing.  
                        _allDone.WaitOne();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a bind error, is printed and ends the worker thread.
                Console.WriteLine("Exception: " + e.ToString());
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            // After Stop, a pending accept finishes as the listener is disposed. Returning here
            // skips EndAccept on the disposed socket.
            if (!_keepAccepting)
                return;

            // Signal the main/worker thread to continue.  
            _allDone.Set();

            // Get the socket that handles the client request.  
            Socket listener = (Socket)ar.AsyncState;

            // The worker is signalled before EndAccept, so the next accept is posted while this
            // client is still being set up.
            try
            {
                PepTalkSocketClient newClient = new PepTalkSocketClient();
                newClient.PepTalk = _pepTalkServer;
                newClient.Server = this;
                // New clients speak PepTalk without a handshake. A later protocol message without
                // "peptalk" switches this off.
                newClient.PepTalkEnabled = true;
                newClient.Socket = listener.EndAccept(ar);
                Console.WriteLine("Accepted connection with remote endpoint: " + newClient.Socket.RemoteEndPoint.ToString());

                // The client is listed before receiving starts, so broadcasts reach it and its
                // Close can find it.
                lock (_clients)
                {
                    _clients.Add(newClient);
                }

                // Start receiving from the new client.  
                newClient.Socket.BeginReceive(newClient.Buffer, 0,
                    PepTalkSocketClient.BufferSize, 0,
                    new AsyncCallback(newClient.ReadCallback), newClient);
            }
            catch (ObjectDisposedException)
            {
                // Ignore - shutdown
            }
            catch (Exception e)
            {
                Console.WriteLine("Unknown AcceptCallback exception: " + e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
    }
}
