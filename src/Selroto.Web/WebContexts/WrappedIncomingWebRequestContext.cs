using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mime;
using System.ServiceModel.Web;

namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// Class WrappedIncomingWebRequestContext.
    /// </summary>
    /// <remarks>
    /// This class is a wrapper around the System.ServiceModel.Web.IncomingWebRequestContext its intended
    /// use is to support mock testing using Moq.
    /// <para>
    /// It is a <b>called</b> wrapper.
    /// </para>
    /// </remarks>
    public class WrappedIncomingWebRequestContext : IIncomingWebRequestContext
    {
        /// <summary>
        /// Every member reads the live WCF request context on each call; only the Accept override
        /// is held here.
        /// </summary>
        private IncomingWebRequestContext incomingWebRequestContext;
        /// <summary>
        /// Accept override; null means the real header is used.
        /// </summary>
        private string accept;

        /// <summary>
        /// Gets the HTTP Accept headers of the Request
        /// </summary>
        public string Accept
        {
            // Setting null restores the real header. The override is never written to the
            // underlying request, so GetAcceptHeaderElements and WCF itself still see the original
            // header.
            get { return accept ?? incomingWebRequestContext.Accept; }
            set { accept = value; }
        }

        /// <summary>
        /// Gets the amount of data sent as part of the Request
        /// </summary>
        public long ContentLength
        {
            get { return incomingWebRequestContext.ContentLength; }
        }

        /// <summary>
        /// Gets the HTTP Content-Type header of the Request
        /// </summary>
        public string ContentType
        {
            get { return incomingWebRequestContext.ContentType; }
        }

        /// <summary>
        /// Gets the HTTP headers of the request
        /// </summary>
        public WebHeaderCollection Headers
        {
            get { return incomingWebRequestContext.Headers; }
        }

        /// <summary>
        /// Gets the set of entity tags given in the If-Match header.
        /// </summary>
        public IEnumerable<string> IfMatch
        {
            // These tag sets are parsed by WCF from the headers, unlike IsClientsVersionTheSame,
            // which compares the raw If-Match string.
            get { return incomingWebRequestContext.IfMatch; }
        }

        /// <summary>
        /// Gets the DateTime given in the If-Modified-Since field of the request header, if it exists; otherwise null.
        /// </summary>
        public DateTime? IfModifiedSince
        {
            get { return incomingWebRequestContext.IfModifiedSince; }
        }

        /// <summary>
        /// Gets the set of entity tags given in the If-None-Match header.
        /// </summary>
        public IEnumerable<string> IfNoneMatch
        {
            get { return incomingWebRequestContext.IfNoneMatch; }
        }

        /// <summary>
        /// Gets the DateTime given in the If-Unmodified-Since field of the request header, if it exists; otherwise null.
        /// </summary>
        public DateTime? IfUnmodifiedSince
        {
            get { return incomingWebRequestContext.IfUnmodifiedSince; }
        }

        /// <summary>
        /// Gets the HTTP method of the Request
        /// </summary>
        public string Method
        {
            get { return incomingWebRequestContext.Method; }
        }

        /// <summary>
        /// Gets or sets the UriTemplateMatch that is used to create the MessageProperty, this is typically used to write a Message with its HTTP body as payload
        /// </summary>
        public UriTemplateMatch UriTemplateMatch
        {
            get { return incomingWebRequestContext.UriTemplateMatch; }
            // The setter writes through, so the new match is visible to WCF for the rest of the
            // operation.
            set { incomingWebRequestContext.UriTemplateMatch = value; }
        }

        /// <summary>
        /// Gets the HTTP User-Agent header of the Request
        /// </summary>
        public string UserAgent
        {
            get { return incomingWebRequestContext.UserAgent; }
        }

        /// <summary>
        /// Compares the entityTag to the ETag field in the Request header. A 304 is sent if the ETag matches.
        /// </summary>
        /// <param name="entityTag">The hash of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalRetrieve(string entityTag)
        {
            // The wrapped method signals a match by throwing WebFaultException with 304, so code
            // after this call runs only when the entity must be sent.
            incomingWebRequestContext.CheckConditionalRetrieve(entityTag);
        }

        /// <summary>
        /// Compares the entityTag to the ETag field in the Request header. A 304 is sent if the ETag matches.
        /// </summary>
        /// <param name="entityTag">The 32-bit version of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalRetrieve(int entityTag)
        {
            // Same throwing behaviour as the string overload, with the tag given as a 32-bit
            // number.
            incomingWebRequestContext.CheckConditionalRetrieve(entityTag);
        }

        /// <summary>
        /// Compares the entityTag to the ETag field in the Request header. A 304 is sent if the ETag matches.
        /// </summary>
        /// <param name="entityTag">The 64-bit version of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalRetrieve(long entityTag)
        {
            incomingWebRequestContext.CheckConditionalRetrieve(entityTag);
        }

        /// <summary>
        /// Compares the entityTag to the ETag field in the Request header. A 304 is sent if the ETag matches.
        /// </summary>
        /// <param name="entityTag">The 128-bit version of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalRetrieve(Guid entityTag)
        {
            incomingWebRequestContext.CheckConditionalRetrieve(entityTag);
        }

        /// <summary>
        /// Compares the specified lastModified to the IfModifiedSince field in the Request header. A 304 is sent if the IfModifiedSince is later.
        /// </summary>
        /// <param name="lastModified">The date at which point for example the entity was updated, which is also returned in the LastModified property in the Response.</param>
        public void CheckConditionalRetrieve(DateTime lastModified)
        {
            // Signals a match through the same 304 fault, here based on the If-Modified-Since
            // date.
            incomingWebRequestContext.CheckConditionalRetrieve(lastModified);
        }

        /// <summary>
        /// Compares the entityTag to the Action field in the Request header.
        /// </summary>
        /// <param name="entityTag">The hash of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalUpdate(string entityTag)
        {
            // The wrapped method throws WebFaultException with 412 when the request's tag does not
            // match, so code after it runs only for a matching update.
            incomingWebRequestContext.CheckConditionalUpdate(entityTag);
        }

        /// <summary>
        /// Compares the entityTag to the Action field in the Request header.
        /// </summary>
        /// <param name="entityTag">The 32-bit version of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalUpdate(int entityTag)
        {
            incomingWebRequestContext.CheckConditionalUpdate(entityTag);
        }

        /// <summary>
        /// Compares the entityTag to the Action field in the Request header.
        /// </summary>
        /// <param name="entityTag">The 64-bit version of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalUpdate(long entityTag)
        {
            incomingWebRequestContext.CheckConditionalUpdate(entityTag);
        }

        /// <summary>
        /// Compares the entityTag to the ETag field in the Request header.
        /// </summary>
        /// <param name="entityTag">The 128-bit version of the current entity where it is suitable to cache the result</param>
        public void CheckConditionalUpdate(Guid entityTag)
        {
            incomingWebRequestContext.CheckConditionalUpdate(entityTag);
        }

        /// <summary>
        /// Keeps the reference without checking it, so a null context fails only on the first
        /// member access.
        /// </summary>
        public WrappedIncomingWebRequestContext(IncomingWebRequestContext context)
        {
            incomingWebRequestContext = context;
        }


        /// <summary>
        /// Returns a Collection of types representing the contents of the HTTP Accept header.
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.Collection<ContentType> GetAcceptHeaderElements()
        {
            // Parsed from the real Accept header; the Accept override above does not change it.
            return incomingWebRequestContext.GetAcceptHeaderElements();
        }
    }
}
