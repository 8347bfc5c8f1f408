// Stand-in for Microsoft.ServiceBus.TransportClientEndpointBehavior of the Azure relay client, which
// is not served: an endpoint behaviour that does nothing, as the local address asks
// for no token.
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Microsoft.ServiceBus
{
    public class TransportClientEndpointBehavior : IEndpointBehavior
    {
        public TransportClientEndpointBehavior(TokenProvider tokenProvider) { }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
