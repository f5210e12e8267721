using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    /// <summary>
    /// Simplifies PURE queries to and from viz engine.
    /// </summary>
    /// <remarks>This class offers a higher-level interface around the messages in the Message class, exported by this assembly.
    /// VizClient offers methods to send a PURE command and await a confirmation, and to send a PURE command without awaiting
    /// confirmation back (for instance, the SHOW command).</remarks>
    public class VizClient : VizClientBase
    {
        /// <summary>
        /// This method is invoked to create a new channel whenever the channel used by this client dies.
        /// This factory pattern is part of the way in which the client recovers from a broken message channel.
        /// </summary>
        readonly Func<MessageChannel> factory;

        /// <summary>
        /// Null until the first GetActiveChannel call when built from a factory; replaced whenever
        /// the current channel has faulted.
        /// </summary>
        MessageChannel channel;

        /// <summary>
        /// Creates a new viz client for the specified stream.
        /// </summary>
        /// <param name="channel">The message channel to use when sending commands and queries.</param>
        public VizClient(MessageChannel channel)
        {
            // The factory always returns this same channel instance, so no new connection is ever
            // opened.
            factory = () => channel;
            this.channel = channel;
        }

        /// <summary>
        /// Creates a new viz client with factory method that is invoked when the message channel is broken, so that a new one
        /// can be established.
        /// </summary>
        public VizClient(Func<MessageChannel> factory)
        {
            // The channel stays null here and is created lazily by the first GetActiveChannel
            // call.
            this.factory = factory;
        }

        /// <summary>
        /// Finalizer; invoked when the instance is garbage collected.
        /// </summary>
        ~VizClient()
        {
            // Runs with disposing false, so the channel is not touched; only the disposed flag is
            // set.
            Dispose(false);
        }

        /// <summary>
        /// Gets the underlying message channel; used to access the stream object associated with this client.
        /// </summary>
        public override MessageChannel Channel 
        {
            get 
            {
                ThrowIfDisposed();
                return channel;
            }
        }

        /// <summary>
        /// Attempts to connect to the specified host; returns a new client 
        /// </summary>
        /// <param name="hostName">The host to connect to.</param>
        /// <param name="port">The port to connect to.</param>
        /// <returns>A connected viz client.</returns>
        public static VizClient Connect(string hostName, int port)
        {
            TcpClient client = null;
            VizClient vizClient;
            MessageChannel channel = null;
            NetworkStream stream = null;
            try
            {
                client = new TcpClient
                {
                    NoDelay = true
                };
                client.Connect(hostName, port);
                stream = client.GetStream();
                channel = new MessageChannel(stream, CancellationToken.None);
                vizClient = new VizClient(channel);

                // Clearing client tells the finally block that setup succeeded, so the stream and
                // connection stay open for the returned client.
                client = null;                  
                return vizClient;
            }
            finally
            {
                // Reached with client set only if something threw before the return; release
                // whatever was built, in reverse order, while the exception propagates.
                if (client != null)
                {
                    if (channel != null)
                        channel.Dispose();
                    else if (stream != null)
                        stream.Close();
                    client.Close();
                    client = null;
                }
            }
        }

        /// <summary>
        /// Gets an active message object. The factory is only invoked if a new message channel needs to be created.
        /// </summary>
        /// <returns>An active message channel.</returns>
        public MessageChannel GetActiveChannel()
        {
            ThrowIfDisposed();
            
            // We must make sure that only one factory thing is invoked at a time
            lock (this)
            {
                // A channel that completed without faulting is kept and returned as is.
                if (channel == null || channel.Completion.IsFaulted)
                {
                    if (channel != null)
                    {
                        // Disposed before calling the factory; if the factory throws, channel
                        // stays null and the next call tries again.
                        channel.Dispose();
                        channel = null;
                    }
                    channel = factory();
                }

                return channel;
            }
        }

        /// <summary>
        /// Performs a PURE query to the viz engine.
        /// </summary>
        /// <param name="cmd">The query to invoke. Do not include message id.</param>
        /// <returns>A task that returns the response to the command.</returns>
        public override async Task<string> QueryVizAsync(string cmd)
        {
            ThrowIfDisposed();
            var id = GetNewMessageId();
            var message = new VizMessage(id, cmd);
            var response = await GetActiveChannel().SendRawAndReceiveMessageAsync(message.GetBytes(), VizReaders.TextMessage).ConfigureAwait(false);
            // A reply carrying another id throws rather than being returned as this query's
            // answer.
            if (response.Identifier != id)
                throw new ProtocolViolationException(String.Format("Expected message with id {0}, but got {1}", id, response.Identifier));
            return response.Content;
        }

        public override Task<T> QueryMulti<T>(IEnumerable<Subcommand> commands, IMessageReader<T> multipleResponseReader)
        {
            if (commands == null)
                throw new ArgumentNullException("commands");
            
            ThrowIfDisposed();
            
            var sb = new StringBuilder();
            foreach (var c in commands)
                sb.Append(new VizMessage(c.IsRequest ? GetNewMessageId() : "-1", c.Command).ToNullTerminatedString());
            var data = Encoding.UTF8.GetBytes(sb.ToString());
            // The reader decides how many replies to parse; reply ids are not checked here.
            return GetActiveChannel().SendRawAndReceiveMessageAsync(data, multipleResponseReader);
        }

        /// <summary>
        /// Performs a PURE ICON query to the viz engine
        /// </summary>
        /// <param name="cmd">The query to invoke. Note: ID generation is handled by PURE client.</param>
        /// <returns>A task that returns the bytes of the resulting icon.</returns>
        public override Task<byte[]> QueryVizIconAsync(string cmd)
        {
            ThrowIfDisposed();
            return QueryBytesAsync(cmd, VizReaders.IconResponse);
        }

        public override Task<byte[]> QueryVizCaptureAsync(string cmd)
        {
            ThrowIfDisposed();
            return QueryBytesAsync(cmd, VizReaders.ImageCapture);
        }

        /// <summary>
        /// Sends the specified viz commands without waiting for a response (receipt).
        /// </summary>
        /// <param name="commands">The commands to send.</param>
        public override void SendCommands(params string[] commands)
        {
            SendCommands((IEnumerable<string>)commands);
        }

        /// <summary>
        /// Sends the specified viz commands without waiting for a response (receipt).
        /// </summary>
        /// <param name="commands">The commands to send.</param>
        public override void SendCommands(IEnumerable<string> commands)
        {
            ThrowIfDisposed();
            // SendCommandsCoreAsync is not async, so errors from building the payload or getting
            // the channel throw here; failures of the send itself never reach the caller.
            SendCommandsCoreAsync(commands).ContinueWith(t => { });
        }

        /// <summary>
        /// Closes the connection to the viz engine and frees any resources used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Skipped on the finalizer path, where the channel may already have been finalized.
            if (disposing)
            {
                if (channel != null)
                {
                    channel.Dispose();
                    channel = null;
                }
            }

            // Sets the disposed flag, so later calls throw ObjectDisposedException.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Guarded by lock(this), the same lock GetActiveChannel takes.
        /// </summary>
        int queryId;

        string GetNewMessageId()
        {
            int messageId;
            lock (this)
            {
                queryId++;
                // Ids cycle through 1..999 and 0 is never issued; after 999 the next id is 1, so
                // an id repeats every 999 queries.
                if (queryId == 1000)
                    queryId = 1;
                messageId = queryId;
            }

            // Invariant culture keeps the id in plain ASCII digits whatever the thread culture.
            return messageId.ToString(CultureInfo.InvariantCulture);
        }

        Task<byte[]> QueryBytesAsync(string cmd, IMessageReader<byte[]> messageReader)
        {
            // Unlike QueryVizAsync, the reply id is not compared with this id.
            var message = new VizMessage(GetNewMessageId(), cmd);
            return GetActiveChannel().SendRawAndReceiveMessageAsync(message.GetBytes(), messageReader);
        }

        Task SendCommandsCoreAsync(IEnumerable<string> commands)
        {
            var msg = new StringBuilder();
          
            foreach (var cmd in commands)
            {
                var message = new VizMessage("-1", cmd);
                msg.Append(message.ToNullTerminatedString());
            }

            // All commands go out as one payload in a single send, each null-terminated; an empty
            // sequence sends zero bytes.
            var data = Encoding.UTF8.GetBytes(msg.ToString());
            return GetActiveChannel().SendRawAsync(data);                       
        }
    }
}
