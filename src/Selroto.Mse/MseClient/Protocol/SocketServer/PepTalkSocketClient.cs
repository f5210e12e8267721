using System;
using System.Net.Sockets;
using Selroto.Mse.MseClient.Protocol;

namespace Selroto.Mse.MseClient.Protocol.SocketServer
{
    /// <summary>
    /// Describes a connected PepTalkSocketClient. The server will
    /// instantiate these classes.
    /// </summary>
    public class PepTalkSocketClient
    {
        /// <summary>
        /// One receive chunk per read; the parser joins messages split across reads.
        /// </summary>
        internal const int BufferSize = 1024;
        byte[] buffer = new byte[BufferSize];
        PlainTalkParser messageParser = new PlainTalkParser();

        public PepTalkSocketClient()
        {
            messageParser.Callback = MessageCallback;
        }

        /// <summary>
        /// Gets a ref to the server that this client belongs to
        /// </summary>
        public PepTalkSocketServer Server { get; set; }

        /// <summary>
        /// Determines if we should send events to this client
        /// </summary>
        public bool NoEvents { get; set; }

        // Bool describing if this client is speaking PepTalk protocol
        public bool PepTalkEnabled { get; set; }

        /// <summary>
        /// Should the return value be formatted with newlines etc.
        /// </summary>
        internal bool PrettyPrint { get; set; }

        /// <summary>
        /// PepTalk Server instance
        /// </summary>
        internal PepTalkServer PepTalk { get; set; }

        /// <summary>
        /// Gets/sets the socket that this client was assigned
        /// </summary>
        internal Socket Socket { get; set; }

        /// <summary>
        /// Gets the current buffer associated with this client
        /// </summary>
        internal byte[] Buffer { get { return buffer; } }

        /// <summary>
        /// Sends a PlainTalk message to the client
        /// </summary>
        /// <param name="msg">The message to send</param>
        public void Send(PlainTalkMessage msg)
        {
            var bytes = msg.ToBytes();

            // Sends are asynchronous and are not awaited, so several sends can be in flight on one
            // socket.
            Socket.BeginSend(bytes, 0,
                bytes.Length, 0, SendCallback, Socket);
        }

        /// <summary>
        /// Closes the client
        /// </summary>
        public void Close()
        {
            // Removes itself under the list lock first, so broadcasts that run later skip this
            // client even if closing the socket fails.
            lock (Server.Clients)
            {
                Server.Clients.Remove(this);
            }
            // Shutdown on an already closed or reset socket can throw; errors are ignored so Close
            // can be called more than once.
            try
            {
                Socket.Shutdown(SocketShutdown.Both);
                Socket.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles an async read from the client
        /// </summary>
        /// <param name="ar">The async read container</param>
        internal void ReadCallback(IAsyncResult ar)
        {
            try
            {
                int bytesRead = Socket.EndReceive(ar);

                // Zero bytes read means the remote end closed the connection.
                if (bytesRead > 0)
                {
                    messageParser.Process(buffer, bytesRead);

                    // The next receive is started only after the current chunk has been parsed, so
                    // parsing for one client never overlaps itself.
                    Socket.BeginReceive(buffer, 0,
                            BufferSize, 0, ReadCallback, this);
                }
                else
                    Close();
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void MessageCallback(PlainTalkMessage msg)
        {
            // A message whose second field is "protocol" is a handshake; it resets all options and
            // then turns on only those listed, such as "1 protocol peptalk noevents".
            if (msg.Count > 1 && msg[1].Equals("protocol"))
            {
                NoEvents = false;
                PepTalkEnabled = false;
                PrettyPrint = false;

                for (int i = 0; i < msg.Count; i++ )
                {
                    if (msg[i].Equals("noevents"))
                        NoEvents = true;
                    else if (msg[i].Equals("peptalk"))
                        PepTalkEnabled = true;
                    else if (msg[i].Equals("pretty"))
                        PrettyPrint = true;
                }

                // The reply always lists every option, whatever the client asked for.
                Send(new PlainTalkMessage(msg[0], "peptalk", "noevents", "pretty")); 
            }
            else if (PepTalkEnabled && PepTalk != null)
            {
                PlainTalkMessage lastCommand;
                // PepTalk is shared by every client, so the lock makes commands run one at a time
                // and keeps each command's events together.
                lock (PepTalk) // only one MSE can execute at a time. Peptalk implementation is safe for this, but not thread safe.
                {
                    PepTalk.PrettyPrint = PrettyPrint;
                    lastCommand = PepTalk.ProcessMessage(msg);

                    // Send events to all the connected clients
                    while (PepTalk.Messages.Count > 0)
                    {
                        var message = PepTalk.Messages.Dequeue();
                        // Locks Clients inside the PepTalk lock; Close takes only the Clients
                        // lock, so the order stays the same.
                        lock (Server.Clients)
                        {
                            foreach (var client in Server.Clients)
                            {
                                // The sender gets each event after a "begin" tagged with its own
                                // command id, and gets it even if it asked for noevents.
                                if (client == this)
                                {
                                    Send(new PlainTalkMessage(msg[0], "begin"));
                                    Send(message);
                                }
                                else if (!client.NoEvents)
                                {
                                    try
                                    {
                                        client.Send(message);
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e.ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                //Send the reply
                Send(lastCommand);
                // Raised after the reply is sent and outside the PepTalk lock, on the client's
                // receive callback thread.
                this.Server.TriggerMessageProcessed(msg, lastCommand);
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket handler = (Socket)ar.AsyncState;
                handler.EndSend(ar);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }
}
