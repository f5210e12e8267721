/*
 * A WCF endpoint behavior that holds the configured header collection. When applied, it adds an
 * inspector that reads that collection to the endpoint's dispatch runtime.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Selroto.Web.Wcf
{
    public class AddHttpResponseHeadersBehavior : DispatcherBehaviorEndpointServiceBehavior
    {
        public HttpHeaderElementCollection Collection { get; set; }

        protected override void ApplyDispatchBehavior(EndpointDispatcher endpointDispatcher)
        {
            var inspector = new AddHttpResponseHeadersInspector(this);
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }
    }
}
