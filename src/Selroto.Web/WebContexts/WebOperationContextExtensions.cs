/*
 * Small helpers that read from the incoming request and write headers and status onto the outgoing
 * response of the wrapped web operation context. A null context is handled differently from method
 * to method: some return or skip quietly, while GetBaseUri throws.
 */
using System;
using System.Net;
using System.Runtime.Remoting;

namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// Class WebOperationContextExtensions.
    /// </summary>
    public static class WebOperationContextExtensions
    {
        public static string GetQueryParam(this IWebOperationContext context, string paramName)
        {
            if (context != null)
            {
                // A missing key and an empty value both fall through to string.Empty, as does a
                // null context.
                var paramValue = context.IncomingRequest.UriTemplateMatch.QueryParameters[paramName];

                if (!string.IsNullOrEmpty(paramValue))
                    return paramValue;
            }

            return string.Empty;
        }

        public static void SetResponseContentType(this IWebOperationContext context, string mime)
        {
            if (context != null)
                context.OutgoingResponse.ContentType = mime;
        }

        public static void SetCaching(this IWebOperationContext context, DateTime lastModifiedDate, int maxCacheAge, string eTag)
        {
            // With maxCacheAge 300 the header reads max-age=300, must-revalidate; HTTP counts this
            // value in seconds.
            string cacheControlStr = string.Format("max-age={0}, must-revalidate", maxCacheAge);

            context.OutgoingResponse.Headers.Add(HttpResponseHeader.CacheControl, cacheControlStr);
            context.OutgoingResponse.LastModified = lastModifiedDate;
            context.OutgoingResponse.ETag = eTag;
        }

        public static bool IsClientsVersionTheSame(this IWebOperationContext context, string eTag)
        {
            var ifMatchHeader = context.IncomingRequest.Headers[HttpRequestHeader.IfNoneMatch];
            // The raw If-None-Match header must equal eTag, bare or in quotes, so a list of
            // several tags never matches. On a match, only the status is set to 304.
            if (ifMatchHeader != null && (ifMatchHeader == eTag || ifMatchHeader == "\"" + eTag + "\""))
            {
                context.OutgoingResponse.StatusCode = HttpStatusCode.NotModified;
                return true;
            }

            return false;
        }

        public static Uri GetBaseUri(this IWebOperationContext context)
        {
            if (context != null)
            {
                Uri baseUri = context.IncomingRequest.UriTemplateMatch.BaseUri;
                return baseUri.ToString().EndsWith("/") ? baseUri : new Uri(baseUri + "/");
            }

            // Unlike the other null checks here, a null context is treated as an error.
            throw new ServerException("Something went horribly wrong!");
        }
    }
}
