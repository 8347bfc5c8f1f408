/*
 * Lists every domain in the forest that the supplied credentials resolve to, as simple name and
 * mode models. The DirectoryContext property builds a new context on each read, with type Domain
 * and no target name. GetAllDomains uses it to locate a domain, climbs to its forest and copies
 * each domain into a Models.Domain.
 */
using ActiveDirectoryLibrary.Models;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using Domain = ActiveDirectoryLibrary.Models.Domain;

namespace ActiveDirectoryLibrary
{
    public class DomainService
    {
        private readonly string Username;
        private readonly string Password;
        private readonly DirectoryContextType DirectoryContextType;
        /// <summary>
        /// Expression-bodied, so every access constructs a new DirectoryContext rather than sharing
        /// one.
        /// </summary>
        private DirectoryContext DirectoryContext => new DirectoryContext(DirectoryContextType, Username, Password);

        public DomainService(string username, string password)
        {
            Username = username;
            Password = password;

            DirectoryContextType = DirectoryContextType.Domain;
        }

        public List<Domain> GetAllDomains()
        {
            // GetDomain resolves one domain, and Forest.Domains returns all domains of its forest;
            // a forest with three domains yields three list entries.
            DomainCollection domainCollection = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(DirectoryContext).Forest.Domains;
            List<Domain> domains = new List<Domain>();
            foreach (System.DirectoryServices.ActiveDirectory.Domain rawDomain in domainCollection)
            {
                // DomainMode is an enum and is stored by its name through ToString.
                Domain domain = new Domain
                {
                    Name = rawDomain.Name,
                    DomainMode = rawDomain.DomainMode.ToString()
                };
                domains.Add(domain);
            }
            return domains;
        }
    }
}
