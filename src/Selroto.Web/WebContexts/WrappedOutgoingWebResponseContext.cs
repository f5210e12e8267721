using System;
using System.Net;
using System.ServiceModel.Web;
using System.Text;

namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// Class WrappedOutgoingWebResponseContext.
    /// </summary>
    /// <remarks>
    /// This class is a wrapper around the System.ServiceModel.Web.OutgoingWebResponseContext its intended
    /// use is to support mock testing using Moq.
    /// <para>
    /// It is a <b>called</b> wrapper.
    /// </para>
    /// </remarks>
    public class WrappedOutgoingWebResponseContext : IOutgoingWebResponseContext
    {

        /// <summary>
        /// Each member forwards straight to the live WCF response. Setters take effect at once, and
        /// nothing is buffered here.
        /// </summary>
        private OutgoingWebResponseContext outgoingWebResponseContext;

        /// <summary>
        /// Gets the Encoding that the binding is using to write messages.
        /// </summary>
        public Encoding BindingWriteEncoding
        {
            get { return outgoingWebResponseContext.BindingWriteEncoding; }
        }

        /// <summary>
        /// Gets or sets the amount of data sent in the Response.
        /// </summary>
        public long ContentLength
        {
            get { return outgoingWebResponseContext.ContentLength; }
            set { outgoingWebResponseContext.ContentLength = value;  }
        }

        /// <summary>
        /// Gets or sets the HTTP Content-Type header of the Response.
        /// </summary>
        public string ContentType
        {
            get { return outgoingWebResponseContext.ContentType; }
            set { outgoingWebResponseContext.ContentType = value;  }
        }

        /// <summary>
        /// Gets or sets the HTTP Entity Tag user to mark different version of a resource.
        /// </summary>
        public string ETag
        {
            get { return outgoingWebResponseContext.ETag; }
            // The raw ETag header value. The SetETag overloads below set it from a typed value
            // instead.
            set { outgoingWebResponseContext.ETag = value;  }
        }

        /// <summary>
        /// Gets or sets the serialization format used to serialize and deserialize messages.
        /// </summary>
        public WebMessageFormat? Format
        {
            // null leaves the format to the endpoint's default.
            get { return outgoingWebResponseContext.Format; }
            set { outgoingWebResponseContext.Format = value;  }
        }

        /// <summary>
        /// Gets the HTTP headers of the response.
        /// </summary>
        public WebHeaderCollection Headers
        {
            // Headers added to this collection, as SetCaching does, go out with the response.
            get { return outgoingWebResponseContext.Headers; }
        }

        /// <summary>
        /// Gets or sets the DateTime of the HTTP Last-Modified header of the response.
        /// </summary>
        public DateTime LastModified
        {
            get { return outgoingWebResponseContext.LastModified; }
            set { outgoingWebResponseContext.LastModified = value;  }
        }

        /// <summary>
        /// Gets or sets the HTTP Location header of the response.
        /// </summary>
        public string Location
        {
            get { return outgoingWebResponseContext.Location; }
            set { outgoingWebResponseContext.Location = value;  }
        }

        /// <summary>
        /// Gets or sets the HTTP status-code of the response.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get { return outgoingWebResponseContext.StatusCode; }
            set { outgoingWebResponseContext.StatusCode = value;  }
        }

        /// <summary>
        /// Gets or sets the HTTP status-description of the response.
        /// </summary>
        public string StatusDescription
        {
            get { return outgoingWebResponseContext.StatusDescription; }
            // This text goes into the HTTP status line, so it must stay on one line. ReportError
            // fills it from the error description.
            set { outgoingWebResponseContext.StatusDescription = value;  }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to send the message body in the response. Change this value to true to remove the message body from the response.
        /// </summary>
        public bool SuppressEntityBody
        {
            get { return outgoingWebResponseContext.SuppressEntityBody; }
            // true drops the body even when the operation returns one, for example with a 304.
            set { outgoingWebResponseContext.SuppressEntityBody = value;  }
        }

        /// <summary>
        /// Sets the ETag field in the Response header to the given entityTag.
        /// </summary>
        /// <param name="entityTag">The hash of the current entity where it is suitable to cache the result.</param>
        public void SetETag(string entityTag)
        {
            // The same entity can be tagged by string, int, long or Guid; each call replaces any
            // previous ETag.
            outgoingWebResponseContext.SetETag(entityTag);
        }

        /// <summary>
        /// Sets the ETag field in the Response header to the given entityTag.
        /// </summary>
        /// <param name="entityTag">The 32-bit version of the current entity where it is suitable to cache the result.</param>
        public void SetETag(int entityTag)
        {
            outgoingWebResponseContext.SetETag(entityTag);
        }

        /// <summary>
        /// Sets the ETag field in the Response header to the given entityTag.
        /// </summary>
        /// <param name="entityTag">The 64-bit version of the current entity where it is suitable to cache the result.</param>
        public void SetETag(long entityTag)
        {
            outgoingWebResponseContext.SetETag(entityTag);
        }

        /// <summary>
        /// Sets the ETag field in the Response header to the given entityTag.
        /// </summary>
        /// <param name="entityTag">The 128-bit version of the current entity where it is suitable to cache the result.</param>
        public void SetETag(Guid entityTag)
        {
            outgoingWebResponseContext.SetETag(entityTag);
        }

        /// <summary>
        /// Sets the StatusCode field to Created and adds a Location field to the Response header.
        /// </summary>
        /// <param name="locationUri">The URI where the created entity can be found.</param>
        public void SetStatusAsCreated(Uri locationUri)
        {
            // Sets both the 201 status and the Location header in one call.
            outgoingWebResponseContext.SetStatusAsCreated(locationUri);
        }

        /// <summary>
        /// Sets the StatusCode field to NotFound.
        /// </summary>
        public void SetStatusAsNotFound()
        {
            outgoingWebResponseContext.SetStatusAsNotFound();
        }

        /// <summary>
        /// Sets the StatusCode field to NotFound and the StatusDescription field to the given description.
        /// </summary>
        /// <param name="description">The HTTP status-description to send in the status-line of the HTTP response.</param>
        public void SetStatusAsNotFound(string description)
        {
            // The description goes into the status line, so it must be single-line.
            outgoingWebResponseContext.SetStatusAsNotFound(description);
        }



        /// <summary>
        /// Stores the reference without checking it, so a null context only fails on the first
        /// member access.
        /// </summary>
        public WrappedOutgoingWebResponseContext(OutgoingWebResponseContext context)
        {
            outgoingWebResponseContext = context;
        }
    }
}
