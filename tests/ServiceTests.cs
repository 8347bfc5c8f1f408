/*
 * Runs the code of the comms and recovery services against local online endpoints, which log every
 * request they get as a JSON line in posts.log under TestData.Online. The constructor resets the
 * database with two schools, S1 on the store and S2 on MySQL with the MySQL driver, and turns
 * writeback verification off. It also puts the store and the report definitions in place, and
 * records the length of posts.log in mark. Posts reads only what was written after mark, so each
 * test checks its own requests, and Status and Report pick the latest accept status or report
 * payload from those. Messages are fed straight to acceptMessage, queued as files for the service
 * to poll, or sent through NorvelorReportingDriver.run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using DalbeRio.Repositories;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The comms and recovery services (S, Q) against the online service stand-in, with the real
    /// BelmeBex.exe and AlsaVex.exe started by the service's own classes.
    /// </summary>
    [Collection("database")]
    public class ServiceTests
    {
        static readonly string Online = TestData.Online;
        const string Site = "TESTSITE";
        /// <summary>
        /// A stylesheet that copies the whole input document inside an out element, so reports can
        /// be checked with XPath starting at /out.
        /// </summary>
        const string Xslt = "<xslt><![CDATA[<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><out><xsl:copy-of select=\"/*\"/></out></xsl:template></xsl:stylesheet>]]></xslt>";
        /// <summary>
        /// S1's credentials, which match the store that PutStore writes; they are spliced into
        /// every SYMETRO message.
        /// </summary>
        const string Symetro = "<school_id>S1</school_id><symetro_username>admin</symetro_username><symetro_password>secret</symetro_password>";
        /// <summary>
        /// Byte offset of posts.log when the test began, or 0 if the log did not exist yet.
        /// </summary>
        readonly long mark;

        public ServiceTests()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            TestData.ResetDatabase();
            TestData.Sql("INSERT INTO schools (id, licence_key, server, database, name, la_code, establishment_number, phase_of_education) VALUES ('S1', 'K1', 'srv', 'school', 'School', '1', '2', 'Secondary'), ('S2', 'K2', '127.0.0.1', @p0, 'Generic', '1', '3', 'Primary');", TestData.MySqlDatabase);
            TestData.SetSetting("S2_db_driver", "MySQL");
            TestData.SetSetting("proxy_used", "false");
            TestData.SetSetting("verify_behaviour_writebacks", "0");
            TestData.SetSetting("verify_attendance_writebacks", "0");
            BelmeBexTests.PutStore();
            var reports = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports");
            TestData.PutReports(reports);
            // An empty definition file, used by the theory to check that an empty report ends in
            // error.
            File.WriteAllText(Path.Combine(reports, "empty.RptDef"), "");
            mark = File.Exists(Path.Combine(Online, "posts.log")) ? new FileInfo(Path.Combine(Online, "posts.log")).Length : 0;
        }

        /// <summary>What the stand-in received since the test began: (path, form) pairs.</summary>
        List<(string path, JObject form)> Posts()
        {
            // FileShare.ReadWrite allows reading while the writing side may still have the log
            // open.
            using (var stream = new FileStream(Path.Combine(Online, "posts.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(mark, SeekOrigin.Begin);
                // Each non-empty line is one JSON post; a missing or non-object form becomes an
                // empty JObject, so indexing it gives null rather than throwing.
                return new StreamReader(stream).ReadToEnd().Split('\n').Where(l => l != "").Select(JObject.Parse)
                    .Select(p => ((string) p["path"], p["form"] as JObject ?? new JObject())).ToList();
            }
        }

        /// <summary>
        /// Last picks the most recent status posted for the id, and throws if none was sent.
        /// </summary>
        string Status(string reportId) => (string) Posts().Last(p => p.path == "/symetro/accept/" + reportId).form["status"];
        /// <summary>
        /// Both the /symetro and the /import posts carry their report in a payload field.
        /// </summary>
        string Report() => (string) Posts().Last(p => p.path == "/symetro" || p.path == "/import").form["payload"];

        static void Queue(string folder, string message)
        {
            Directory.CreateDirectory(Path.Combine(Online, folder, Site));
            // Ticks give each queued file a unique name that sorts by time, inside the folder for
            // the test site.
            File.WriteAllText(Path.Combine(Online, folder, Site, DateTime.Now.Ticks + ".xml"), message);
        }

        static void Accept(string message) =>
            DalbeRio.Repositories.Symetro.Message.acceptMessage(new XmlDocument { InnerXml = message }, "srv", "school", "admin", "secret", "K1");

        static void AcceptGeneric(string reportId, string query) =>
            DalbeRio.Repositories.Generic.Message.acceptMessage(new XmlDocument { InnerXml = "<message><report_id>" + reportId + "</report_id><mis>mysql</mis><database_username>"
                + TestData.MySqlUser + "</database_username><database_password>" + TestData.MySqlPassword + "</database_password><report_query>" + query + "</report_query></message>" },
                "127.0.0.1", TestData.MySqlDatabase, "K2");

        /// <summary>Starts the comms service with mono-service for a few seconds; returns its output.</summary>
        static string StartService(int seconds)
        {
            // A fixed lock file path is deleted first, so a lock left behind by an earlier killed
            // run does not stop mono-service from starting.
            var lockFile = Path.Combine(Path.GetTempPath(), "belrorio-test.lock");
            File.Delete(lockFile);
            var start = new ProcessStartInfo("mono-service", "--debug -d:. -l:" + lockFile + " BelroRio.exe")
            { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            // MONO_IOMAP=all lets Mono ignore differences of case and backslashes in paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                // Stderr is drained and discarded so the child never blocks on a full pipe.
                process.StandardError.ReadToEndAsync();
                // The service runs for a fixed time and is then killed, so output holds whatever
                // it printed by then.
                Thread.Sleep(seconds * 1000);
                if (!process.HasExited) process.Kill();
                return output.Result;
            }
        }

        [Fact]
        public void ServiceWithoutSiteIdStartsNoTrain()
        {
            var output = StartService(6);
            Assert.Contains("Checking for updates", output);
            // With no site_id set, the service still checks for updates and sends heartbeats but
            // does not start the train.
            Assert.Contains("Wont start service train, no site id", output);
            Assert.Contains("Sending heartbeat", output);
        }

        [Fact]
        public void ServiceWithSiteAndSchoolPollsTheTrainAndRunsItsMessage()
        {
            TestData.SetSetting("site_id", Site);
            TestData.SetSetting("site_licence_key", "SITEKEY");
            // Queued under queue/TESTSITE, the folder the train polls once site_id is set.
            Queue("queue", "<message>" + Symetro + "<report_id>S1T</report_id><reporting_method>api</reporting_method><type>rooms</type>" + Xslt + "</message>");
            var output = StartService(12);
            Assert.Contains("Starting Norvelor Service Train", output);
            // The site's first post to the sites endpoint carries the site licence key.
            Assert.Equal("SITEKEY", (string) Posts().First(p => p.path == "/v1.0/sites/" + Site).form["site_key"]);
            Assert.Equal("accepted", Status("S1T"));
            Assert.Contains("<Code>LAB</Code>", Report());
        }

        [Fact]
        public void ApiMessageRunsBelmeBexAndPostsTheTransformedReport()
        {
            Accept("<message>" + Symetro + "<report_id>A1</report_id><reporting_method>api</reporting_method><type>rooms</type>" + Xslt + "</message>");
            Assert.Equal("accepted", Status("A1"));
            // The report begins with the wrapping out element followed by the store's rooms.
            Assert.StartsWith("<out><Rooms><Room><ID>1</ID>", Report());
            Assert.Equal("rooms", (string) Posts().Last(p => p.path == "/symetro").form["report"]);
        }

        [Fact]
        public void BatchReportsAreCombinedUnderTheirTagOrName()
        {
            Accept("<message>" + Symetro + "<report_id>B1</report_id><reporting_method>batch_reporting_engine</reporting_method><type>batch</type><reports>"
                + "<report><name>NORVELOR_VERIFY_ACHIEVEMENTS_V1</name><tag>ach</tag><file_name>NORVELOR_VERIFY_ACHIEVEMENTS_V1.RptDef</file_name><parameters></parameters></report>"
                + "<report><name>NORVELOR_VERIFY_BEHAVIOURS_V1</name><tag></tag><file_name>NORVELOR_VERIFY_BEHAVIOURS_V1.RptDef</file_name><parameters></parameters></report>"
                + "<report><name>NORVELOR_VERIFY_BEHAVIOURS_V1</name><tag>none</tag><file_name>NORVELOR_VERIFY_BEHAVIOURS_V1.RptDef</file_name><parameters>"   // no records
                + "&lt;ReportParameters&gt;&lt;Parameter&gt;&lt;PromptText&gt;idgreaterthan&lt;/PromptText&gt;&lt;Values&gt;&lt;Integer&gt;99&lt;/Integer&gt;&lt;/Values&gt;&lt;/Parameter&gt;&lt;/ReportParameters&gt;</parameters></report>"
                + "</reports>" + Xslt + "</message>");
            // Only checks that no error status was posted for B1.
            Assert.DoesNotContain(Posts(), p => p.path == "/symetro/accept/B1" && (string) p.form["status"] == "error");
            var report = new XmlDocument { InnerXml = Report() };
            // The tagged report lands under its tag, ach, and the untagged one under its name; the
            // third, limited to ids above 99, adds no records.
            Assert.Equal(2, report.SelectNodes("/out/response/ach/Record").Count);
            Assert.Equal(2, report.SelectNodes("/out/response/NORVELOR_VERIFY_BEHAVIOURS_V1/Record").Count);
        }

        [Fact]
        public void ReportFileIsLoadedAndRun()
        {
            Accept("<message>" + Symetro + "<report_id>F1</report_id><reporting_method>report</reporting_method><type>beh</type><file_name>NORVELOR_VERIFY_BEHAVIOURS_V1.RptDef</file_name>"
                + "<report_name>NORVELOR_VERIFY_BEHAVIOURS_V1</report_name><report_params></report_params>" + Xslt + "</message>");
            Assert.Equal("accepted", Status("F1"));
            // A single report file run this way puts its records under SuperStarReport.
            Assert.Equal(2, new XmlDocument { InnerXml = Report() }.SelectNodes("/out/SuperStarReport/Record").Count);
        }

        [Theory]
        [InlineData("missing.RptDef")]
        [InlineData("empty.RptDef")]
        public void MissingOrEmptyReportFileEndsInError(string file)
        {
            Accept("<message>" + Symetro + "<report_id>F2</report_id><reporting_method>report</reporting_method><type>beh</type><file_name>" + file + "</file_name>"
                + "<report_name>" + file + "</report_name><report_params></report_params>" + Xslt + "</message>");
            // Both a file that does not exist and an empty definition end with an error status.
            Assert.Equal("error", Status("F2"));
        }

        [Fact]
        public void ReportFilesOutsideTheReportsFolderAreRefused()
        {
            Accept("<message>" + Symetro + "<report_id>F3</report_id><reporting_method>batch_reporting_engine</reporting_method><type>batch</type><reports>"
                + "<report><name>x</name><tag></tag><file_name>../../settings.json</file_name><parameters></parameters></report></reports>" + Xslt + "</message>");
            // A file name that climbs out with .. is refused, and the reason is posted in the
            // error field.
            Assert.Equal("error", Status("F3"));
            Assert.Contains("outside the Reports folder", (string) Posts().Last(p => p.path == "/symetro/accept/F3").form["error"]);
        }

        [Fact]
        public void GenericMessagesRunAlsaVexWithTheSchoolsDriver()
        {
            AcceptGeneric("G1", "SELECT 1 AS a");
            // A plain query gives a results array, while a JSON object of named queries gives
            // results keyed by those names.
            Assert.Equal("{\"results\":[{\"a\":1}]}", Report().Trim());
            AcceptGeneric("G2", "{\"one\":\"SELECT 1 AS a\",\"two\":\"SELECT 'x' AS b\"}");
            Assert.Equal("{\"results\":{\"one\":[{\"a\":1}],\"two\":[{\"b\":\"x\"}]}}", Report());
            Assert.Equal("accepted", Status("G2"));
            AcceptGeneric("G3", "{\"one\":\"SELEC 1\"}");
            // A SQL error comes back in the payload's error field, and the status becomes error.
            Assert.Contains("SQL syntax", (string) JObject.Parse(Report())["error"]);
            Assert.Equal("error", Status("G3"));
        }

        [Fact]
        public void HeartbeatPostsTheSiteAndRunsAMessageInTheReply()
        {
            TestData.SetSetting("site_id", Site);
            Queue("heartbeat", "<message>" + Symetro + "<report_id>H1</report_id><reporting_method>api</reporting_method><type>rooms</type>" + Xslt + "</message>");
            // Runs in-process; the reply from the heartbeat endpoint carries the queued message,
            // which is then run.
            new Heartbeat().sendHeartbeat();
            var heartbeat = new XmlDocument { InnerXml = (string) Posts().First(p => p.path == "/symetro/heartbeat").form["payload"] };
            Assert.Equal(Site, heartbeat.SelectSingleNode("/heartbeat/site_id").InnerText);
            // Both schools' licence keys are listed, in the order K1, K2.
            Assert.Equal("K1,K2", string.Join(",", heartbeat.SelectNodes("//school/licence_key").Cast<XmlNode>().Select(n => n.InnerText)));
            Assert.Equal(2, new Database().getSchoolsCount());   // on a fresh instance too
            Assert.Equal("accepted", Status("H1"));
            Assert.Contains("<Code>LAB</Code>", Report());
        }

        [Fact]
        public void RecoveryServiceRestartsWhenAskedAndReportsMonosError()
        {
            TestData.SetSetting("site_id", Site);
            Directory.CreateDirectory(Path.Combine(Online, "restart"));
            File.WriteAllText(Path.Combine(Online, "restart", Site), "");
            // Stderr is swapped for a StringWriter and restored in finally, so later tests keep
            // the real stream even if Invoke throws.
            var error = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                // Calls the private static check directly instead of waiting for its schedule; the
                // restart file for the site makes it ask for a restart.
                typeof(QuavoRix.QuavoRix).GetMethod("runCheckPendingRestart", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Equal(Site, (string) Posts().Last(p => p.path == "/restart").form["site_id"]);
            // The restart attempt fails with NotImplementedException, and that exception is
            // written to stderr along with the recovery service's name.
            Assert.Contains("NotImplementedException", captured.ToString());
            Assert.Contains("Renrator recovery service", captured.ToString());
        }

        [Fact]
        public void VerifiedBehaviourWritebackAnswersDuplicateTheSecondTime()
        {
            TestData.SetSetting("verify_behaviour_writebacks", "1");
            // A tick-based id keeps each run's writeback unique, so the first write is never a
            // duplicate.
            var id = "W" + DateTime.Now.Ticks;
            // Escape places the behaviour XML into the payload as text rather than as child
            // elements.
            string Write() => NorvelorReportingDriver.run("<message>" + Symetro + "<type>behaviour.write</type><report_id>" + id + "</report_id><payload>"
                + System.Security.SecurityElement.Escape(BelmeBexTests.Behaviour) + "</payload></message>").InnerXml;
            Assert.DoesNotContain("duplicate", Write());
            // With verification on, the same id sent a second time is answered as a duplicate.
            Assert.Contains("<success>TRUE</success><duplicate>TRUE</duplicate>", Write());
            Assert.Contains(Posts(), p => p.path == "/v1.0/writebacks/" + id + "/successful");
        }

        [Fact]
        public void VerifiedAttendanceWritebackIsLogged()
        {
            TestData.SetSetting("verify_attendance_writebacks", "1");
            var reply = NorvelorReportingDriver.run("<message>" + Symetro + "<type>attendance.lesson</type><report_id>L1</report_id><payload>" + System.Security.SecurityElement.Escape("<LessonAttendances><LessonAttendance><StudentID>102</StudentID><EventInstanceID>501</EventInstanceID><AttendanceMark>N</AttendanceMark></LessonAttendance></LessonAttendances>") + "</payload></message>");
            Assert.Contains("<success>TRUE</success>", reply.InnerXml);
            Assert.Contains(Posts(), p => p.path == "/v1.0/schools/S1/attendance-writebacks");
        }

        [Fact]
        public void ForcedProxySettingSendsThroughTheManualProxy()
        {
            // The direct post succeeds; forcing the manual proxy to port 9, where nothing listens,
            // makes the same post fail.
            Assert.True(Http.Post("register/symetro", new NameValueCollection()).successful());
            TestData.SetSetting("use_default_proxy_settings", "0");
            TestData.SetSetting("man_proxy_domain", "http://127.0.0.1:9");
            Assert.False(Http.Post("register/symetro", new NameValueCollection()).successful());
            // With default settings and proxy_used set to true, Proxy builds its URI from the
            // stored scheme, host and port.
            TestData.SetSetting("use_default_proxy_settings", "1");
            TestData.SetSetting("proxy_used", "true");
            TestData.SetSetting("proxy_host", "127.0.0.1");
            TestData.SetSetting("proxy_scheme", "http");
            TestData.SetSetting("proxy_port", "9");
            Assert.Equal(new Uri("http://127.0.0.1:9"), new Proxy().GetProxy(new Uri("http://example.test")));
        }

        [Fact]
        public void RegisterAndLicenceCheckTheirArgumentsAndLicencesAreRefused()
        {
            // Each object missing a required value throws a plain Exception naming that value
            // before sending any request.
            Assert.Equal("Connection type not set", Assert.Throws<Exception>(() => new Register().RevokeSchool()).Message);
            Assert.Equal("School Licence not set", Assert.Throws<Exception>(() => new Register("symetro").School("u", "p")).Message);
            Assert.Equal("Site Licence not set", Assert.Throws<Exception>(() => new Register("symetro", "K1", null).SchoolVerify(null)).Message);
            Assert.Equal("Connection type not set", Assert.Throws<Exception>(() => new Licence().Validate("K1")).Message);
            // The online check refuses the K1 licence.
            Assert.False(new Licence("symetro").Validate("K1").successful());
            Directory.CreateDirectory(Path.Combine(Online, "mis"));
            File.WriteAllText(Path.Combine(Online, "mis", "K2"), "1");
            // With K2's answer file present, FetchSchoolMis returns the endpoint's XML body naming
            // the generic MIS.
            Assert.Equal("<mis><generic>1</generic></mis>", new Register { SchoolLicence = "K2", SiteLicence = "SITEKEY" }.FetchSchoolMis().body());
        }

        [Fact]
        public void DatabaseArgumentsAreEscapedInsideTheirQuotes()
        {
            var escape = typeof(NorvelorDatabaseDriver).GetMethod("escapeArgument", BindingFlags.NonPublic | BindingFlags.Static);
            // Quotes are escaped, a trailing backslash is doubled so it cannot escape the closing
            // quote, a backslash before other characters is kept, and null becomes empty.
            Assert.Equal("a\\\"b", escape.Invoke(null, new object[] { "a\"b" }));
            Assert.Equal("a\\\\", escape.Invoke(null, new object[] { "a\\" }));
            Assert.Equal("a\\b", escape.Invoke(null, new object[] { "a\\b" }));
            Assert.Equal("", escape.Invoke(null, new object[] { null }));
        }
    }
}
