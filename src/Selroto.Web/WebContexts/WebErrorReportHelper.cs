using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Selroto.Web.Wcf.Exceptions;

namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// Writes an error document as the response body and sets the matching status line and content
    /// type.
    /// </summary>
    public static class WebErrorReportHelper
    {
        public static Stream ReportError(IWebOperationContext context, HttpErrorDocumentException exception)
        {
            return ReportError(context, exception.ErrorDocument, exception.StatusCode);
        }

        /// <summary>
        /// Modifies the outgoing web response context such that its output is an error document.
        /// 
        /// Also returns a stream containing the error document XML.
        /// </summary>
        /// <param name="errorDocument">The error document.</param>
        /// <returns>Error document stream.</returns>
        public static Stream ReportError(IWebOperationContext context, Selroto.Web.ErrorDocument errorDocument, HttpStatusCode statusCode)
        {
            // Headers are set before WriteTo validates. If validation throws AggregateException,
            // they stay changed and no stream is returned.
            context.OutgoingResponse.StatusCode = statusCode;
            context.OutgoingResponse.ContentType = "application/vnd.selroto.error+xml";
            // The description is placed in the HTTP status line; the document rules keep it to one
            // line.
            context.OutgoingResponse.StatusDescription = errorDocument.Description;

            var stream = new MemoryStream();

            var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, };

            var writer = XmlWriter.Create(stream, settings);
            errorDocument.WriteTo(writer);
            // Closing flushes buffered output into the MemoryStream. CloseOutput stays false, so
            // the stream itself remains open for reading.
            writer.Close();

            // Rewound so the caller reads the document from the start.
            stream.Position = 0;

            return stream;
        }

        /// <summary>
        /// Modifies the outgoing web response context such that its output is a ResourceNotFoundException
        /// error document.
        /// 
        /// Also returns a stream containing the error document XML.
        /// </summary>
        /// <param name="resourceType">The resource type.</param>
        public static Stream ReportResourceNotFound(IWebOperationContext context, string resourceType)
        {
            // The full request URI is used as the resource id, so UriTemplateMatch must be set.
            string resourceId = context.IncomingRequest.UriTemplateMatch.RequestUri.ToString();

            var exception = new ResourceNotFoundException(resourceType, resourceId);

            return ReportError(context, exception.ErrorDocument, exception.StatusCode);
        }

    }
}
