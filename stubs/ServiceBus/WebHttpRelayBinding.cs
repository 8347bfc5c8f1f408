// Stand-in for Microsoft.ServiceBus.WebHttpRelayBinding of the Azure relay client, which is not
// served: WCF's own WebHttpBinding, with the relay's transport (RelayTransport.cs)
// in place of WCF's HTTP transport, listening on the local address.
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceBus
{
    public class WebHttpRelayBinding : WebHttpBinding
    {
        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection elements = base.CreateBindingElements();
            HttpTransportBindingElement http = elements.Find<HttpTransportBindingElement>();
            elements[elements.IndexOf(http)] = new RelayTransportBindingElement(http);
            return elements;
        }
    }
}
