/*
 * Holds one NorvelorContextFactory, built on construction, for callers such as SettingsService to
 * open contexts.
 */
using ApplicationDatabaseLibrary.Factories;

namespace ApplicationDatabaseLibrary
{
    public class Database
    {
        public NorvelorContextFactory NorvelorContextFactory { get; }

        public Database()
        {
            NorvelorContextFactory = new NorvelorContextFactory();
        }
    }
}
