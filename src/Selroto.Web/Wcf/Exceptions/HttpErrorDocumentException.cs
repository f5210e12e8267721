using System;
using System.Net;

namespace Selroto.Web.Wcf.Exceptions
{
    /// <summary>
    ///     Exception is supported by the <see cref="ErrorDocumentErrorHandler"/> to generate
    ///     a fault Message with corresponding http code.
    /// </summary>
    [Serializable()]
    public class HttpErrorDocumentException : Exception
    {

        private ErrorDocument errorDocument;
        /// <summary>
        /// The default is 500 unless a caller sets StatusCode, as IntegerParameterInspector does
        /// with 400.
        /// </summary>
        private HttpStatusCode statusCode = HttpStatusCode.InternalServerError;

        public HttpErrorDocumentException(string message)
        {
            this.errorDocument = new ErrorDocument(message);
        }

        public HttpErrorDocumentException(string message, string details)
            : this(message)
        {
            this.errorDocument.AddErrorDetail(details);
        }

        /// <summary>
        /// Only in debug builds does the full exception text go into debug information, so release
        /// builds do not send the stack trace to the client in the error document.
        /// </summary>
        public HttpErrorDocumentException(string message, Exception exception)
            : this(message)
        {
            this.errorDocument.AddErrorDetail(exception.Message);
#if DEBUG
            this.errorDocument.AddDebugInformation(exception.ToString());
#endif
        }

        /// <summary>
        /// The document is used as given; a null document is later passed on to
        /// Message.CreateMessage unchanged.
        /// </summary>
        public HttpErrorDocumentException(ErrorDocument errorDocument)
        {
            this.errorDocument = errorDocument;
        }

        protected HttpErrorDocumentException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        ) : base(info, context)
        {
            // The field names must match the ones GetObjectData writes.
            this.statusCode = (HttpStatusCode) info.GetValue("StatusCode", typeof(HttpStatusCode));
            using (
                var xmlReader = new 
                    System.Xml.XmlTextReader(
                        new System.IO.StringReader(info.GetString("ErrorDocument")
                    )
                )
            )
            {
                // Clearing the resolver stops the XML reader from fetching external entities or
                // DTDs while it rebuilds the document.
                xmlReader.XmlResolver = null;
                this.errorDocument = ErrorDocument.Load(xmlReader);
            }
        }

        public HttpStatusCode StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        internal ErrorDocument ErrorDocument
        {
            get { return errorDocument; }
        }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true
        )]
        public override void GetObjectData(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
        )
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue("StatusCode", StatusCode);
            // The document is stored as its XML text and parsed back by the serialization
            // constructor.
            info.AddValue("ErrorDocument", ErrorDocument.ToString());
            base.GetObjectData(info, context);
        }
    }
}
