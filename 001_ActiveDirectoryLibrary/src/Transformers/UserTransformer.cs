/*
 * Maps between the User model and UserPrincipal in both directions. Transform copies only non-null
 * model fields onto a principal, so a partial model updates just the fields it carries; the
 * context overload starts from a new, unsaved principal that the caller must Save. Password is
 * never applied here. ReverseTransform builds a model from a principal's identity, name, email,
 * logon and enabled values.
 */
using System.DirectoryServices.AccountManagement;
using ActiveDirectoryLibrary.Models;

namespace ActiveDirectoryLibrary.Transformers
{
    class UserTransformer
    {
        public UserPrincipal Transform(PrincipalContext principalContext, User user)
        {
            UserPrincipal userPrincipal = new UserPrincipal(principalContext);
            return Transform(userPrincipal, user);
        }

        public UserPrincipal Transform(UserPrincipal userPrincipal, User user)
        {
            if (user.FirstName != null)
            {
                userPrincipal.GivenName = user.FirstName;
            }

            if (user.LastName != null)
            {
                userPrincipal.Surname = user.LastName;
            }

            if (user.AccountName != null)
            {
                userPrincipal.SamAccountName = user.AccountName;
            }

            if (user.LogonName != null)
            {
                userPrincipal.UserPrincipalName = user.LogonName;
            }

            if (user.Email != null)
            {
                userPrincipal.EmailAddress = user.Email;
            }

            if (user.Description != null)
            {
                userPrincipal.Description = user.Description;
            }

            // The principal's Name is set only when both parts are present; "Jane" and "Doe" give
            // "Jane Doe", while a first name alone leaves Name untouched.
            if (user.FirstName != null && user.LastName != null)
            {
                userPrincipal.Name = $"{user.FirstName} {user.LastName}";
            }

            if (user.Enabled != null)
            {
                // Enabled is nullable on both sides, so the value is assigned as is.
                userPrincipal.Enabled = user.Enabled;
            }

            return userPrincipal;
        }

        /// <summary>
        /// Password, Description, OrganizationalUnitId and PasswordSet are not read back and stay
        /// null in the result.
        /// </summary>
        public User ReverseTransform(UserPrincipal userPrincipal)
        {
            User user = new User
            {
                Guid = userPrincipal.Guid,
                FirstName = userPrincipal.GivenName,
                LastName = userPrincipal.Surname,
                Email = userPrincipal.EmailAddress,
                LogonName = userPrincipal.UserPrincipalName,
                AccountName = userPrincipal.SamAccountName,
                Enabled = userPrincipal.Enabled,
            };

            return user;
        }
    }
}
