/*
 * Supplies a proxy address and credentials to HTTP clients from stored settings, querying Database
 * afresh on each property read or GetProxy call so setting changes apply to the next request. When
 * use_default_proxy_settings is "0" it uses the manual domain, username and password. Otherwise it
 * builds a proxy from the scheme, host and port settings if proxy_used is "true", and goes direct
 * if not.
 */
using System;
using System.Net;

namespace DalbeRio.Repositories
{
    public class Proxy : IWebProxy
    {
        #region IWebProxy Members

        public ICredentials Credentials
        {
            get
            {
                Database database = new Database();

                // Outside manual mode it returns the process user's default credentials.
                if (database.getSetting("use_default_proxy_settings") == "0")
                {
                    var username = database.getSetting("man_proxy_username");
                    var password = database.getSetting("man_proxy_password");
                    return new NetworkCredential(username, password);
                }
                else
                {
                    return CredentialCache.DefaultCredentials;
                }
            }
            set
            {
                // I am doing no work here, but this is a good chance
                // to store credentials inside the class
            }
        }

        public Uri GetProxy(Uri destination)
        {
            Database database = new Database();
            if (database.getSetting("use_default_proxy_settings") == "0")
            {
                var domain = database.getSetting("man_proxy_domain");
                Logging.notice("renrator symetro coms service", "Using proxy: " + domain);
                // new Uri throws UriFormatException when man_proxy_domain is empty or is not an
                // absolute URI.
                return new Uri(domain);
            }
            else
            {
                if (database.getSetting("proxy_used") == "true")
                {
                    return new Uri(Proxy.proxyUrl(database));
                }
                else
                {
                    // Returning the destination itself tells the caller to connect directly.
                    return destination;
                }
            }
        }

        /// <summary>
        /// Nothing is bypassed, so every host, local ones included, goes through GetProxy.
        /// </summary>
        public bool IsBypassed(Uri host)
        {
            return false;
        }

        #endregion

        public static string proxyUrl(Database database)
        {
            return database.getSetting("proxy_scheme") + "://" + database.getSetting("proxy_host") + ":" + database.getSetting("proxy_port");
        }
    }
}
