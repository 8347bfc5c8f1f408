/*
 * Data model for an organizational unit; null ParentId means no OU parent.
 */
using System;

namespace ActiveDirectoryLibrary.Models
{
    public class OrganizationalUnit
    {
        public Guid? Guid { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
    }
}
