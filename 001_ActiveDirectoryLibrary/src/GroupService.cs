/*
 * Declares an internal class with four parameterless void methods, each with an empty body.
 */
using System.DirectoryServices.AccountManagement;

namespace ActiveDirectoryLibrary
{
    class GroupService
    {
        public void GetAllGroups()
        {
        }

        public void GetAllGroupUsers()
        {
        }

        public void CreateGroupUser()
        {
        }

        public void DeleteGroupUser()
        {
        }
    }
}
