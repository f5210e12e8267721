/*
 * Builds factories that open a TCP connection to a Viz host and wrap it in a MessageChannel. The
 * factory starts an asynchronous connect and hands the pending task to the channel.
 * CreateTcpStreamAsync owns the TcpClient until the connect succeeds and closes it on every
 * failure path. Cancellation works by closing the client, and the exceptions this causes
 * mid-connect become OperationCanceledException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    public static class Connectors
    {
        public static Func<MessageChannel> CreateTcpChannelConnector(string hostName, int port, CancellationToken token)
        {
            // Each call of the returned delegate opens a new connection; nothing is connected when
            // this method returns.
            return () => CreateChannel(hostName, port, token);
        }

        private static MessageChannel CreateChannel(string hostName, int port, CancellationToken token)
        {
            Task<Stream> task = null;
            try
            {
                task = CreateTcpStreamAsync(hostName, port, token);
                var channel = new MessageChannel(task, token);
                // Ownership of the task passes to the channel. Clearing the local keeps the
                // finally block from disposing the task on success.
                task = null;
                return channel;
            }
            finally
            {
                // The task is still non-null here only if the MessageChannel constructor threw.
                task?.Dispose();
            }
        }

        private static async Task<Stream> CreateTcpStreamAsync(string hostName, int port, CancellationToken token)
        {
            TcpClient vizTcpClient = null;
            try
            {
                // NoDelay disables Nagle's algorithm, so small command messages are sent without
                // being batched.
                vizTcpClient = new TcpClient
                {
                    NoDelay = true,
                };

                // Closing the client is how cancellation interrupts ConnectAsync, which takes no
                // token here. The registration is removed when the using block ends, so a later
                // cancellation no longer closes the connected client.
                using (token.Register(() => vizTcpClient.Close()))
                {
                    try
                    {
                        await vizTcpClient.ConnectAsync(hostName, port).ConfigureAwait(false);
                    }
                    catch (NullReferenceException ex)
                    {
                        // When cancellation closed the client, the connect fails with one of these
                        // two exception types. If the token was not cancelled, the exception is
                        // rethrown unchanged.
                        ThrowIfCancellationRequested(token, hostName, port, ex);

                        throw;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        ThrowIfCancellationRequested(token, hostName, port, ex);

                        throw;
                    }
                }

                var stream = vizTcpClient.GetStream();
                // The returned stream now owns the connection, so the finally block must not close
                // it.
                vizTcpClient = null;
                return stream;
            }
            finally
            {
                vizTcpClient?.Close();
            }
        }

        private static void ThrowIfCancellationRequested(
            CancellationToken token,
            string hostName,
            int port,
            Exception exc)
        {
            if (token.IsCancellationRequested)
            {
                const string Message = "Connecting the TCP client to {0}:{1} has been cancelled.";
                string message = string.Format(CultureInfo.CurrentCulture, Message, hostName, port);
                // The original exception is kept as the inner exception.
                throw new OperationCanceledException(message, exc, token);
            }
        }
    }
}
