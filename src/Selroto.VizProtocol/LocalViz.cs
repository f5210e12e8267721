/*
 * Provides shortcuts for reaching a Viz engine on the same machine, by default on port 6100.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Selroto.VizProtocol
{
    public static class LocalViz
    {
        public static TcpClient ConnectToLocalViz(int port = 6100)
        {
            // Valid ports are 1 through 65535.
            if (port <= 0 || port > IPEndPoint.MaxPort)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }

            TcpClient client = null;
            try
            {
                client = new TcpClient();
                // Connects synchronously to the IPv4 loopback address. If this throws, the finally
                // block closes the client.
                client.Connect(new IPEndPoint(IPAddress.Loopback, port));
                var result = client;
                // Clearing the local hands the client to the caller and keeps the finally block
                // from closing it.
                client = null;
                return result;
            }
            finally
            {
                client?.Close();
            }
        }

        public static MessageChannel CreateLocalVizCommandChannel()
        {
            // The channel is created without a cancellation token.
            return new MessageChannel(ConnectToLocalViz().GetStream(), CancellationToken.None);
        }

        public static VizClient CreateLocalVizClient()
        {
            return CreateLocalVizClient(CancellationToken.None);
        }

        public static VizClient CreateLocalVizClient(CancellationToken token, int port = 6100)
        {
            if (port <= 0 || port > IPEndPoint.MaxPort)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }

            // Connects by the host name "localhost" through the connector factory, so the TCP
            // connection opens when the factory is invoked, not here.
            return new VizClient(Connectors.CreateTcpChannelConnector("localhost", port, token));
        }
    }
}
