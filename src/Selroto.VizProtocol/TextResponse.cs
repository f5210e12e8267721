/*
 * Reads one text reply from the Viz engine and splits it into a VizMessage, turning protocol
 * errors into exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
namespace Selroto.VizProtocol
{
    /// <summary>
    /// Implements the reading of a message according to the VCP specification.
    /// </summary>
    public static class TextResponse
    {
        internal static async Task<VizMessage> ReadVizMessageAsync(Stream stream, CancellationToken cancellationToken)
        {
            var receivedData = await ReadStream.ReadUntilAsync(stream, 0, cancellationToken).ConfigureAwait(false);
            // Getting no data before the delimiter is treated as the engine closing the
            // connection.
            if (receivedData.Length == 0)
            {
                throw new EndOfStreamException("The stream to the Viz Engine was closed.");
            }

            var dataString = Encoding.UTF8.GetString(receivedData);

            int prefixEnd = dataString.IndexOf(' ');
            if (prefixEnd == -1)
            {
                throw new ProtocolViolationException("Expected message with request id prefix");
            }

            // Splits at the first space only: "7 ERROR bad" gives identifier "7" and content
            // "ERROR bad", which the next check rejects.
            var response = new VizMessage(dataString.Substring(0, prefixEnd), dataString.Substring(prefixEnd + 1));

            if (response.Content.StartsWith("ERROR "))
            {
                // The parsed message travels inside the exception, so callers can see which
                // request failed.
                throw new VizException("Query returned error from Viz", response, null);
            }
            return response;
        }

    }
}
