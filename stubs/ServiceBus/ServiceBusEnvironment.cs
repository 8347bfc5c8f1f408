// Stand-in for Microsoft.ServiceBus.ServiceBusEnvironment of the Azure relay client, which is not
// served: a relay address becomes an address on this machine.
using System;

namespace Microsoft.ServiceBus
{
    public static class ServiceBusEnvironment
    {
        /// <summary>
        /// http://127.0.0.1:&lt;port&gt;/&lt;serviceNamespace&gt;/&lt;servicePath&gt;/, the port from the
        /// setting NORVELOR_RELAY_PORT (an environment variable; 9351 when unset). The scheme is not
        /// used: the link is served over plain HTTP on the loopback address.
        /// </summary>
        public static Uri CreateServiceUri(string scheme, string serviceNamespace, string servicePath)
        {
            string port = Environment.GetEnvironmentVariable("NORVELOR_RELAY_PORT");
            return new UriBuilder("http", "127.0.0.1", string.IsNullOrEmpty(port) ? 9351 : int.Parse(port),
                serviceNamespace + "/" + servicePath.Trim('/') + "/").Uri;
        }
    }
}
