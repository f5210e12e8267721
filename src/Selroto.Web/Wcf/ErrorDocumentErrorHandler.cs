/*
 * Turns any exception that escapes a WCF operation into an error-document reply. An
 * HttpErrorDocumentException supplies its own document and status code, and other exceptions get a
 * 500 built from their message. The fault carries the document as its body with the error content
 * type, and the status is set on both a response property and the current WebOperationContext.
 */
using System;
using System.Net;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using Selroto.Utilities.Logging;
using Selroto.Web.Wcf.Exceptions;

namespace Selroto.Web.Wcf
{
    /// <summary>
    ///     Wcf error handler for handling error documents generation for services or
    ///     <see cref="HttpErrorDocumentException" /> thrown by sub-systems.
    /// </summary>
    public class ErrorDocumentErrorHandler : IErrorHandler
    {
        private const string ErrorContentType = "application/vnd.selroto.error+xml";

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            ErrorDocument errorDocument;
            // Defaults to 500, and only an HttpErrorDocumentException changes it.
            var httpCode = HttpStatusCode.InternalServerError;
            var responseMessage = new HttpResponseMessageProperty();
            try
            {
                if (error is HttpErrorDocumentException)
                {
                    errorDocument = ((HttpErrorDocumentException) error).ErrorDocument;
                    httpCode = ((HttpErrorDocumentException) error).StatusCode;
                }
                else
                {
                    errorDocument = GenerateErrorDocument(error);
                }
                AppLog.Error("ProvideFault: {0}, Message={1}", error.GetType(), error.Message);
                // Logging the document is guarded separately because serializing it can throw. A
                // failure there only logs, and the chosen document and code are kept.
                try
                {
                    if (errorDocument != null)
                    {
                        AppLog.Info(errorDocument.ToString()); // the ToString() tries to serialize the error document
                    }
                }
                catch (Exception e)
                {
                    AppLog.Info("Could not serialize the error document for logging");
                    AppLog.Debug(e.ToString());
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("ProvideFault failed: " + ex.Message);
                AppLog.Debug(ex.ToString());
                // Any failure while building the document falls back to a new 500 document that
                // carries the failure message, so a fault is still produced.
                httpCode = HttpStatusCode.InternalServerError;
                errorDocument = new ErrorDocument("Unknown error, ProvideFault failed.");
                errorDocument.AddErrorDetail(ex.Message);
            }
            responseMessage.StatusCode = httpCode;
            responseMessage.Headers[HttpResponseHeader.ContentType] = ErrorContentType;
            // An empty action string is used, and the errorDocument object becomes the message
            // body.
            fault = Message.CreateMessage(version, string.Empty, errorDocument);
            fault.Properties.Add(HttpResponseMessageProperty.Name, responseMessage);
            // We need to set the context directly since some versions of OData throws a runtime error if we do not do so
            WebOperationContext.Current.OutgoingResponse.StatusCode = httpCode;
            WebOperationContext.Current.OutgoingResponse.ContentType = ErrorContentType;
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        /// <summary>
        /// The exception message is used both as the document's main message and as its only
        /// detail. The full exception text goes only to the debug log.
        /// </summary>
        private static ErrorDocument GenerateErrorDocument(Exception exception)
        {
            var errorDocument = new ErrorDocument(exception.Message);
            errorDocument.AddErrorDetail(exception.Message);
            AppLog.Debug(exception.ToString());
            return errorDocument;
        }
    }
}
