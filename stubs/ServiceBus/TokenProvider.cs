// Stand-in for Microsoft.ServiceBus.TokenProvider of the Azure relay client, which is not served:
// inert, as the local address asks for no token.
namespace Microsoft.ServiceBus
{
    public class TokenProvider
    {
        private TokenProvider() { }

        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string keyName, string sharedAccessKey) => new TokenProvider();
    }
}
