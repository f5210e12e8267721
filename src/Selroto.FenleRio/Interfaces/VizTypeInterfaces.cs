using System.Linq;
using System.Text;

namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Turns outgoing requests into raw data sent to vizEngine
    /// </summary>
    public interface IRequestParser : IHaveQueryType
    {
        /// <summary>
        /// Parse an outgoing request to vizEngine
        /// </summary>
        /// <param name="request">The request to parse</param>
        /// <param name="encoding">The encoding in use</param>
        /// <returns>The raw request bytes</returns>
        byte[] ParseRequest(IVizRequest request, Encoding encoding);
    }

    /// <summary>
    /// Turns raw data received from vizEngine into responses
    /// </summary>
    public interface IResponseParser : IHaveQueryType
    {
        /// <summary>
        /// Parse an incoming response from vizEngine
        /// </summary>
        /// <param name="request">The original request</param>
        /// <param name="input">The raw input</param>
        /// <param name="offset">Offset in the raw input</param>
        /// <param name="readBytes">Number of bytes read, returned</param>
        /// <param name="neededBytes">Number of bytes needed in an eventual next pass, returned</param>
        /// <param name="encoding">Encoding in use</param>
        /// <param name="version">vizEngine version in use</param>
        /// <returns>The parsed response, or null if more data is needed</returns>
        IVizResponse ParseResponse(IVizRequest request, byte[] input, int offset, out int readBytes, out int neededBytes, Encoding encoding = null, IVizVersion version = null);
    }
}
