using System;
using System.Threading.Tasks;
using System.Text;


namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Public properties and methods for vizClient objects
    /// </summary>
    public interface IVizClient : IDisposable
    {
        /// <summary>
        /// Single point event for connection status listening
        /// </summary>
        event ConnectionStatusHandler ConnectionStatusChanged;

        /// <summary>
        ///2012-11-28, online connection state with databased
        /// 2012-11-30, must be online and the client socket is not null
        /// </summary>
        bool Connected { get; }
        
        /// <summary>
        /// Used to set the response encoding
        /// </summary>
        Encoding Encoding { get; set; }

        /// <summary>
        /// Engine version and aspect ratio, read by parsers such as the snapshot one for
        /// version-specific handling.
        /// </summary>
        IVizState State { get; set; }

        /// <summary>
        /// Connect to host and port number
        /// <param name="host">Host to connect to</param>
        /// <param name="port">The port to use</param>
        /// <returns>task that was either completed or faulted</returns>
        /// </summary>
        Task Connect(string host, int port);
        
        /// <summary>
        /// Use query to get incoming data from the vizEngine.
        /// The data is returned in the used response type format,
        /// see TextQueryParser, VizRawIcon, VizSnapshot for response examples.
        /// </summary>
        /// <param name="request">Request sent to vizEngine</param>
        /// <param name="waitForResponse">Set to false if all responses will be undefined, currently not used</param>
        /// <returns>A parsed vizEngine response</returns>
        Task<IVizResponse> Query(IVizRequest request, bool waitForResponse = true);

        /// <summary>
        /// Disconnect a online connection to vizEngine
        /// </summary>
        /// <returns>task that was either completed or faulted</returns>
        Task Disconnect();

        /// <summary>
        /// Register a parser to the clients request stream, as this software is based on a plugin
        /// structure, one can add their own request and responses parsers. fenleRio supports:
        /// Client.Parsers.TextQueryParser, Client.Parsers.IconQueryParser, Client.Parsers.SnapshotQueryParser
        /// </summary>
        /// <param name="parser">Request parser instance</param>
        void RegisterRequestParser(IRequestParser parser);

        /// <summary>
        /// Register a parser to the clients response stream, as this software is based on a plugin
        /// structure, one can add their own request and responses parsers. fenleRio supports:
        /// Client.Parsers.TextQueryParser, Client.Parsers.IconQueryParser, Client.Parsers.SnapshotQueryParser
        /// </summary>
        /// <param name="parser">Response parser instance</param>
        void RegisterResponseParser(IResponseParser parser);
    }
}
