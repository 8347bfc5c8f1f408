/*
 * Converts an LDAP DirectoryEntry into an OrganizationalUnit model, copying its GUID and Name and
 * setting ParentId only when the parent's schema class is organizationalUnit, so units directly
 * under the domain root keep a null parent.
 */
using System;
using System.DirectoryServices;
using ActiveDirectoryLibrary.Models;

namespace ActiveDirectoryLibrary.Transformers
{
    public class OrganizationalUnitTransformer
    {
        public OrganizationalUnit ReverseTransform(DirectoryEntry directoryEntry)
        {
            OrganizationalUnit organizationalUnit = new OrganizationalUnit
            {
                Guid = directoryEntry.Guid,
                Name = (string) directoryEntry.Properties["Name"].Value                
            };
            // Any exception while reading the parent is swallowed, leaving ParentId null instead
            // of failing the whole listing.
            try
            {
                if (directoryEntry.Parent.SchemaEntry.Name == "organizationalUnit")
                {
                    organizationalUnit.ParentId = directoryEntry.Parent.Guid;
                }
            } catch (Exception e) {}

            return organizationalUnit;
        }
    }
}
