// Stand-in for Microsoft.ServiceBus.WebHttpRelayBinding of the Azure relay client, which is not
// served (STANDINS.md H5): WCF's own WebHttpBinding, listening on the local address.
using System.ServiceModel;

namespace Microsoft.ServiceBus
{
    public class WebHttpRelayBinding : WebHttpBinding
    {
    }
}
