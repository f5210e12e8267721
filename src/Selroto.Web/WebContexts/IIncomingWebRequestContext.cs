using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Mime;


namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// This interface provides an abstraction over the
    /// WebOperationContext.IncomingRequest property. Services can use
    /// IWebOperationContext instead of WebOperationContext in order to make
    /// code using WCF easier to test.
    /// </summary>
    public interface IIncomingWebRequestContext
    {
        /// <summary>
        /// The raw Accept header value. It is the only header property here with a setter, so
        /// callers can supply a value other than the one the client sent.
        /// </summary>
        string Accept { get; set; }

        /// <summary>
        /// Gets the length of the content that came with the request message,
        /// as reported in the Content-Length HTTP header. If no Content-Length
        /// header was sent with the message the value of this property is -1.
        /// </summary>
        long ContentLength { get; }

        /// <summary>
        /// Gets the Content-Type header value that was sent with the message.
        /// If no Content-Type header was sent with the message, the value of
        /// this property is the empty string.
        /// </summary>
        string ContentType { get; }

        /// <summary>
        /// Gets the HTTP headers that came with the request.
        /// </summary>
        WebHeaderCollection Headers { get; }

        /// <summary>
        /// Gets a list of ETags that came with the request in the If-Match HTTP header.
        /// </summary>
        IEnumerable<string> IfMatch { get; }

        /// <summary>
        /// Gets the date and time value of the If-Modified-Since HTTP header
        /// from the request. If the If-Modified-Since header was not sent with
        /// the request, the value of this property is null.
        /// </summary>
        DateTime? IfModifiedSince { get; }

        /// <summary>
        /// Gets a list of ETags that specify cached resources the client does
        /// not want to be returned with the response (unless the ETag is no
        /// longer valid).
        /// </summary>
        IEnumerable<string> IfNoneMatch { get; }

        /// <summary>
        /// Gets the date and time value of the If-Unmodified-Since HTTP header
        /// from the request. If the If-Unmodified-Since header was not sent
        /// with the request, the value of this property is null.
        /// </summary>
        DateTime? IfUnmodifiedSince { get; }

        /// <summary>
        /// Gets the HTTP method of the incoming request (for example, GET,
        /// POST).
        /// </summary>
        string Method { get; }

        /// <summary>
        /// Gets or sets the UriTemplateMatch object that lets developers
        /// discover at runtime the parameters bound by the incoming URI.
        /// </summary>
        UriTemplateMatch UriTemplateMatch { get; set; }

        /// <summary>
        /// Gets the user agent information from the request message.
        /// </summary>
        string UserAgent { get; }

        /// <summary>
        /// Checks that the specified ETag is in the list of ETags specified in
        /// the If-None-Match and ensures that none of the ETags specified in If-Match 
        /// are in the list. Compares ETags using string equality.
        /// </summary>
        /// <param name="entityTag">The entity tag to compare.</param>
        void CheckConditionalRetrieve(string entityTag);

        /// <summary>
        /// Checks that the specified ETag is in the list of ETags specified in
        /// the If-None-Match and ensures that none of the ETags specified in
        /// If-Match are in the list. The int is converted to a string before comparisons.
        /// </summary>
        /// <param name="entityTag">The entity tag to compare.</param>
        void CheckConditionalRetrieve(int entityTag);

        /// <summary>
        /// Checks that the specified ETag is in the list of ETags specified in
        /// the If-None-Match and ensures that none of the ETags specified in
        /// If-Match are in the list. The long is converted to a string before comparison.
        /// </summary>
        /// <param name="entityTag">The entity tag to compare.</param>
        void CheckConditionalRetrieve(long entityTag);

        /// <summary>
        ///  Checks that the specified ETag is in the list of ETags specified in
        /// the If-None-Match. The guid is converted to a string before comparison.
        /// </summary>
        /// <param name="entityTag">The entity tag to compare.</param>
        void CheckConditionalRetrieve(Guid entityTag);

        /// <summary>
        /// Checks that the specified date and time value is greater than the
        /// If-Modified-Since header in the request.
        /// </summary>
        /// <param name="lastModified">The date to compare.</param>
        void CheckConditionalRetrieve(DateTime lastModified);

        /// <summary>
        /// Checks that the specified ETag is in the If-Match header and that
        /// any ETags in the If-None-Match header do not match the specified
        /// ETag. Compares ETags using string equality.
        /// </summary>
        /// <param name="entityTag">The specified ETag to check.</param>
        void CheckConditionalUpdate(string entityTag);

        /// <summary>
        /// Checks that the specified ETag is in the If-Match header and that
        /// any ETags in the If-None-Match header do not match the specified
        /// ETag. The int is converted to a string before comparison.
        /// </summary>
        /// <param name="entityTag">The specified ETag to check.</param>
        void CheckConditionalUpdate(int entityTag);

        /// <summary>
        /// Checks that the specified ETag is in the If-Match header and that
        /// any ETags in the If-None-Match header do not match the specified
        /// ETag. Compares ETags using string equality.
        /// </summary>
        /// <param name="entityTag">The specified ETag to check.</param>
        void CheckConditionalUpdate(long entityTag);

        /// <summary>
        /// Checks that the specified ETag is in the If-Match header and that
        /// any ETags in the If-None-Match header do not match the specified
        /// ETag. Compares ETags using string equality.
        /// </summary>
        /// <param name="entityTag">The specified ETag to check.</param>
        void CheckConditionalUpdate(Guid entityTag);

        /// <summary>
        /// Gives the Accept header parsed into media types with their parameters, such as a q
        /// value, so callers do not have to split the raw string themselves.
        /// </summary>
        Collection<ContentType> GetAcceptHeaderElements();

    }
}
