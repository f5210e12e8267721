/*
 * Lists the kinds of failure a preview fetch reports, from unknown reply types and server error
 * reports to read failures, malformed replies and connection errors.
 */
using System.Resources;
using System.Xml.Serialization;

namespace Selroto.FenleRio.PreviewServer.Client
{
    public enum PreviewErrorCode
    {
        Other,

        UnknownContentType,
        ErrorReturnedByServer,
        IOErrorReadingErrorReport,
        IOErrorReadingFeed,
        IOErrorReadingImageStream,
        MalformedErrorReportReceived,
        MalformedImageSetFeedReceived,
        MissingAlternateLink,
        MissingStreamInErrorReport,
        CommunicationError,
    }
}
