using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace DownloadManager.UI.WcfLocalhostService
{
    /// <summary>
    /// Lets a browser extension read the local service's replies: each reply allows any origin.
    /// </summary>
    public class MessageInspector : IDispatchMessageInspector
    {
        /// <summary>The same header suits every endpoint, so the endpoint is not kept.</summary>
        public MessageInspector(ServiceEndpoint endpoint)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return new StateMessage { Message = request };
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (!reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out object property))
            {
                property = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, property);
            }

            ((HttpResponseMessageProperty)property).Headers["Access-Control-Allow-Origin"] = "*";
        }
    }
}
