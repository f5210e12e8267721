using System;
using System.Text;
using Selroto.FenleRio.Image;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client.Parsers
{
    /// <summary>
    /// Parse an Icon query responses received from vizEngine.
    /// </summary>
    public class IconQueryParser : IResponseParser
    {
        /// <summary>
        /// Parse an icon response received from vizEngine on the raw data format.
        /// </summary>
        /// <param name="request">The original request before parsing</param>
        /// <param name="input">The input stream from vizEngine</param>
        /// <param name="offset">Current ofsset in the input stream</param>
        /// <param name="readBytes">Number of bytes read (returned)</param>
        /// <param name="neededBytes">Number of bytes needed in an eventual next pass</param>
        /// <param name="encoding">Encoding to parse in</param>
        /// <param name="version">The vizEngine version in use</param>
        /// <returns>A parsed IVizResponse on the VizRawIcon format</returns>
        public IVizResponse ParseResponse(IVizRequest request, byte[] input, int offset, out int readBytes, out int neededBytes, Encoding encoding = null, IVizVersion version = null)
        {
            readBytes = 0;
            // The four-byte size header is the minimum needed before anything can be decided.
            neededBytes = 4;

            int dataLength = input.Length - offset;

            if (dataLength < 4)
            {
                return null;
            }

            // In the case of an error message we have to take care of that.
            // Otherwise a the wrong width/height may be computed which could result
            // in an OutOfMemoryException which in turn might result in the crash of 
            // the application.
            if (IsTextErrorResponse(input, offset, dataLength, encoding))
            {
                var textReadBytes = 0;
                var parser = new TextQueryParser();
                // The text parser resumes at the original offset, so the whole error line is
                // consumed as text.
                var textResponse = parser.ParseResponse(request, input, offset, out textReadBytes, out neededBytes) as VizResponse<string>;
                if (textResponse != null)
                {
                    var errorMessage = textResponse.PayLoad;
                    readBytes = textReadBytes;
                    return new VizResponse<VizRawIcon>
                           {
                               Request = request,
                               Id = textResponse.Id,
                               Failed = true,
                               ErrorMessage = errorMessage
                           };
                }
                return null;
            }

            // Width and height are 16-bit big-endian values, each up to 65535.
            var width = (input[offset++] << 8);
            width += input[offset++];

            var height = (input[offset++] << 8);
            height += input[offset++];

            // Three bytes per pixel; e.g. 64 by 48 gives 9216 payload bytes. The long math avoids
            // int overflow for 65535 by 65535.
            var longLength = (long)width * height * 3;
            // Four is reserved for the header so wholeLength below cannot overflow int.
            if (longLength > int.MaxValue - 4)
            {
                throw new ArgumentException("Malformed response.");
            }

            var length = (int)longLength;
            var wholeLength = 4 + length;

            if (dataLength < wholeLength)
            {
                // neededBytes is the total size of this reply counted from offset, not the missing
                // remainder.
                neededBytes = wholeLength;
                return null;
            }
            
            // A zero-sized icon still consumes its four header bytes so the stream stays aligned.
            readBytes = wholeLength;

            if (width == 0 || height == 0)
            {
                return new VizResponse<VizRawIcon>
                       {
                           Request = request,
                           PayLoad = null,
                           Failed = true,
                           ErrorMessage = "VizEngine returned invalid icon with width/height zero",
                           Id = request == null ? 0 : request.Id
                       };
            }
            var vizIcon = new VizRawIcon(width, height);
            Buffer.BlockCopy(input, offset, vizIcon.Data, 0, length);

            return new VizResponse<VizRawIcon>
                   {
                        Request = request,
                        PayLoad = vizIcon,
                        Id = request == null ? 0 : request.Id
                   };
        }

        /// <summary>
        /// Check if the data stored in input parameters conatin a text error response
        /// </summary>
        /// <param name="input">Raw input data</param>
        /// <param name="offset">Offset in raw input</param>
        /// <param name="length">Number of bytes available from the offset</param>
        /// <param name="encoding">Encoding in use</param>
        /// <returns>True if it is a ERROR text response</returns>
        private bool IsTextErrorResponse(byte[] input, int offset, int length, Encoding encoding)
        {
            // UTF-8 is used when the caller gives no encoding.
            encoding = encoding ?? Encoding.UTF8;

            // Length of <number> + <whitespace> + <'ERROR'> = 12, but let us say
            // that the query id may not be larger than 999'999'999, which is then:
            // 6 + 1 + 5 = 12 (also no >= 11, not even >= 10)
            // Longest error response: "<number> FORMAT ERROR <pixel format string>".

            if (length > 10)
            {
                // All available bytes are decoded here, not only the first five.
                var firstFive = encoding.GetString(input, offset, length);
                var spaceIndex = firstFive.IndexOf(' ');
                if (spaceIndex == -1)
                {
                    return false;
                }

                long id;
                if (!long.TryParse(firstFive.Substring(0, spaceIndex), out id))
                {
                    return false;
                }

                // Matches "<id> ERROR ..." case-insensitively; an id that does not parse as a long
                // rules the text out.
                return firstFive.Substring(spaceIndex + 1).StartsWith("ERROR", StringComparison.InvariantCultureIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Indicates that this response parser only handles responses from the icon query.
        /// </summary>
        public QueryType Type
        {
            get { return QueryType.Icon; }
        }
    }
}
