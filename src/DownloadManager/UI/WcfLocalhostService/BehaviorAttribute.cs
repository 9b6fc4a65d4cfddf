/*
 * Endpoint behavior, usable as an attribute, that attaches a MessageInspector to the dispatch
 * runtime of each endpoint it is applied to. Every other hook is empty.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace DownloadManager.UI.WcfLocalhostService
{
    public class BehaviorAttribute : Attribute, IEndpointBehavior, IOperationBehavior
    {
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Each application adds a new inspector built from that endpoint. Incoming messages
            // for the endpoint then pass through it before reaching the service.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new MessageInspector(endpoint));
        }

        /// <summary>
        /// Left empty, so client proxies using this behavior get no inspector.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        #region IOperationBehavior Members

        /// <summary>
        /// All operation-level hooks are empty, so applying the attribute to an operation changes
        /// nothing.
        /// </summary>
        public void Validate(OperationDescription operationDescription)
        {
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription,
            DispatchOperation dispatchOperation)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void AddBindingParameters(OperationDescription operationDescription,
            BindingParameterCollection bindingParameters)
        {
        }

        #endregion
    }
}
