/*
 * Adds every configured header that has a non-empty name to each outgoing HTTP reply, and leaves
 * incoming requests untouched. The inspector reads the behavior's collection at reply time, so it
 * uses whatever collection the behavior holds then.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Selroto.Web.Wcf
{
    public class AddHttpResponseHeadersInspector : HttpDispatchMessageInspector
    {

        private readonly AddHttpResponseHeadersBehavior behavior;

        public AddHttpResponseHeadersInspector(AddHttpResponseHeadersBehavior behavior)
        {
            this.behavior = behavior;
        }

        public override object AfterReceiveRequest(
            ref Message request,
            HttpRequestMessageProperty httpRequest,
            IClientChannel channel,
            InstanceContext instanceContext
        )
        {
            // No correlation state is needed, and returning null still lets the base class run
            // BeforeSendReply.
            return null;
        }

        public override void BeforeSendReply(
            ref Message reply,
            HttpResponseMessageProperty httpResponse,
            object correlationState
        )
        {
            foreach (HttpHeaderConfigElement header in behavior.Collection)
            {
                if (!string.IsNullOrEmpty(header.HeaderName))
                {
                    httpResponse.Headers.Add(header.HeaderName, header.HeaderValue);
                }
            }
        }

    }
}
