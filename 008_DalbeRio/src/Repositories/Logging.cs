/*
 * Reports exceptions to Bugsnag with this site's id attached, and writes notices and errors to the
 * console. Both catch methods look up site_id through Database, which opens the SQLite file, so
 * logging an exception depends on that file being reachable.
 */
using System;
using Bugsnag.Clients;
using Bugsnag;

namespace DalbeRio.Repositories
{
    public class Logging
    {
        public static BaseClient getLogger()
        {
            // Creates a new client on every call.
            return new BaseClient("YOUR_BUGSNAG_API_KEY");
        }

        public static void catchException(Exception e)
        {
            Console.WriteLine("Exception: " + e.ToString());

            Database database = new Database();

            Bugsnag.Metadata meta = new Metadata();
            // getSetting returns an empty string when no site_id is stored, so the tab is then
            // empty.
            meta.AddToTab("site", database.getSetting("site_id"));
            Logging.getLogger().NotifyAsync(e, meta);

            Logging.error("dalberio", e.ToString());
        }

        /// <summary>
        /// Adds the site tab to the caller's metadata object, so that object is modified.
        /// </summary>
        public static void catchExceptionWithMeta(Exception e, Bugsnag.Metadata meta)
        {
            Console.WriteLine("Exception: " + e.ToString());

            Database database = new Database();
            meta.AddToTab("site", database.getSetting("site_id"));

            Logging.getLogger().NotifyAsync(e, meta);

            Logging.error("dalberio", e.ToString());
        }

        public static void notice(string identifier, string message)
        {
            Console.WriteLine("Notice: " + identifier + " - " + message);
        }

        /// <summary>
        /// The body is empty, so debug notices produce no output.
        /// </summary>
        public static void debugNotice(string identifier, string message)
        {
        }

        /// <summary>
        /// The message is printed only when verbose is true.
        /// </summary>
        public static void verboseNotice(string identifier, string message, bool verbose)
        {
            if (verbose)
            {
                Console.WriteLine("Notice: " + identifier + " - " + message);
            }
        }

        public static void error(string identifier, string message)
        {
            Console.WriteLine("Error: " + identifier + " - " + message);
        }
    }
}
