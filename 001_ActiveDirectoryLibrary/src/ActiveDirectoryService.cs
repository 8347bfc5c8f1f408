/*
 * Declares an internal class with two parameterless void methods whose bodies are empty.
 */
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace ActiveDirectoryLibrary
{
    class ActiveDirectoryService
    {
        public void GetAllDomains()
        {
        }

        public void GetOrganisationUnits()
        {
        }
    }
}
