// Stand-in for System.DirectoryServices.AccountManagement, which is not in Mono:
// hands on to an LDAP server (OpenLDAP slapd) through Mono's Novell.Directory.Ldap.
using System.Collections.Generic;
using System.Security.Authentication;
using Novell.Directory.Ldap;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Domain = 1 }

    /// <summary>
    /// A server ("host" or "host:port", port 389 when none is given), the container the principals
    /// live under, and the account every operation binds as. An account name is a DN, or else a
    /// name looked up (anonymously) under the container by uid, mail or displayName.
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        internal readonly string Container;
        private readonly string host, userName, password;
        private readonly int port = 389;

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            int colon = name.LastIndexOf(':');
            host = colon < 0 ? name : name.Substring(0, colon);
            if (colon >= 0) port = int.Parse(name.Substring(colon + 1));
            Container = container;
            this.userName = userName;
            this.password = password;
        }

        /// <summary>An LDAP simple bind as userName; false when the name is unknown or the password wrong.</summary>
        public bool ValidateCredentials(string userName, string password)
        {
            // An empty password would make the simple bind anonymous, which the server accepts.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)) return false;
            try
            {
                return Bound(userName, password, connection => true);
            }
            catch (AuthenticationException)
            {
                return false;
            }
        }

        /// <summary>Nothing to release: the connections below are shared by every context.</summary>
        public void Dispose() { }

        /// <summary>Runs work on a connection bound as the context's account (anonymous when it has none).</summary>
        internal T With<T>(Func<LdapConnection, T> work) => Bound(userName, password, work);

        // One connection per server, kept open and bound again for each operation: closing one makes
        // the LDAP library's reader thread die of an unhandled ObjectDisposedException under Mono.
        private static readonly Dictionary<string, LdapConnection> Connections = new Dictionary<string, LdapConnection>();

        private T Bound<T>(string name, string secret, Func<LdapConnection, T> work)
        {
            lock (Connections)
            {
                string key = host + ":" + port;
                if (!Connections.TryGetValue(key, out LdapConnection connection) || !connection.Connected)
                {
                    connection = new LdapConnection();
                    connection.Connect(host, port);
                    Connections[key] = connection;
                }
                try
                {
                    connection.Bind(3, null, (string) null);
                    if (!string.IsNullOrEmpty(name))
                    {
                        string dn = FindDn(connection, name) ?? throw new AuthenticationException($"No account {name} under {Container}.");
                        connection.Bind(3, dn, secret);
                    }
                    return work(connection);
                }
                catch (LdapException e) when (e.ResultCode == LdapException.INVALID_CREDENTIALS)
                {
                    throw new AuthenticationException("The user name or password is incorrect.", e);
                }
                catch (LdapException e) when (e.ResultCode == LdapException.CONNECT_ERROR || e.ResultCode == LdapException.SERVER_DOWN)
                {
                    Connections.Remove(key);
                    throw;
                }
            }
        }

        /// <summary>Every inetOrgPerson at or below the container that also matches filter (may be empty).</summary>
        internal List<UserPrincipal> FindUsers(string filter) => With(connection =>
        {
            LdapSearchResults results = connection.Search(Container, LdapConnection.SCOPE_SUB,
                $"(&(objectClass=inetOrgPerson){filter})", Principal.Attributes, false);
            List<UserPrincipal> users = new List<UserPrincipal>();
            while (results.hasMore()) users.Add((UserPrincipal) new UserPrincipal(this).Load(results.next()));
            return users;
        });

        private string FindDn(LdapConnection unbound, string name)
        {
            if (name.Contains("=")) return name;
            string value = Principal.Escape(name, false);
            LdapSearchResults results = unbound.Search(Container, LdapConnection.SCOPE_SUB,
                $"(|(uid={value})(mail={value})(displayName={value}))", new[] { "1.1" }, false);
            return results.hasMore() ? results.next().DN : null;
        }
    }
}
