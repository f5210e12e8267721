using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Selroto.Web.Wcf
{
    /// <summary>
    ///     This presents a simpler interface for inspecting outgoing and incoming messages
    ///     that contains a HTTP component.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Interface for "before sending a reply message" and "after receiving a request message"
    ///         has been simplified to deal directly with HTTP instead of the more general notion of
    ///         messages in WCF. 
    ///     </para>
    ///     <para>
    ///         Messages that are not HTTP will not have the following
    ///         method invoked: <code>BeforeSendReply</code>.
    ///     </para>
    /// </remarks>
    public abstract class HttpDispatchMessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// Private marker type, so no correlation object from a derived class can ever be mistaken
        /// for "not HTTP".
        /// </summary>
        private struct InvalidHttpRequest
        {
            public static readonly InvalidHttpRequest Value = new InvalidHttpRequest();
        }

        /// <summary>
        /// Inspects incoming requests and can be used to manipulate the request before 
        /// Wcf invokes the service method.
        /// </summary>
        /// <param name="request">The http request</param>
        /// <param name="httpRequest">The http part of the request</param>
        /// <param name="channel">The channel</param>
        /// <param name="instanceContext">The context of the instance</param>
        /// <returns>An <b>optional</b> object</returns>
        /// <remarks>
        ///     The object returned from this method need not be used for anything and can be <b>null</b>.
        ///     The object can be used to communicate some status between this method and
        ///     <see cref="BeforeSendReply(ref Message, HttpResponseMessageProperty, object)"/>.
        /// </remarks>
        public abstract object AfterReceiveRequest(
            ref Message request,
            HttpRequestMessageProperty httpRequest,
            IClientChannel channel,
            InstanceContext instanceContext
        );

        /// <summary>
        /// Inspect outgoing replies...
        /// </summary>
        /// <param name="reply">The http reply</param>
        /// <param name="httpResponse">The http part</param>
        /// <param name="correlationState">The state used in the <see cref="AfterReceiveRequest(ref Message, HttpRequestMessageProperty, IClientChannel, InstanceContext)"/> method</param>
        public abstract void BeforeSendReply(
            ref Message reply,
            HttpResponseMessageProperty httpResponse,
            object correlationState
        );

        #region IDispatchMessageInspector

        /// <summary>
        /// Dispatches to the HTTP-aware overload only when the request carries an HTTP property;
        /// otherwise returns the marker so the reply is skipped.
        /// </summary>
        public object AfterReceiveRequest(
            ref Message request,
            IClientChannel channel,
            InstanceContext instanceContext)
        {
            HttpRequestMessageProperty httpRequest;
            if (request.Properties.ContainsKey(HttpRequestMessageProperty.Name))
            {
                httpRequest = (HttpRequestMessageProperty) request.Properties[HttpRequestMessageProperty.Name];
                return AfterReceiveRequest(
                    ref request,
                    httpRequest,
                    channel,
                    instanceContext
                );
            }
            else
            {
                // Not an HTTP request; mark it so the reply is left untouched.
                return InvalidHttpRequest.Value;
            }
        }

        /// <summary>
        /// A null correlation state still counts as HTTP, because derived inspectors may return
        /// null from AfterReceiveRequest.
        /// </summary>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Skip requests that were not HTTP requests
            if (correlationState == null || !(correlationState is InvalidHttpRequest))
            {
                HttpResponseMessageProperty messageProperty;
                // When returning an error... the message properties doesn't appear to be set
                // so we must create a new one (and set it later on).
                if (reply.Properties.ContainsKey(HttpResponseMessageProperty.Name))
                {
                    messageProperty = (HttpResponseMessageProperty) reply.Properties[HttpResponseMessageProperty.Name];
                }  
                else
                {
                    // The new property is added to the reply before the derived class runs, so any
                    // headers it sets are actually sent.
                    messageProperty = new HttpResponseMessageProperty();
                    reply.Properties.Add(HttpResponseMessageProperty.Name, messageProperty);
                }
                BeforeSendReply(
                    ref reply, 
                    messageProperty, 
                    correlationState
                );
            }
        }

        #endregion
    }
}
