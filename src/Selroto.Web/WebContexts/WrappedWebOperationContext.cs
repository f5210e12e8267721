using System.ServiceModel.Web;

namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// Class WrappedWebOperationContext.
    /// </summary>
    /// <remarks>
    /// This class is a wrapper around the System.ServiceModel.Web.WebOperationContext its intended
    /// use is to support mock testing using Moq.
    /// <para>
    /// It is a <b>called</b> wrapper.
    /// </para>
    /// </remarks>
    public class WrappedWebOperationContext : IWebOperationContext
    {
        /// <summary>
        /// The WCF context is fixed at construction, and both wrappers are built from it.
        /// </summary>
        private readonly WebOperationContext webOperationContext;
        /// <summary>
        /// Each wrapper is created on first access and then reused, so values held on it, such as
        /// an Accept override, persist across reads.
        /// </summary>
        private IOutgoingWebResponseContext cachedOutgoingResponse;
        private IIncomingWebRequestContext cachedIncomingRequest;

        /// <summary>
        /// Gets the incoming HTTP request message.
        /// </summary>
        public IIncomingWebRequestContext IncomingRequest
        {
            get
            {
                if (cachedIncomingRequest == null)
                {
                    cachedIncomingRequest = new WrappedIncomingWebRequestContext(webOperationContext.IncomingRequest);
                }

                return cachedIncomingRequest;
            }
        }

        /// <summary>
        /// Gets the outgoing HTTP response message.
        /// </summary>
        public IOutgoingWebResponseContext OutgoingResponse
        {
            get
            {
                if (cachedOutgoingResponse == null)
                {
                    cachedOutgoingResponse = new WrappedOutgoingWebResponseContext(webOperationContext.OutgoingResponse);
                }

                return cachedOutgoingResponse;
            }
        }

        /// <summary>
        /// No null check; a null context only fails when IncomingRequest or OutgoingResponse is
        /// first read.
        /// </summary>
        public WrappedWebOperationContext(WebOperationContext context)
        {
            webOperationContext = context;
        }
    }
}
