/*
 * Loads typed settings from a JSON file, falling back to the defaults a new instance carries when
 * the file is absent. NorvelorSettings is the one shown type; Http reads its norvelorEndpoint once
 * and caches it.
 */
using System.Web.Script.Serialization;
using System.IO;

namespace DalbeRio.Repositories
{
    class NorvelorSettings : AppSettings<NorvelorSettings>
    {
        public string norvelorEndpoint = "https://inbound.vendor.example";
    }

    public class AppSettings<T> where T : new()
    {
        private const string DEFAULT_FILENAME = "settings.json";

        public static T Load(string fileName = DEFAULT_FILENAME)
        {
            var settings = new T();
            // A relative file name resolves against the current working directory. Malformed JSON
            // makes Deserialize throw, and nothing here catches it.
            if (File.Exists(fileName))
                settings = (new JavaScriptSerializer()).Deserialize<T>(File.ReadAllText(fileName));

            return settings;
        }
    }
}
