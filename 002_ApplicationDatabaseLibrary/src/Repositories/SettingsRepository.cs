/*
 * Read-only lookups over Settings on the caller's context.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationDatabaseLibrary.Models;

namespace ApplicationDatabaseLibrary.Repositories
{
    public class SettingsRepository : BaseRepository
    {
        public SettingsRepository(NorvelorContext norvelorContext) : base(norvelorContext)
        {
        }

        public IEnumerable<Setting> GetAllSettings()
        {
            // ToList runs the query at once, so the result stays usable after the context is
            // disposed.
            return NorvelorContext.Settings.ToList();
        }

        public Setting GetSettingByKey(string type)
        {
            // Gives null when no row has this Type; Type is the key, so at most one row matches.
            return NorvelorContext.Settings.Where(
                setting => setting.Type == type).FirstOrDefault();
        }
    }
}
