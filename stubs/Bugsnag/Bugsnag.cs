// Stand-in for the Bugsnag 1.x error-reporting client: a report is written to
// standard error, with its metadata; nothing is sent over the network.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bugsnag
{
    public class Metadata
    {
        internal readonly List<KeyValuePair<string, object>> Tabs = new List<KeyValuePair<string, object>>();

        public void AddToTab(string tabName, object data)
        {
            Tabs.Add(new KeyValuePair<string, object>(tabName, data));
        }
    }
}

namespace Bugsnag.Clients
{
    public class BaseClient
    {
        /// <summary>
        /// The API key is ignored in this stub, whereas the Bugsnag client sends it with each
        /// report.
        /// </summary>
        public BaseClient(string apiKey)
        {
        }

        public void Notify(Exception exception)
        {
            Notify(exception, new Metadata());
        }

        public void Notify(Exception exception, Metadata metadata)
        {
            var report = "Error report: " + exception;
            foreach (var tab in metadata.Tabs)
                report += Environment.NewLine + "  " + tab.Key + ": " + tab.Value;
            Console.Error.WriteLine(report);
        }

        public Task NotifyAsync(Exception exception, Metadata metadata)
        {
            Notify(exception, metadata);
            return Task.CompletedTask;
        }
    }
}
