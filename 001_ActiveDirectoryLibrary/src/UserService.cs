/*
 * Creates, reads, updates and deletes directory users through
 * System.DirectoryServices.AccountManagement. The constructor builds one PrincipalContext rooted
 * at DomainComponents, shared by GetAllUsers, GetUser, UpdateUser, DeleteUser and the
 * single-argument CreateUser. The organizational-unit overloads build their own context whose
 * container is the unit's path followed by DomainComponents, obtained from
 * GetOrganizationalUnitPath. Every result passes through UserTransformer, and creation sets any
 * password only after Save, reporting the outcome in PasswordSet.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using ActiveDirectoryLibrary.Models;
using ActiveDirectoryLibrary.Transformers;

namespace ActiveDirectoryLibrary
{
    // Public necessary for the application to be used from outside of the package
    public class UserService
    {
        private readonly string Host;
        private readonly string Username;
        private readonly string Password;
        private readonly ContextType ContextType;
        private readonly string DomainComponents;
        private readonly PrincipalContext PrincipalContext;
        private readonly UserTransformer UserTransformer;

        public UserService(string host, string username, string password, string domainComponents)
        {
            Host = host;
            Username = username;
            Password = password;
            ContextType = ContextType.Domain;
            DomainComponents = domainComponents;
            PrincipalContext = new PrincipalContext(ContextType, Host, DomainComponents, Username, Password);
            UserTransformer = new UserTransformer();
        }

        public List<User> GetAllUsers()
        {
            // An empty UserPrincipal used as a query-by-example filter matches every user under
            // the context's container.
            PrincipalSearcher searcher = new PrincipalSearcher(new UserPrincipal(PrincipalContext));
            PrincipalSearchResult<Principal> result = searcher.FindAll();

            List<User> users = new List<User>();

            foreach (UserPrincipal rawUser in result)
            {
                // Users without a UserPrincipalName are skipped, so the list can be shorter than
                // the number of matches.
                if (rawUser.UserPrincipalName != null)
                {
                    User user = UserTransformer.ReverseTransform(rawUser);
                    users.Add(user);
                }
            }

            return users;
        }

        public List<User> GetUsersInOrganizationalUnit(DirectoryEntry organizationalUnit)
        {
            string organizationalUnitPath = GetOrganizationalUnitPath(organizationalUnit);
            // For a unit Sales inside Europe the container becomes "OU=Sales,OU=Europe," followed
            // by DomainComponents, limiting the search to that subtree.
            PrincipalSearcher searcher = new PrincipalSearcher(new UserPrincipal(new PrincipalContext(ContextType, Host, $"{organizationalUnitPath},{DomainComponents}", Username, Password)));
            PrincipalSearchResult<Principal> result = searcher.FindAll();

            List<User> users = new List<User>();

            foreach (UserPrincipal rawUser in result)
            {
                if (rawUser.UserPrincipalName != null)
                {
                    User user = UserTransformer.ReverseTransform(rawUser);
                    users.Add(user);
                }
            }

            return users;
        }

        public User CreateUser(User user)
        {
            UserPrincipal userPrincipal = UserTransformer.Transform(PrincipalContext, user);
            // The principal must be saved before the password step; if that step throws, the
            // account still exists and PasswordSet becomes false. With no password given,
            // PasswordSet stays null.
            userPrincipal.Save();
            User createdUser = UserTransformer.ReverseTransform(userPrincipal);

            if (user.Password != null)
            {
                try
                {
                    userPrincipal.SetPassword(user.Password);
                    createdUser.PasswordSet = true;
                }
                catch (Exception)
                {
                    createdUser.PasswordSet = false;
                }
            }

            return createdUser;
        }

        public User CreateUser(User user, DirectoryEntry organizationalUnit)
        {
            string organizationalUnitPath = GetOrganizationalUnitPath(organizationalUnit);
            // Using the unit's path as container makes Save create the account inside that
            // organizational unit.
            var test = new PrincipalContext(ContextType, Host, $"{organizationalUnitPath},{DomainComponents}", Username, Password);
            UserPrincipal userPrincipal = UserTransformer.Transform(test, user);
            userPrincipal.Save();
            User createdUser = UserTransformer.ReverseTransform(userPrincipal);

            if (user.Password != null)
            {
                try
                {
                    var directoryEntry = new DirectoryEntry($"LDAP://{Host}/<GUID={createdUser.Guid.ToString()}>", Username, Password,
                        AuthenticationTypes.Secure);
                    directoryEntry.CommitChanges();
                    string password = user.Password;
                    // Invokes the ADSI SetPassword method on the bound account.
                    directoryEntry.Invoke("SetPassword", new object[] { password });
                    // A lockoutTime of 0 clears any lockout on the account.
                    directoryEntry.Properties["LockOutTime"].Value = 0;
                    directoryEntry.CommitChanges();
                    directoryEntry.Close();
                    createdUser.PasswordSet = true;
                }
                catch (Exception)
                {
                    createdUser.PasswordSet = false;
                }
            }

            return createdUser;
        }

        public User GetUser(string userId)
        {
            // FindByIdentity accepts several identity forms, such as account name, logon name,
            // GUID or distinguished name.
            UserPrincipal existingUserPrincipal = UserPrincipal.FindByIdentity(PrincipalContext, userId);
            return UserTransformer.ReverseTransform(existingUserPrincipal);
        }

        public User UpdateUser(string userId, User user)
        {
            UserPrincipal existingUserPrincipal = UserPrincipal.FindByIdentity(PrincipalContext, userId);
            if (existingUserPrincipal == null)
            {
                return null;
            }
            // Transform edits and returns the same instance, so fields left null in the model keep
            // their stored values, and the reverse mapping reads the saved principal.
            UserPrincipal updatedUserPrincipal = UserTransformer.Transform(existingUserPrincipal, user);
            updatedUserPrincipal.Save();
            User updatedUser = UserTransformer.ReverseTransform(existingUserPrincipal);
            return updatedUser;
        }

        public void DeleteUser(string userId)
        {
            UserPrincipal existingUserPrincipal = UserPrincipal.FindByIdentity(PrincipalContext, userId);
            existingUserPrincipal.Delete();
        }

        /// <summary>
        /// Builds the unit's relative path child first by walking up through parents while each
        /// parent's schema class is organizationalUnit, joining names with commas: "OU=Sales" under
        /// "OU=Europe" gives "OU=Sales,OU=Europe". The walk stops at the first non-unit parent, so
        /// the domain components are left for callers to append.
        /// </summary>
        private string GetOrganizationalUnitPath(DirectoryEntry organizationalUnit)
        {
            List<string> paths = new List<string>();
            paths.Add(organizationalUnit.Name);

            while (organizationalUnit.Parent.SchemaEntry.Name == "organizationalUnit")
            {
                try
                {
                    paths.Add(organizationalUnit.Parent.Name);
                    organizationalUnit = organizationalUnit.Parent;
                } catch (Exception e) {}
            }

            return String.Join(",", paths.ToArray());
        }
    }
}
