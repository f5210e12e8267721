/*
 * Defines the exception a preview client raises when fetching a preview fails, carrying either a
 * client-side error code or an error report sent back by the server. The report constructors fix
 * the code to ErrorReturnedByServer, while the code-and-message constructors leave the report
 * null. FromErrorCode supplies a fixed message for each other code and wraps an optional inner
 * exception, refusing ErrorReturnedByServer so that code is built through a report constructor.
 */
using System;
using Selroto.XmlWrappers;

namespace Selroto.FenleRio.PreviewServer.Client
{
    public class PreviewException : Exception
    {
        /// <summary>
        /// Holds the enum's default value when the parameterless constructor is used, since nothing
        /// assigns it there.
        /// </summary>
        private readonly PreviewErrorCode errorCode;
        /// <summary>
        /// Stays null unless a report constructor ran; those constructors do not check the report,
        /// so it can still be null.
        /// </summary>
        private readonly ErrorReport serverErrorReport;

        /// <summary>
        /// Sets neither field, so callers must not expect a report here.
        /// </summary>
        public PreviewException() : base("An error occured while fetching a preview.")
        {
        }

        /// <summary>
        /// Chains to the three-argument overload with no inner exception.
        /// </summary>
        public PreviewException(PreviewErrorCode errorCode, string message)
            : this(errorCode, message, null)
        {
        }

        public PreviewException(PreviewErrorCode errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.errorCode = errorCode;
        }

        public PreviewException(ErrorReport serverErrorReport)
            : this(serverErrorReport, null)
        {
        }

        /// <summary>
        /// The message is fixed and the error code is forced to ErrorReturnedByServer, so callers
        /// read details from ServerErrorReport and the inner exception instead of Message.
        /// </summary>
        public PreviewException(ErrorReport serverErrorReport, Exception innerException)
            : base("The Preview Server encountered an error while processing the request. See the ServerErrorReport and the InnerException for details.", innerException)
        {
            this.serverErrorReport = serverErrorReport;

            errorCode = PreviewErrorCode.ErrorReturnedByServer;
        }

        public PreviewErrorCode ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        public ErrorReport ServerErrorReport
        {
            get
            {
                return serverErrorReport;
            }
        }

        /// <summary>
        /// Shorthand for the two-argument overload with a null inner exception.
        /// </summary>
        public static PreviewException FromErrorCode(PreviewErrorCode errorCode)
        {
            return FromErrorCode(errorCode, null);
        }

        /// <summary>
        /// Builds the exception but does not throw it. The two rejected cases throw argument
        /// exceptions directly, so a caller writing throw FromErrorCode(...) gets that argument
        /// exception instead of a PreviewException.
        /// </summary>
        public static PreviewException FromErrorCode(PreviewErrorCode errorCode, Exception innerException)
        {
            switch (errorCode)
            {
                case PreviewErrorCode.ErrorReturnedByServer:
                    // No report is available in this method, so this code is rejected rather than
                    // producing an instance with a null report.
                    throw new ArgumentException("Use a constructor to create an instance with the error code ErrorReturnedByServer.", "errorCode");

                case PreviewErrorCode.IOErrorReadingErrorReport:
                    return new PreviewException(errorCode, "A network error occured while reading the error report sent by the Preview Server.", innerException);

                case PreviewErrorCode.IOErrorReadingFeed:
                    return new PreviewException(errorCode, "A network error occured while reading an image-set feed sent by the Preview Server.", innerException);

                case PreviewErrorCode.IOErrorReadingImageStream:
                    return new PreviewException(errorCode, "A network error occured while reading an image stream from the Preview Server.", innerException);

                case PreviewErrorCode.MalformedErrorReportReceived:
                    return new PreviewException(errorCode, "A malformed error report was received from the Preview Server.", innerException);

                case PreviewErrorCode.MalformedImageSetFeedReceived:
                    return new PreviewException(errorCode, "A malformed image-set feed was received from the Preview Server.", innerException);

                case PreviewErrorCode.MissingAlternateLink:
                    return new PreviewException(errorCode, "An entry in the image-set feed received from the Preview Server is missing the alternate link.", innerException);

                case PreviewErrorCode.Other:
                    return new PreviewException(errorCode, "Some unexpected error occured. Consult the inner exception for hints.", innerException);

                case PreviewErrorCode.UnknownContentType:
                    return new PreviewException(errorCode, "Unknown response (http content type) received from the Preview Server.", innerException);

                case PreviewErrorCode.MissingStreamInErrorReport:
                    // Points to the server's log because no report body could be read to explain
                    // the failure.
                    return new PreviewException(errorCode, "The response stream of an error report sent by the server is not available, possibly due to platform limitations. Please refer to the log file on the server for a reason behind the original failure.", innerException);

                case PreviewErrorCode.CommunicationError:
                    return new PreviewException(errorCode, "The communication channel to the Preview Server could not be established, or has failed. Consult the inner exception for details.", innerException);
                // Reached by any value outside the named cases, such as an integer cast to the
                // enum.
                default:
                    throw new ArgumentOutOfRangeException("errorCode", "Unknown error code specified.");
            }
        }
    }
}
