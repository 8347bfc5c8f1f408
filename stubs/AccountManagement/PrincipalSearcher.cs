// Stand-in for System.DirectoryServices.AccountManagement, which is not in Mono:
// hands on to an LDAP server (OpenLDAP slapd) through Mono's Novell.Directory.Ldap.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>Query by example: the users under the example's container that match every attribute
    /// set on the example (a * in a value is a wildcard); an empty example matches them all.</summary>
    public class PrincipalSearcher
    {
        private readonly Principal queryFilter;

        public PrincipalSearcher(Principal queryFilter) => this.queryFilter = queryFilter ?? throw new ArgumentNullException(nameof(queryFilter));

        public PrincipalSearchResult<Principal> FindAll()
        {
            string filter = string.Concat(queryFilter.Changed.Select(attribute => queryFilter.Values[attribute] is string value
                ? attribute == "employeeType" && value == "enabled" ? "(!(employeeType=disabled))" // absent also means enabled
                : $"({attribute}={Principal.Escape(value, true)})" : ""));
            return new PrincipalSearchResult<Principal>(queryFilter.Context.FindUsers(filter));
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> items;

        internal PrincipalSearchResult(IEnumerable<T> items) => this.items = items;

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PrincipalExistsException : Exception
    {
        internal PrincipalExistsException(string message) : base(message) { }
    }
}
