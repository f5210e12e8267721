using System;
using System.Text;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client.Parsers
{
    /// <summary>
    /// Parse a text query response from vizEngine
    /// </summary>
    public class TextQueryParser : IRequestParser, IResponseParser
    {
        /// <summary>
        /// The query type handled by this parser
        /// </summary>
        public QueryType Type { get; set; }

        /// <summary>
        /// Parse a outgoing request to vizEngine
        /// </summary>
        /// <param name="request">The request to parse</param>
        /// <param name="encoding">The encoding in use</param>
        /// <returns>A raw byte response</returns>
        public byte[] ParseRequest(IVizRequest request, Encoding encoding = null)
        {
            encoding = encoding ?? Encoding.UTF8;
            switch (request.ResponseType)
            {
                case QueryType.Text:
                    // Text requests are prefixed with their id so the reply can be matched; every
                    // request ends with a NUL byte.
                    return encoding.GetBytes(request.Id + " " + request.Request + "\0");
                case QueryType.Icon:
                case QueryType.Capture:
                    // Icon and capture requests are sent without the id prefix.
                    return encoding.GetBytes(request.Request + "\0");
                default:
                    throw new InvalidOperationException("Unknwon querytype in request: " + request.ResponseType);
            }
        }

        /// <summary>
        /// Parse an incoming response from vizEngine
        /// </summary>
        /// <param name="request">The response to parse</param>
        /// <param name="byteInput">The byte input</param>
        /// <param name="offset">Offset in the byte input</param>
        /// <param name="readBytes">Number of bytes read returned</param>
        /// <param name="neededBytes">Number of bytes needed in an eventual next pass, returned</param>
        /// <param name="encoding">Encoding in use</param>
        /// <param name="version">vizEngine version in use</param>
        /// <returns>A IVizResponse message</returns>
        public IVizResponse ParseResponse(IVizRequest request, byte[] byteInput, int offset, out int readBytes, out int neededBytes, Encoding encoding = null, IVizVersion version = null)
        {
            encoding = encoding ?? Encoding.UTF8;
            
            // neededbytes can be set to -1 if the caller is to discard them
            // as input is irrelevant (a complete wrong response with no resync guarantee)
            neededBytes = 0;

            var offSetContent = 0;

            // A reply ends at its first NUL byte; without one the parser waits for more data.
            for (var i = offset; i < byteInput.Length; i++)
            {
                if (byteInput[i] == 0)
                {
                    offSetContent = i;
                    break;
                }
            }

            // A NUL at index zero also reads as "not found", so a reply ending at the start of the
            // buffer returns null.
            if (offSetContent == 0)
            {
                readBytes = 0;
                return null;
            }

            var retVal = encoding.GetString(byteInput, offset, offSetContent - offset);
            var retValParsed = new VizResponse<string> { Request = request };
            var index = retVal.IndexOf(' ');

            if (index == -1)
            {
                // Every text reply must be "<id> <payload>"; an unparsed id throws instead of
                // returning a partial response.
                throw new ArgumentException("Malformed response.");
            }

            var vizErrorIdString = retVal.Substring(0, index);
            long vizErrorId;
            if (!long.TryParse(vizErrorIdString, out vizErrorId))
            {
                throw new FormatException(string.Format("If '{0}' is not a valid id (unsigned 32-bit)", vizErrorIdString));
            }

            retValParsed.Id = vizErrorId;
            retValParsed.PayLoad = retVal.Substring(index + 1);
            // The plus one also consumes the terminating NUL.
            readBytes = offSetContent - offset + 1;
            return retValParsed;
        }
    }
}
