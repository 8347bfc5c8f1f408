using System.Collections.Generic;
using System.DirectoryServices;
using ActiveDirectoryLibrary.Models;
using ActiveDirectoryLibrary.Transformers;

namespace ActiveDirectoryLibrary
{
    public class OrganizationalUnitService
    {
        private string Host;
        private string Username;
        private string Password;
        private readonly string DomainComponents;
        private readonly DirectoryEntry DirectoryEntry;
        private readonly OrganizationalUnitTransformer OrganizationalUnitTransformer;

        public OrganizationalUnitService(string host, string username, string password, string domainComponents)
        {
            Host = $"LDAP://{host}";
            Username = username;
            Password = password;
            DomainComponents = domainComponents;
            DirectoryEntry = new DirectoryEntry($"LDAP://{host}/{DomainComponents}", username, password);
            OrganizationalUnitTransformer = new OrganizationalUnitTransformer();
        }

        public List<OrganizationalUnit> GetAllOrganizationalUnits()
        {
            List<OrganizationalUnit> organizationalUnits = new List<OrganizationalUnit>();

            // DirectorySearcher searches the whole subtree by default, so nested units are
            // returned as well as top-level ones.
            using (DirectorySearcher searcher = new DirectorySearcher(DirectoryEntry)
            {
                Filter = "(objectCategory=organizationalUnit)"
            })
            using (SearchResultCollection resultCollection = searcher.FindAll())
            {
                foreach (SearchResult result in resultCollection)
                {
                    // Each entry is disposed right after conversion, so the transformer must read
                    // everything it needs, including the parent, before returning.
                    using (DirectoryEntry entry = result.GetDirectoryEntry())
                    {
                        OrganizationalUnit organizationalUnit = OrganizationalUnitTransformer.ReverseTransform(entry);
                        organizationalUnits.Add(organizationalUnit);
                    }
                }
            }

            return organizationalUnits;
        }

        public DirectoryEntry GetOrganizationalUnitById(string organizationalUnitId)
        {
            // DirectoryEntry binds lazily, so an unknown GUID surfaces only when a property is
            // first read; the caller owns the returned entry and should dispose it.
            DirectoryEntry entry = new DirectoryEntry($"{Host}/<GUID={organizationalUnitId}>", Username, Password);
            return entry;
        }
    }
}
