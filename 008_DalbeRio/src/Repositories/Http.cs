/*
 * Sends the process's outgoing HTTP traffic to the remote service: form-encoded POSTs with machine
 * details attached, report uploads, status updates, XML fetches and file downloads. Relative
 * endpoints are joined to a base URL read once from settings.json through NorvelorSettings and
 * then cached; endpoints starting with "http" are used as given. Post reads the proxy mode from
 * Database on every call and turns request failures into an unsuccessful Response with a null
 * body. _useProxy is static and set through useProxy, so it governs every later request.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace DalbeRio.Repositories
{
    public class Http
    {
        /// <summary>
        /// Client used by Post: it turns off Expect: 100-continue so the form body goes in the
        /// first request, and sets a timeout of 20 * 60000 = 1 200 000 ms (20 minutes).
        /// </summary>
        class MyWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri uri)
            {
                ServicePointManager.FindServicePoint(uri).Expect100Continue = false;

                WebRequest w = base.GetWebRequest(uri);
                w.Timeout = 20 * 60000;
                return w;
            }
        }

        /// <summary>
        /// Its default timeout is 5 * 60 * 1000 = 300 000 ms.
        /// </summary>
        public class RenratorWebClient : WebClient
        {
            private int timeout;
            public int Timeout
            {
                get { return timeout; }
                set { timeout = value; }
            }

            public RenratorWebClient() : base()
            {
                this.timeout = 5 * 60 * 1000;
            }

            public RenratorWebClient(int timeout) : base()
            {
                this.timeout = timeout;
            }

            /// <summary>
            /// The timeout is copied when each request is created, so changing Timeout affects only
            /// later requests.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                var result = base.GetWebRequest(address);
                result.Timeout = this.timeout;
                return result;
            }
        }

        /// <summary>
        /// While false, Post and downloadFile set the system proxy on their clients explicitly.
        /// </summary>
        private static bool _useProxy = false;

        /// <summary>
        /// An empty string means "not loaded yet"; a loaded value that is itself empty is reloaded
        /// on every call.
        /// </summary>
        private static string _norvelorEndpoint = "";

        public static void useProxy(bool value) {
            _useProxy = value;
        }

        private static string RenratorEndPoint()
        {
            if (_norvelorEndpoint == "")
            {
                _norvelorEndpoint = NorvelorSettings.Load().norvelorEndpoint;
            }

            return _norvelorEndpoint;
        }


        /// <summary>
        /// Posts the status to symetro/accept/&lt;reportId&gt;. Post adds its machine fields to the
        /// same collection.
        /// </summary>
        public static void statusUpdate(string status, string reportId)
        {
            NameValueCollection data = new NameValueCollection();
            data.Set("status", status);
            Http.Response res = Http.Post("symetro/accept/" + reportId, data);
            Logging.debugNotice("http_client", "Status update body:" + res.body());
        }

        /// <summary>
        /// Same as the two-argument overload, with an added error field.
        /// </summary>
        public static void statusUpdate(string status, string reportId, string errorMessage)
        {
            NameValueCollection data = new NameValueCollection();
            data.Set("status", status);
            data.Set("error", errorMessage);
            Http.Response res = Http.Post("symetro/accept/" + reportId, data);
            Logging.debugNotice("http_client", "Status update body:" + res.body());
        }

        /// <summary>
        /// A rate counter's first NextValue returns 0, so it is read once to prime it, then read
        /// again after a 1 s sleep to get the average over that second, truncated to int. The call
        /// blocks for about one second.
        /// </summary>
        public int GetCpuUsage()
        {
            using (var cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
            {
                cpuCounter.NextValue();
                System.Threading.Thread.Sleep(1000);
                return (int)cpuCounter.NextValue();
            }
        }

        /// <summary>
        /// A new instance reports success false, status code 0 and a null body until its setters
        /// are called.
        /// </summary>
        public class Response
        {
            private bool _success;
            private int _statusCode;
            private string _body;

            public bool successful()
            {
                return _success;
            }

            public int statusCode()
            {
                return _statusCode;
            }

            public string body()
            {
                return _body;
            }

            public void setStatusCode(int code)
            {
                _statusCode = code;
            }

            public void setBody(string value)
            {
                _body = value;
            }

            public void setSuccessful(bool value)
            {
                _success = value;
            }

            /// <summary>
            /// LoadXml throws on a null or non-XML body, so check successful() first.
            /// </summary>
            public XmlDocument getAsXmlDocument()
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(body());
                return xml;
            }
        }

        /*
         * Create an posat request to the provided API endpoint with the given values
         */
        public static Response Post(string endpoint, NameValueCollection postData)
        {
            // A null hostName makes Post use the cached base URL.
            return Post(endpoint, postData, null);
        }

        public static Response Post(string endpoint, NameValueCollection postData, string hostName)
        {
            Response res = new Response();

            // Whole seconds since the Unix epoch in UTC, truncated to int.
            int timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            // Set overwrites existing keys, so callers can't supply their own server_time,
            // machine, os_version, machine_version or app_version.
            postData.Set("server_time", timestamp.ToString());
            postData.Set("machine", Environment.MachineName);
            postData.Set("os_version", Environment.OSVersion.ToString());
            postData.Set("machine_version", Environment.Version.ToString());
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            postData.Set("app_version", Version.getVersionNumber());

            Byte[] response = null;

            try
            {
                using (WebClient client = new MyWebClient())
                {
                    Database db = new Database();

                    // "0" forces the custom Proxy both process-wide, through DefaultWebProxy, and
                    // on this client. Otherwise, when _useProxy is false the client uses the
                    // system proxy. When _useProxy is true the client keeps its default,
                    // WebRequest.DefaultWebProxy.
                    if (db.getSetting("use_default_proxy_settings") == "0")
                    {
                        Console.WriteLine("Using forced proxy");
                        WebRequest.DefaultWebProxy = new Proxy();
                        client.Proxy = new Proxy();
                    }
                    else if (!_useProxy)
                    {
                        Console.WriteLine("Not using proxy for http request");
                        client.Proxy = WebRequest.GetSystemWebProxy();
                    }

                    // The prefix test also matches "https".
                    if (endpoint.StartsWith("http"))
                    {
                        var endpointUri = new Uri(endpoint);
                        ServicePointManager.FindServicePoint(endpointUri).Expect100Continue = false;

                        // UploadValues sends an application/x-www-form-urlencoded POST and throws
                        // WebException on a non-success status, so error replies end up in the
                        // catch below.
                        response = client.UploadValues(endpoint, postData);

                        res.setBody(System.Text.Encoding.UTF8.GetString(response));
                        res.setSuccessful(true);
                    }
                    else
                    {
                        // For example, endpoint "licence/x" with base B gives B/licence/x. A slash
                        // is always inserted, so the base or hostName should not end with one.
                        var endpointUri = new Uri((hostName ?? RenratorEndPoint()) + "/" + endpoint);
                        ServicePointManager.FindServicePoint(endpointUri).Expect100Continue = false;

                        response = client.UploadValues((hostName ?? RenratorEndPoint()) + "/" + endpoint, postData);

                        res.setBody(System.Text.Encoding.UTF8.GetString(response));
                        res.setSuccessful(true);
                    }
                }
            }
            catch (Exception e1)
            {
                Logging.error("renrator symetro coms service", "Post endpoint:" + (hostName ?? RenratorEndPoint()) + "/" + endpoint + "  ********* " + e1.ToString());
                Logging.catchException(e1);
                // The body stays null here, which callers such as Heartbeat must allow for.
                res.setSuccessful(false);
            }

            return res;
        }

        /// <summary>
        /// Wraps the string as the single form field "payload".
        /// </summary>
        public static Response sendStringPayload(string endpoint, string payload)
        {
            NameValueCollection data = new NameValueCollection();
            data.Set("payload", payload);
            return Http.Post(endpoint, data);
        }

        /**
         * HTTP request that sends the prepared report to the inhouse server
         */
        public static void sendJsonReport(string reportData, string misName, string licenceKey, string reportId, string inboundHost, bool isWriteback)
        {
            // Post already turns request failures into a Response, so this catch sees only errors
            // raised before or around the call. The metadata records only whether each argument
            // was non-null, never its value. The Response is not returned to the caller.
            try
            {
                NameValueCollection data = new NameValueCollection();
                data.Add("payload", reportData);
                data.Add("identity", licenceKey);
                data.Add("mis", misName);
                data.Add("report_id", reportId);
                // bool.ToString sends "True" or "False".
                data.Add("is_writeback", isWriteback.ToString());

                Http.Response returned = Http.Post("import", data, inboundHost);
            }
            catch (Exception e1)
            {
                Bugsnag.Metadata meta = new Bugsnag.Metadata();
                meta.AddToTab("location", "http.sendJsonReport");
                meta.AddToTab("payload", reportData != null ? true : false);
                meta.AddToTab("identity", licenceKey != null ? true : false);
                meta.AddToTab("mis", misName != null ? true : false);
                meta.AddToTab("report_id", reportId != null ? true : false);
                meta.AddToTab("is_writeback", isWriteback);
                Logging.catchExceptionWithMeta(e1, meta);
            }
        }

        /**
         * HTTP request that sends the prepared report to the inhouse server
         */
        public static void sendXmlReport(XmlDocument document, string reportName, string licenceKey, string reportId, string inboundHost)
        {
            // Posts the report to "symetro" on inboundHost, or on the base URL when inboundHost is
            // null. Each missing argument is sent as the literal string "null", so all four fields
            // are always present.
            try
            {
                NameValueCollection data = new NameValueCollection();
                if (document != null && document.InnerXml != null)
                {
                    data.Set("payload", document.InnerXml);
                }
                else
                {
                    data.Set("payload", "null");
                }

                if (licenceKey != null)
                {
                    data.Set("identity", licenceKey);
                }
                else
                {
                    data.Set("identity", "null");
                }

                if (reportName != null)
                {
                    data.Set("report", reportName);
                }
                else
                {
                    data.Set("report", "null");
                }

                if (reportId != null)
                {
                    data.Set("report_id", reportId);
                }
                else
                {
                    data.Set("report_id", "null");
                }

                Http.Response res = Http.Post("symetro", data, inboundHost);
            }
            catch (Exception e1)
            {
                Bugsnag.Metadata meta = new Bugsnag.Metadata();
                meta.AddToTab("location", "http.sendXmlReport");
                meta.AddToTab("payload", document.InnerXml != null ? true : false);
                meta.AddToTab("identity", licenceKey != null ? true : false);
                meta.AddToTab("report", reportName != null ? true : false);
                meta.AddToTab("report_id", reportId != null ? true : false);
                Logging.catchExceptionWithMeta(e1, meta);
            }
        }


        /// <summary>
        /// The request URI is appended with no separator, unlike Post. The request uses the default
        /// proxy, not the stored settings. Any failure, including a non-XML reply, is logged and
        /// returns null.
        /// </summary>
        public static XmlDocument getXml(string requestUri)
        {
            string url = RenratorEndPoint() + requestUri;
            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    XmlDocument xml = new XmlDocument();
                    xml.Load(resp.GetResponseStream());

                    return xml;
                }
            }
            catch (Exception e)
            {
                Logging.catchException(e);
                return null;
            }
        }


        public static string downloadFile(string publicPath, string fileName)
        {
            var dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Creates the Renrator and Reports folders if absent; CreateDirectory also creates any
            // missing parent folders.
            var norvelorPath = Directory.CreateDirectory(dataDirectory + "\\Renrator");
            var reportsPaths = Directory.CreateDirectory(dataDirectory + "\\Renrator\\Reports");
            var filePath = dataDirectory + "\\Renrator\\Reports\\" + fileName;
            // The download lands in a fresh GUID-named .RepDef file in the temp folder, and that
            // path is returned, so the caller owns the file.
            string tempPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".RepDef";

            using (WebClient client = new WebClient())
            {
                if (!_useProxy)
                {
                    client.Proxy = WebRequest.GetSystemWebProxy();
                }

                Console.WriteLine("Downloading " + publicPath + " to " + tempPath);

                // There is no catch here, so a WebException or IO error propagates to the caller.
                client.DownloadFile(publicPath, tempPath);
            }

            return tempPath;
        }

        /// <summary>
        /// Looking up Tls11 and Tls12 by name means a framework whose enum lacks a member just gets
        /// false from TryParse. OR-ing keeps every protocol already enabled. The attribute lookup
        /// with [0] throws if the assembly has no TargetFrameworkAttribute.
        /// </summary>
        public static void SetCipher()
        {
            var attribute = (TargetFrameworkAttribute)typeof(Http).Assembly.GetCustomAttributes(typeof(TargetFrameworkAttribute), false)[0];

            SecurityProtocolType protocol;
            if (Enum.TryParse("Tls11", out protocol))
                ServicePointManager.SecurityProtocol |= protocol;
            if (Enum.TryParse("Tls12", out protocol))
                ServicePointManager.SecurityProtocol |= protocol;
        }
    }
}
