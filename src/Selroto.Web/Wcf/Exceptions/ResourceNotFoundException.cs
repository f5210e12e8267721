/*
 * Represents a missing resource as an HTTP 404 error; each public constructor chains to the
 * parameterless one to set the status, then may add one detail message to the inherited
 * ErrorDocument.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using Selroto.Web.WebContexts;

namespace Selroto.Web.Wcf.Exceptions
{
	[Serializable]
	public class ResourceNotFoundException : HttpErrorDocumentException
	{
		public ResourceNotFoundException()
			:
			base("Unable to find resource.")
		{
			StatusCode = HttpStatusCode.NotFound;
		}

		public ResourceNotFoundException(string resourceType, string resourcePath)
			: this()
		{
			SetErrorDetail(resourceType, resourcePath);
		}

		public ResourceNotFoundException(IWebOperationContext context, string resourceType)
			: this()
		{
			// Requires a matched URI template on the incoming request; the full request URI
			// becomes the reported path.
			string resourcePath = context.IncomingRequest.UriTemplateMatch.RequestUri.ToString();
			SetErrorDetail(resourceType, resourcePath);
		}

		public ResourceNotFoundException(string customDetails)
			: this()
		{
			ErrorDocument.AddErrorDetail(customDetails);
		}

		/// <summary>
		/// Rebuilds the exception from serialized data through the base class, without calling
		/// this().
		/// </summary>
		protected ResourceNotFoundException(SerializationInfo info, StreamingContext context)
			:
			base(info, context)
		{ }

		private void SetErrorDetail(string resourceType, string resourcePath)
		{
			// For example, ("order", "/orders/7") adds "Unable to find order-resource: /orders/7."
			ErrorDocument.AddErrorDetail(string.Format("Unable to find {0}-resource: {1}.", resourceType, resourcePath));
		}
	}
}
