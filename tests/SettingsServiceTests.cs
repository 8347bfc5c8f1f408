/*
 * Checks the settings service and the school repository against the shared SQLite file. Each test
 * starts from emptied tables, seeds rows with TestData's raw SQL helpers, then reads them back
 * through the library. The settings service picks up rows written after it was built, so it reads
 * at call time rather than when it is constructed.
 */
using System.Linq;
using ApplicationDatabaseLibrary;
using ApplicationDatabaseLibrary.Repositories;
using ApplicationDatabaseLibrary.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so tests sharing the database file
    /// can't clear each other's rows mid-run.
    /// </summary>
    [Collection("database")]
    public class SettingsServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with empty schools and
        /// settings tables.
        /// </summary>
        public SettingsServiceTests() => TestData.ResetDatabase();

        [Fact]
        public void MissingRowsGiveTheDefaults()
        {
            var settings = new SettingsService();
            // With no settings rows, the AD setting reads as off and both writeback checks read as
            // on.
            Assert.False(settings.AdSettingEnabled());
            Assert.True(settings.VerifyAttendanceWritebacks());
            Assert.True(settings.VerifyBehaviourWritebacks());
        }

        [Fact]
        public void ZeroAndTrueAreReadAsWritten()
        {
            TestData.SetSetting("verify_attendance_writebacks", "0");
            TestData.SetSetting("verify_behaviour_writebacks", "1");
            TestData.SetSetting("use_default_proxy_settings", "0");
            TestData.SetSetting("proxy_used", "true");
            var settings = new SettingsService();
            Assert.False(settings.VerifyAttendanceWritebacks());
            Assert.True(settings.VerifyBehaviourWritebacks());
            Assert.False(settings.IsUsingDefaultProxySettings());
            Assert.True(settings.IsProxyUsed());

            // The same service instance sees the changed rows. "True" with a capital is expected
            // to read as off, so proxy_used counts only the exact string "true".
            TestData.SetSetting("use_default_proxy_settings", "1");
            TestData.SetSetting("proxy_used", "True");
            Assert.True(settings.IsUsingDefaultProxySettings());
            Assert.False(settings.IsProxyUsed());
        }

        [Fact]
        public void SetAdEnabledSettingStoresTimeOrEmpty()
        {
            var settings = new SettingsService();
            settings.SetAdEnabledSetting(true);   // no row yet: it is added
            Assert.True(settings.AdSettingEnabled());
            settings.SetAdEnabledSetting(false);
            Assert.False(settings.AdSettingEnabled());
        }

        [Fact]
        public void SchoolRepositoryReadsTheSchoolsTable()
        {
            TestData.Sql("INSERT INTO schools (id, licence_key, server, database, name, la_code, establishment_number, phase_of_education) VALUES ('s1','k1','srv','db1','One','100','2000','Primary'), ('s2','k2','srv','db2','Two','100','2001','Secondary');");
            using (var context = new Database().NorvelorContextFactory.Create())
            {
                var repository = new SchoolRepository(context);
                Assert.Equal(2, repository.GetSchoolCount());
                Assert.Equal("Two", repository.FindSchoolById("s2").Name);
                // An unknown id gives null rather than throwing.
                Assert.Null(repository.FindSchoolById("s3"));
                // The ids are sorted before comparing because the repository's order isn't
                // asserted.
                Assert.Equal(new[] { "s1", "s2" }, repository.FindAllSchools().Select(s => s.Id).OrderBy(i => i));
            }
        }
    }
}
