// Stand-in for System.DirectoryServices.AccountManagement, which is not in Mono:
// hands on to an LDAP server (OpenLDAP slapd) through Mono's Novell.Directory.Ldap.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Novell.Directory.Ldap;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// One directory entry, cn=&lt;Name&gt; under the context's container, objectClass inetOrgPerson
    /// (the plain OpenLDAP schemas core, cosine and inetorgperson; no Active Directory schema):
    ///   Name              -> cn (the entry's RDN; changing it renames the entry)
    ///   SamAccountName    -> uid
    ///   UserPrincipalName -> displayName (inetOrgPerson has no logon-name attribute; mail is EmailAddress)
    ///   Description       -> description
    ///   GivenName         -> givenName
    ///   Surname           -> sn (inetOrgPerson requires it)
    ///   EmailAddress      -> mail
    ///   Enabled           -> employeeType: "disabled" means false; "enabled" or absent means true
    ///   Guid              -> entryUUID (operational attribute, set by the server)
    ///   SetPassword       -> userPassword, stored as {SSHA}
    /// </summary>
    public abstract class Principal
    {
        internal static readonly string[] Attributes = { "*", "entryUUID" };
        internal readonly PrincipalContext Context;
        internal string Dn; // null until saved or found
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> Changed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal Principal(PrincipalContext context) => Context = context ?? throw new ArgumentNullException(nameof(context));

        public string Name { get => Get("cn"); set => Set("cn", value); }
        public string SamAccountName { get => Get("uid"); set => Set("uid", value); }
        public string UserPrincipalName { get => Get("displayName"); set => Set("displayName", value); }
        public string Description { get => Get("description"); set => Set("description", value); }
        public Guid? Guid => Get("entryUUID") is string id ? new Guid(id) : (Guid?) null;

        /// <summary>Adds a new entry, or writes the changed attributes of a found one; then reads it back.</summary>
        public void Save() => Context.With(connection =>
        {
            try
            {
                if (Dn == null) Add(connection); else Modify(connection);
            }
            catch (LdapException e) when (e.ResultCode == LdapException.ENTRY_ALREADY_EXISTS)
            {
                throw new PrincipalExistsException($"An object cn={Name} already exists under {Context.Container}.");
            }
            return Load(connection.Read(Dn, Attributes));
        });

        public void Delete() => Context.With(connection =>
        {
            connection.Delete(Stored);
            return Dn = null;
        });

        internal string Stored => Dn ?? throw new InvalidOperationException("The principal is not in the directory.");

        internal string Get(string attribute) => Values.TryGetValue(attribute, out string value) ? value : null;

        internal void Set(string attribute, string value)
        {
            Values[attribute] = value;
            Changed.Add(attribute);
        }

        internal Principal Load(LdapEntry entry)
        {
            Dn = entry.DN;
            Values.Clear();
            Changed.Clear();
            foreach (LdapAttribute attribute in entry.getAttributeSet())
                if (!attribute.Name.Equals("userPassword", StringComparison.OrdinalIgnoreCase)) Values[attribute.Name] = attribute.StringValue;
            return this;
        }

        /// <summary>Sets attribute to value; a null value removes the attribute.</summary>
        internal static LdapModification Replacement(string attribute, string value) =>
            new LdapModification(LdapModification.REPLACE, value == null ? new LdapAttribute(attribute) : new LdapAttribute(attribute, value));

        internal static string Ssha(string password)
        {
            byte[] salt = new byte[8];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(salt);
            using (SHA1 sha1 = SHA1.Create())
                return "{SSHA}" + Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(password).Concat(salt).ToArray()).Concat(salt).ToArray());
        }

        /// <summary>Escapes a value for an LDAP filter; wildcards may stay for query by example.</summary>
        internal static string Escape(string value, bool keepWildcards) => string.Concat(value.Select(c =>
            c == '\\' || c == '(' || c == ')' || c == '\0' || (c == '*' && !keepWildcards) ? $"\\{(int) c:x2}" : c.ToString()));

        private void Add(LdapConnection connection)
        {
            string name = Name ?? throw new InvalidOperationException("A new principal needs a Name.");
            // Logon names are unique in a domain, so a second entry with the same uid is refused too.
            if (SamAccountName != null && Context.FindUsers($"(uid={Escape(SamAccountName, false)})").Count > 0)
                throw new PrincipalExistsException($"An account {SamAccountName} already exists.");
            string dn = $"{LdapDN.escapeRDN("cn=" + name)},{Context.Container}";
            LdapAttributeSet attributes = new LdapAttributeSet();
            attributes.Add(new LdapAttribute("objectClass", "inetOrgPerson"));
            foreach (KeyValuePair<string, string> pair in Values.Where(pair => pair.Value != null))
                attributes.Add(new LdapAttribute(pair.Key, pair.Value));
            connection.Add(new LdapEntry(dn, attributes));
            Dn = dn;
        }

        private void Modify(LdapConnection connection)
        {
            if (Changed.Contains("cn") && Name != null && Name != LdapDN.explodeDN(Dn, true)[0])
            {
                int comma = 0; // the first comma that is not escaped ends the entry's own RDN
                while (Dn[comma] != ',') comma += Dn[comma] == '\\' ? 2 : 1;
                string rdn = LdapDN.escapeRDN("cn=" + Name);
                connection.Rename(Dn, rdn, true);
                Dn = rdn + Dn.Substring(comma);
            }
            LdapModification[] modifications = Changed.Where(attribute => !attribute.Equals("cn", StringComparison.OrdinalIgnoreCase))
                .Select(attribute => Replacement(attribute, Values[attribute])).ToArray();
            if (modifications.Length > 0) connection.Modify(Dn, modifications);
        }
    }

    /// <summary>A user: an inetOrgPerson entry (the attribute mapping is on Principal).</summary>
    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context) : base(context) { }

        public string GivenName { get => Get("givenName"); set => Set("givenName", value); }
        public string Surname { get => Get("sn"); set => Set("sn", value); }
        public string EmailAddress { get => Get("mail"); set => Set("mail", value); }

        /// <summary>Null on a new principal until set; an entry in the directory is enabled unless marked disabled.</summary>
        public bool? Enabled
        {
            get => Get("employeeType") is string state ? state != "disabled" : Dn != null ? true : (bool?) null;
            set => Set("employeeType", value == null ? null : value.Value ? "enabled" : "disabled");
        }

        public void SetPassword(string newPassword) => Context.With(connection =>
        {
            connection.Modify(Stored, Replacement("userPassword", Ssha(newPassword)));
            return true;
        });

        /// <summary>The user whose entryUUID, uid, logon name (displayName) or cn is identityValue; null when none is.</summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string value = Escape(identityValue, false);
            string byGuid = System.Guid.TryParse(identityValue, out Guid guid) ? $"(entryUUID={guid})" : "";
            return context.FindUsers($"(|{byGuid}(uid={value})(displayName={value})(cn={value}))").FirstOrDefault();
        }
    }
}
