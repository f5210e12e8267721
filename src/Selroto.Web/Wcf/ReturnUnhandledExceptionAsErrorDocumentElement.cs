using System;
using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Selroto.Web.Wcf
{
    /// <summary>
    /// Class ReturnUnhandledExceptionAsErrorDocumentElement.
    /// </summary>
    public class ReturnUnhandledExceptionAsErrorDocumentElement : BehaviorExtensionElement, IServiceBehavior
    {
        /// <summary>
        /// Gets the type of behavior.
        /// </summary>
        public override Type BehaviorType
        {
            get
            {
                // The configuration element is also the behavior: BehaviorType names this class,
                // and CreateBehavior returns a new instance of it.
                return typeof(ReturnUnhandledExceptionAsErrorDocumentElement);
            }
        }

        /// <summary>
        /// Creates a behavior extension based on the current configuration settings.
        /// </summary>
        /// <returns>A ReturnUnhandledExceptionAsErrorDocumentElement object.</returns>
        protected override object CreateBehavior()
        {
            // Each call returns a fresh instance; there are no configuration properties to copy
            // onto it.
            return new ReturnUnhandledExceptionAsErrorDocumentElement();
        }

        /// <summary>
        /// Provides the ability to pass custom data to binding elements to support the contract implementation.
        /// </summary>
        /// <param name="serviceDescription">The service description of the service.</param>
        /// <param name="serviceHostBase">The host of the service.</param>
        /// <param name="endpoints">The service endpoints.</param>
        /// <param name="bindingParameters">Custom objects to which binding elements have access.</param>
        public void AddBindingParameters(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Provides the ability to change run-time property values or insert custom extension objects such as error handlers, message or parameter interceptors, security extensions, and other custom extension objects.
        /// </summary>
        /// <param name="serviceDescription">The service description.</param>
        /// <param name="serviceHostBase">The host that is currently being built.</param>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
            // One handler instance is shared by every channel dispatcher, so it must not keep
            // per-request state.
            var handler = new ErrorDocumentErrorHandler();
            // Runs while the host opens, after its channel dispatchers exist, so the handler
            // covers every listener. It is appended after any handlers already registered.
            foreach (ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers)
                (dispatcher as ChannelDispatcher).ErrorHandlers.Add(handler);
        }

        /// <summary>
        /// Provides the ability to inspect the service host and the service description to confirm that the service can run successfully.
        /// </summary>
        /// <param name="serviceDescription">The service description.</param>
        /// <param name="serviceHostBase">The service host that is currently being constructed.</param>
        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
        }
    }
}
