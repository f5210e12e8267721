using System.ServiceModel;

namespace Selroto.Web.WebContexts
{
    /// <summary>
    /// This interface provides an abstraction over the WebOperationContext
    /// class. Services can use IWebOperationContext instead of
    /// WebOperationContext in order to make code using WCF easier to test.
    /// </summary>
    public interface IWebOperationContext
    {
        /// <summary>
        /// Gets the IIncomingWebRequestContext instance which can be used to
        /// inspect the incoming WCF request.
        /// </summary>
        IIncomingWebRequestContext IncomingRequest { get; }

        /// <summary>
        /// Gets the IOutgoingWebResponseContext instance which can be used to
        /// read and modify the outgoing WCF response.
        /// </summary>
        IOutgoingWebResponseContext OutgoingResponse { get; }

    }
}
