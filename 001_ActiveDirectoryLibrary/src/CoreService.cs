/*
 * Holds domain connection settings and checks whether the stored username and password
 * authenticate against the domain. Each ConnectionValid call builds a fresh PrincipalContext
 * through GetPrincipalContext, asks it to validate those same credentials, and disposes it on
 * return.
 */
using System.DirectoryServices.AccountManagement;

namespace ActiveDirectoryLibrary
{
    // Public necessary for the application to be used from outside of the package
    public class CoreService
    {
        private readonly string Host;
        private readonly string Username;
        private readonly string Password;
        private readonly string DomainComponents;

        public CoreService(string host, string username, string password, string domainComponents)
        {
            Host = host;
            Username = username;
            Password = password;
            DomainComponents = domainComponents;
        }

        public bool ConnectionValid()
        {
            using (PrincipalContext principalContext = GetPrincipalContext())
            {
                return principalContext.ValidateCredentials(Username, Password);
            }

        }

        private PrincipalContext GetPrincipalContext()
        {
            // Host is the server to contact and DomainComponents is passed as the container, so
            // binding and validation start from that distinguished name.
            return new PrincipalContext(ContextType.Domain, Host, DomainComponents, Username, Password);
        }
    }
}
