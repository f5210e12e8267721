using System;
using System.Text;
using Selroto.FenleRio.Image;
using Selroto.FenleRio.Interfaces;

namespace Selroto.FenleRio.Client.Parsers
{
    /// <summary>
    /// Parse a snapshot query response form vizEngine
    /// </summary>
    public class SnapshotQueryParser : IResponseParser
    {
        /// <summary>
        /// Indicates that this response parser only handles responses from the view capture query.
        /// </summary>
        public QueryType Type
        {
            get { return QueryType.Capture; }
        }

        /// <summary>
        /// Parse a snapshot response from vizEngine
        /// </summary>
        /// <returns>A parsed snapshot response in the VizSnapshot format</returns>
        public IVizResponse ParseResponse(IVizRequest request, byte[] input, int offset, out int readBytes, out int neededBytes, Encoding encoding = null, IVizVersion version = null)
        {
            readBytes = 0;
            neededBytes = 4;

            // Indexes 4 and 7 of the space-split request command must exist, or this throws before
            // any input is read.
            var splitted = request.Request.Split(new[] { ' ' });

            var pixelFormat = GetFormat(splitted[4]);
            var format = splitted[7];

            if (input.Length < offset + 4 )
            {
                return null;
            }

            var tempOffset = 0;
            // The first four bytes are a status: 0 means failure, 1 means binary data follows, and
            // anything else is taken as a text reply.
            var result = VizSnapshot.GetInt(input, offset + tempOffset);
            tempOffset += 4;

            // A error has occured while trying to fetch the VizSnapshot
            if (result == 0)
            {
                // This failure sets no Id and leaves readBytes at zero, so these four bytes are
                // not consumed.
                return new VizResponse<VizSnapshot>
                       {
                           Request = request,
                           Failed = true,
                           ErrorMessage = "VizEngine returned status '0'."
                       };
            }

            // A text message has been sent from the vizEngine to inform about an error
            // for example if a raw response was asked on a version older than 4.1 (version < 2)
            var success = result == 1;
            if(!success)
            {
                var textReadBytes = 0;
                var parser = new TextQueryParser();
                var textResponse = parser.ParseResponse(request, input, offset, out textReadBytes, out neededBytes) as VizResponse<string>;
                if (textResponse != null)
                {
                    var errorMessage = textResponse.PayLoad;
                    readBytes = textReadBytes;
                    return new VizResponse<VizSnapshot>
                           {
                               Request = request,
                               Id = textResponse.Id,
                               Failed = true,
                               ErrorMessage = errorMessage
                           };
                }
                return null;
            }

            // The binary header is a 4-byte status, 6-byte pixel format and 4-byte buffer length,
            // 14 bytes in all.
            if (input.Length < (offset + 10 + 4))
            {
                neededBytes = 14;
                return null;
            }
            var pixelFormatRead = VizSnapshot.GetString(input, offset + tempOffset, 6);
            tempOffset += 6;

            var buffercount = VizSnapshot.GetInt(input, offset + tempOffset);
            tempOffset += 4;

            // Rejects negative lengths and lengths whose end offset would overflow int.
            if (buffercount < 0 || buffercount > int.MaxValue - offset - tempOffset)
            {
                throw new ArgumentException("Malformed response.");
            }

            if ((buffercount + offset + tempOffset) > input.Length)
            {
                // Counted from offset: header plus payload.
                neededBytes = buffercount + tempOffset;
                return null;
            }

            var captureFormat = CaptureFormat.Raw;
            // Output format comes from the request text, not the reply; unknown names fall back to
            // Raw.
            if (format.Equals(CaptureFormat.Png.ToString(), StringComparison.InvariantCultureIgnoreCase))
                captureFormat = CaptureFormat.Png;
            else if (format.Equals(CaptureFormat.Rle.ToString(), StringComparison.InvariantCultureIgnoreCase))
                captureFormat = CaptureFormat.Rle;

            // in VE < 3.7.0 the data was buggy...
            var ffdFix = false;
            // Only PNG captures from engines with a properly formatted version 3 below 3.7 get the
            // correction flag.
            if (captureFormat == CaptureFormat.Png && (version != null && (version.ProperVersionFormat && version.Version.Major == 3 && version.Version.Minor < 7)))
            {
                ffdFix = true;
            }

            var image = new VizSnapshot(captureFormat, pixelFormat, buffercount, input, (offset + tempOffset), ffdFix);
            readBytes = tempOffset + buffercount;

            return new VizResponse<VizSnapshot>
                   {
                            Request = request,
                            PayLoad = image,
                            Id = request.Id
                   };
        }

        private SnapshotFormat GetFormat(string pixelFormatString)
        {
            var retVal = SnapshotFormat.Unknown;
            try
            {
                // Case-insensitive; any parse failure leaves Unknown.
                retVal = (SnapshotFormat)Enum.Parse(typeof(SnapshotFormat), pixelFormatString, true);
            }
            catch
            {
                // Unknown PixelFormat -> Default unknown
            }
            return retVal;
        }
    }
}
