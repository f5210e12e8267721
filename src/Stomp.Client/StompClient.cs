/*
 * Runs a STOMP session over one TCP connection. Callers on any thread send frames through Write,
 * which serializes them under a lock. One background thread per Connect reads the socket, cuts the
 * bytes into frames and hands each frame to Dispatch. Connect and that thread meet through the
 * connected event and connectError: a CONNECTED frame, an ERROR frame before connecting, or the
 * end of the socket sets the event. The Connected flag decides whether an ERROR or a closed socket
 * is reported through OnDisconnected, so an ERROR already reported is not reported again when the
 * socket then closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stomp.Client
{
    /// <summary>
    /// A STOMP client over TCP. Frames are written with StompFrame and end with the EOT character
    /// (0x04) that StompFrame reads as the end of a body; a receive thread splits incoming frames
    /// on it (or on NUL, the STOMP standard terminator).
    /// </summary>
    public class StompClient : IStompClient
    {
        /// <summary>
        /// Write appends this to every body, and IndexOfTerminator accepts it, like NUL, as the end
        /// of an incoming frame.
        /// </summary>
        private const char Terminator = (char)0x04;

        private readonly string user;
        private readonly string password;
        private readonly string host;
        private readonly int port;
        /// <summary>
        /// Passed as the sender id to both events and used in the receive thread's name; it stays
        /// the same across reconnects of the same client.
        /// </summary>
        private readonly string connId = Guid.NewGuid().ToString();
        private TcpClient tcp;
        private NetworkStream stream;
        private Thread receiver;
        /// <summary>
        /// Set by a CONNECTED frame, by an ERROR frame while not yet connected, or when the receive
        /// loop ends; each Connect resets it before starting a new receive thread.
        /// </summary>
        private readonly ManualResetEvent connected = new ManualResetEvent(false);
        /// <summary>
        /// Holds the text of an ERROR frame that arrives before Connect has finished; Connect
        /// clears it first and treats any value as a failed connect.
        /// </summary>
        private string connectError;

        public StompClient(string user, string password, string host, int port)
        {
            this.user = user;
            this.password = password;
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Raised for each MESSAGE frame, on the receive thread.
        /// </summary>
        public event StompEventHandler OnMessageReceived;

        /// <summary>
        /// Raised on an ERROR frame (isError true) or when the socket closes.
        /// </summary>
        public event StompConnectionHandler OnDisconnected;

        public bool Connected { get; private set; }

        /// <summary>
        /// Sends CONNECT with login and passcode and waits up to 10 s for CONNECTED.
        /// </summary>
        public void Connect()
        {
            tcp = new TcpClient(host, port);
            stream = tcp.GetStream();
            connected.Reset();
            connectError = null;
            // The reader has to be running before CONNECT is written so that the CONNECTED reply
            // is read; this thread and Write share the socket stream.
            receiver = new Thread(Receive) { IsBackground = true, Name = "StompClient " + connId };
            receiver.Start();
            Write("CONNECT", new Dictionary<string, string> { { "login", user }, { "passcode", password } }, string.Empty);
            // The connect fails on a 10 s timeout or on an ERROR reply; Close then shuts the
            // socket, which ends the receive thread.
            if (!connected.WaitOne(TimeSpan.FromSeconds(10)) || connectError != null)
            {
                Close();
                throw new IOException("STOMP connect to " + host + ":" + port + " failed: " + (connectError ?? "no CONNECTED frame"));
            }
            // This is set only after the handshake, so an ERROR during the handshake goes to
            // connectError and not to OnDisconnected.
            Connected = true;
        }

        public void Subscribe(string destination)
        {
            Write("SUBSCRIBE", new Dictionary<string, string> { { "destination", destination } }, string.Empty);
        }

        public void Unsubscribe(string destination)
        {
            Write("UNSUBSCRIBE", new Dictionary<string, string> { { "destination", destination } }, string.Empty);
        }

        public void Disconnect()
        {
            if (stream != null && Connected)
            {
                // This is cleared before DISCONNECT is written, so the receive loop, which ends
                // when the socket closes, raises no OnDisconnected for a disconnect the caller
                // asked for.
                Connected = false;
                Write("DISCONNECT", new Dictionary<string, string>(), string.Empty);
            }
            Close();
        }

        public void Send(string body)
        {
            Write("SEND", new Dictionary<string, string>(), body);
        }

        public void Begin()
        {
            Write("BEGIN", new Dictionary<string, string>(), string.Empty);
        }

        public void Commit()
        {
            Write("COMMIT", new Dictionary<string, string>(), string.Empty);
        }

        public void Abort()
        {
            Write("ABORT", new Dictionary<string, string>(), string.Empty);
        }

        public void Ack()
        {
            Write("ACK", new Dictionary<string, string>(), string.Empty);
        }

        public void Nack()
        {
            Write("NACK", new Dictionary<string, string>(), string.Empty);
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void Write(string command, Dictionary<string, string> headers, string body)
        {
            var bytes = new StompFrame(command, headers, body + Terminator).ToUtf8Bytes();
            // Several threads may send; the lock keeps the bytes of one frame from interleaving
            // with another's on the stream.
            lock (this)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private void Receive()
        {
            var pending = new StringBuilder();
            var buffer = new byte[4096];
            // The decoder keeps its state, so a UTF-8 sequence split across two reads is finished
            // by the next GetChars call.
            var decoder = Encoding.UTF8.GetDecoder();
            var chars = new char[4096];
            string info = "connection closed";
            try
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                    int end;
                    while ((end = IndexOfTerminator(pending)) >= 0)
                    {
                        // Example: pending "\r\n" + "CONNECTED\n\n" + EOT + "MES" has its
                        // terminator at index 13. The frame text is chars 0 to 12 with the leading
                        // \r\n trimmed, 14 chars are removed, and "MES" waits for more bytes.
                        var text = pending.ToString(0, end).TrimStart('\r', '\n');
                        pending.Remove(0, end + 1);
                        // Line breaks left in front of a frame are trimmed, and a piece made only
                        // of line breaks is dropped.
                        if (text.Length > 0)
                        {
                            Dispatch(new StompFrame(text));
                        }
                    }
                }
            }
            catch (IOException e)
            {
                // The exception message becomes the reason passed to OnDisconnected; a normal end
                // of stream keeps "connection closed".
                info = e.Message;
            }
            catch (ObjectDisposedException)
            {
            }
            // This runs however the loop ends. Reporting only while still connected stops
            // OnDisconnected from firing again for an ERROR that Dispatch already reported or for
            // a Disconnect the caller made.
            var wasConnected = Connected;
            Connected = false;
            // Releases a Connect that is still waiting, so a socket closed during the handshake
            // does not wait out the 10 s.
            connected.Set();
            if (wasConnected)
            {
                var handler = OnDisconnected;
                if (handler != null)
                {
                    handler(connId, true, info);
                }
            }
        }

        private void Dispatch(StompFrame frame)
        {
            switch (frame.Command)
            {
                case "CONNECTED":
                    connected.Set();
                    break;
                case "MESSAGE":
                    var handler = OnMessageReceived;
                    if (handler != null)
                    {
                        handler(connId, frame);
                    }
                    break;
                case "ERROR":
                    string message;
                    // The message header, if present, is used as the error text in preference to
                    // the body.
                    frame.Headers.TryGetValue("message", out message);
                    // Before the handshake ends, the error belongs to Connect, which throws it.
                    if (!Connected)
                    {
                        connectError = message ?? frame.Body;
                        connected.Set();
                        break;
                    }
                    Connected = false;
                    var disconnected = OnDisconnected;
                    if (disconnected != null)
                    {
                        disconnected(connId, true, message ?? frame.Body);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the index of the first EOT or NUL, or -1 when no complete frame is buffered yet.
        /// </summary>
        private static int IndexOfTerminator(StringBuilder text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == Terminator || text[i] == '\0')
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Closing the client also closes its stream, which ends a blocked Read in Receive. tcp is
        /// set to null so that later calls, such as the one from Dispose after Disconnect, do
        /// nothing.
        /// </summary>
        private void Close()
        {
            if (tcp != null)
            {
                tcp.Close();
                tcp = null;
            }
        }
    }
}
