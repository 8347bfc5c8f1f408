/*
 * Data model for a directory user that UserTransformer maps to and from UserPrincipal; nullable
 * Guid and flags let null mean unset, which Transform treats as leave unchanged.
 */
using System;

namespace ActiveDirectoryLibrary.Models
{
    public class User
    {
        public Guid? Guid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string LogonName { get; set; }
        public string AccountName { get; set; }
        public string Password { get; set; }
        public string Description { get; set; }
        public string OrganizationalUnitId { get; set; }
        public bool? Enabled { get; set; }
        public bool? PasswordSet { get; set; }
    }
}
