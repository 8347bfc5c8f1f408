using System;
using SYMETRO.Entities;

namespace SYMETROInterface
{
    public class LoginHelper
    {
        /// <summary>
        /// Logs in to the SYMETRO database with the user's name and password; false when the host
        /// refuses the login or fails while checking it.
        /// </summary>
        public static bool SIMSlogin(string server, string database, string user, string password)
        {
            try
            {
                return Cache.Login(server, database, user, password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ends the current SYMETRO session; nothing happens when no one is logged in.
        /// </summary>
        public static void Logout()
        {
            Cache.Logout();
        }
    }
}
