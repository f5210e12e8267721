using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Selroto.Web.Wcf
{
    /// <summary>
    /// Helper templates for defining Endpoint behaviors.
    /// </summary>
    public abstract class DispatcherBehaviorEndpointServiceBehavior : IServiceBehavior
    {
        /// <summary>
        /// Called once for each EndpointDispatcher of every channel dispatcher while the host
        /// opens. Derived classes change one endpoint at a time here, and the base class does the
        /// walking.
        /// </summary>
        protected abstract void ApplyDispatchBehavior(EndpointDispatcher endpointDispatcher);

        /// <summary>
        /// Provides the ability to pass custom data to binding elements to support the contract implementation.
        /// </summary>
        /// <param name="serviceDescription">The service description of the service.</param>
        /// <param name="serviceHostBase">The host of the service.</param>
        /// <param name="endpoints">The service endpoints.</param>
        /// <param name="bindingParameters">Custom objects to which binding elements have access.</param>
        public void AddBindingParameters(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
            // Empty by design
        }

        /// <summary>
        /// Provides the ability to change run-time property values or insert custom extension objects such as error handlers, message or parameter interceptors, security extensions, and other custom extension objects.
        /// </summary>
        /// <param name="serviceDescription">The service description.</param>
        /// <param name="serviceHostBase">The host that is currently being built.</param>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            // Indexed walk over the host's dispatchers. Entries that are not a ChannelDispatcher
            // are skipped rather than failing.
            for (var index = 0; index < serviceHostBase.ChannelDispatchers.Count; index++)
            {
                var channelDispatcher = serviceHostBase.ChannelDispatchers[index] as ChannelDispatcher;

                if (channelDispatcher != null)
                {
                    // Every endpoint of the dispatcher gets the hook, in the dispatcher's own
                    // order.
                    foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                    {
                        ApplyDispatchBehavior(endpointDispatcher);
                    }
                }
            }
        }

        /// <summary>
        /// Provides the ability to inspect the service host and the service description to confirm that the service can run successfully.
        /// </summary>
        /// <param name="serviceDescription">The service description.</param>
        /// <param name="serviceHostBase">The service host that is currently being constructed.</param>
        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            // Empty by design
        }
    }
}
