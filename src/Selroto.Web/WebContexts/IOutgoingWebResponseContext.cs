using System;
using System.Net;
using System.Net.Mime;
using System.ServiceModel.Web;
using System.Text;


namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// This interface provides an abstraction over the
    /// WebOperationContext.OutgoingResponse property. Services can use
    /// IWebOperationContext instead of WebOperationContext in order to make
    /// code using WCF easier to test.
    /// </summary>
    public interface IOutgoingWebResponseContext
    {
        /// <summary>
        /// Gets or sets the length of the content, in bytes, that will be
        /// included with the response message.
        /// </summary>
        long ContentLength { get; set; }

        /// <summary>
        /// Gets or sets the Content-Type header value to be sent with the
        /// response message.
        /// </summary>
        string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the entity tag (ETag) that will be sent with the response message.
        /// The value will be enclosed in the required double quotes automatically.
        /// </summary>
        string ETag { get; set; }

        /// <summary>
        /// Gets the collection of HTTP headers that will be used in the response.
        /// </summary>
        WebHeaderCollection Headers { get; }

        /// <summary>
        /// Gets or sets the value of the Last-Modified HTTP header that will be sent with the response message.
        /// </summary>
        DateTime LastModified { get; set; }

        /// <summary>
        /// Gets or sets the value of the Location HTTP header that will be sent with the response message.
        /// </summary>
        string Location { get; set; }

        /// <summary>
        /// Gets or sets the status code that will be set on the response message.
        /// </summary>
        HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the status description message that will be sent with the response message. This description message can only contain ASCII characters.
        /// </summary>
        string StatusDescription { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether to send the HTTP entity body with the response message.
        /// </summary>
        bool SuppressEntityBody { get; set; }

        /// <summary>
        /// Allow Override of the default selected by WCF
        /// </summary>
        WebMessageFormat? Format { get; set; }

        /// <summary>
        /// Returns the Encoding based on the Format matching the WCF code.
        /// </summary>
        Encoding BindingWriteEncoding { get; }

        /// <summary>
        /// Set the ETag using a string value.
        /// </summary>
        /// <param name="entityTag">The entity tag to set.</param>
        void SetETag(string entityTag);


        /// <summary>
        /// Sets the ETag using an int value.
        /// </summary>
        /// <param name="entityTag">The entity tag to set.</param>
        void SetETag(int entityTag);


        /// <summary>
        /// Sets the ETag using a long value.
        /// </summary>
        /// <param name="entityTag">The entity tag to set.</param>
        void SetETag(long entityTag);


        /// <summary>
        /// Sets the ETag using a Guid.
        /// </summary>
        /// <param name="entityTag">The entity tag to set.</param>
        void SetETag(Guid entityTag);

        /// <summary>
        /// Sets the response header to a 201 created with the location header set.
        /// </summary>
        /// <param name="locationUri">The location Uri to set on the 201 response</param>
        void SetStatusAsCreated(Uri locationUri);

        /// <summary>
        /// Sets the response header to a 404 not found.
        /// </summary>
        void SetStatusAsNotFound();

        /// <summary>
        /// Sets the response header to a 404 not found with a status description.
        /// </summary>
        /// <param name="description">human readable cause of not found one line only.</param>
        void SetStatusAsNotFound(string description);

    }
}
