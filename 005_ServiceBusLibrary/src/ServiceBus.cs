/*
 * Opens a relay listener for AzureServiceBus at a URI built from a fixed namespace, a fixed path
 * and the site key. The listener authenticates with a shared access signature token.
 */
using Microsoft.ServiceBus;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace ServiceBusLibrary
{
    public class ServiceBus
    {
        private readonly Uri ServiceBusUri;
        private readonly TokenProvider TokenProvider;

        private readonly string ServiceNamespace = "sample-relay-test";
        private readonly string ServicePath = "edusync";
        private readonly string KeyName = "RootManageSharedAccessKey";
        private readonly string SharedAccessKey = "<shared-access-key>";

        public ServiceBus(string SiteKey)
        {
            // A site key of abc yields the relay path edusync/abc over https within the fixed
            // namespace.
            ServiceBusUri = ServiceBusEnvironment.CreateServiceUri("https", ServiceNamespace, ServicePath + "/" + SiteKey);
            TokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(KeyName, SharedAccessKey);
        }

        public ServiceHost Listen()
        {
            var Binding = new WebHttpRelayBinding();

            var Host = new ServiceHost(typeof(AzureServiceBus));

            var Endpoint = Host.AddServiceEndpoint(typeof(ServiceBusContract), Binding, ServiceBusUri);

            Endpoint.Behaviors.Add(new TransportClientEndpointBehavior(TokenProvider));
            // WebHttpBehavior is needed so that the WebGet and WebInvoke templates on the contract
            // route incoming requests.
            Endpoint.Behaviors.Add(new WebHttpBehavior());

            // The opened host is returned, so the caller controls its lifetime and must close it
            // to stop listening.
            Host.Open();
            return Host;
        }
    }
}
