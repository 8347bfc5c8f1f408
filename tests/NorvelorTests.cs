/*
 * Exercises the Norvelor Windows Forms windows end to end against a database that TestData resets.
 * Each test shows real forms, sets controls found by name, and fires their private click handlers
 * through reflection. The constructor wipes the database and inserts two schools, S1 with no
 * server and S2 pointing at the local MySQL database, so that listings and deletions work on fixed
 * rows. Answering runs an action while a timer closes every message box it raises, which turns
 * modal dialogs into a list of texts the tests can compare. Several tests also read posts.log
 * under TestData.Online to check which requests were sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalbeRio.Repositories;
using Norvelor;
using Xunit;

namespace Tests
{
    /// <summary>The Norvelor window (N1-N9): the real forms, their buttons clicked, on the SQLite database.</summary>
    [Collection("database")]
    public class NorvelorTests
    {
        /// <summary>
        /// Folder where posts.log is read and the per-licence mis answer files are written.
        /// </summary>
        static readonly string Online = TestData.Online;

        public NorvelorTests()
        {
            // Makes the test binaries' folder the current directory, so relative paths opened
            // during the test resolve there.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            TestData.ResetDatabase();
            // @p0 takes TestData.MySqlDatabase, the last argument, so S2 names the real MySQL
            // database; S1's NULL server shows as an empty column in the listing.
            TestData.Sql("INSERT INTO schools (id, licence_key, server, database, name, la_code, establishment_number, phase_of_education) VALUES ('S1', 'K1', NULL, 'school', 'Hill', '100', '2000', 'Secondary'), ('S2', 'K2', '127.0.0.1', @p0, 'Vale', '100', '3000', 'Primary');", TestData.MySqlDatabase);
        }

        /// <summary>
        /// Searches child controls recursively; Single throws if the name is missing or appears
        /// twice, so a renamed control fails the test loudly.
        /// </summary>
        static T Control<T>(Form form, string name) where T : System.Windows.Forms.Control => (T) form.Controls.Find(name, true).Single();

        /// <summary>
        /// Invokes a non-public instance event handler with a null sender and empty args, the way a
        /// click would reach it.
        /// </summary>
        static void Handler(Form form, string name) =>
            form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });

        /// <summary>Runs an action, answering each message box it shows; returns the boxes' texts.</summary>
        static List<string> Answering(Action action, DialogResult answer = DialogResult.OK)
        {
            var texts = new List<string>();
            // Depends on the nested MessageBoxForm type and its msgbox_text field in Mono's
            // Windows Forms; field.DeclaringType is then used to pick the open message boxes out
            // of all open forms.
            var field = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A Windows Forms timer ticks through the message loop that a modal MessageBox keeps
            // pumping, so a tick can close the box while action() is still blocked inside Show.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot of OpenForms first, because closing a box changes
                    // that collection during enumeration.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == field.DeclaringType).ToList())
                    {
                        texts.Add((string) field.GetValue(box));
                        // Setting DialogResult before Close makes the blocked MessageBox.Show
                        // return this answer, e.g. Yes to a confirmation.
                        box.DialogResult = answer;
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            // Texts are gathered in the order the boxes appear, so a confirmation followed by an
            // error gives two texts in that order.
            return texts;
        }

        static SchoolsListing Listing()
        {
            var listing = new SchoolsListing();
            // Shown rather than only constructed, so tests read the controls as the visible window
            // has them; callers dispose of it with using.
            listing.Show();
            return listing;
        }

        [Fact]
        public void MainWindowListsTheSchoolsAndRecordsTheProxy()
        {
            using (var listing = Listing())
            {
                var rows = Control<ListView>(listing, "schoolsListView").Items.Cast<ListViewItem>();
                // Each row gives the id, the name and sub-item 5, the server; S1's NULL server
                // gives empty text, hence the trailing space in "S1 Hill ".
                Assert.Equal(new[] { "S1 Hill ", "S2 Vale 127.0.0.1" }, rows.Select(r => r.Text + " " + r.SubItems[1].Text + " " + r.SubItems[5].Text));
            }
            Assert.Equal("false", new Database().getSetting("proxy_used"));
        }

        static AddSchool Filled(string radio, string server, string database, string user, string password, string licence = "L1")
        {
            var form = new AddSchool(null);
            form.Show();
            // The checked radio button selects the MIS type or database driver that the add
            // handler uses.
            Control<RadioButton>(form, radio).Checked = true;
            Control<TextBox>(form, "server").Text = server;
            Control<TextBox>(form, "database").Text = database;
            Control<TextBox>(form, "username").Text = user;
            Control<TextBox>(form, "password").Text = password;
            Control<TextBox>(form, "licence_key").Text = licence;
            return form;
        }

        /// <summary>
        /// Single asserts that the add click shows exactly one message box, and returns that box's
        /// text.
        /// </summary>
        static string Add(AddSchool form) => Answering(() => Handler(form, "addSchoolButton_Click")).Single();

        [Fact]
        public void AddSchoolChecksTheMisThenTheLicenceWhichIsRefused()
        {
            // Puts the store that the symetroRadio login checks: admin/secret gets past the MIS
            // check, while "wrong" does not.
            BelmeBexTests.PutStore();
            // Valid MySQL credentials pass the MIS check, so the refusal comes from the licence
            // step.
            Assert.Equal("Invalid licence key", Add(Filled("mysqlRadio", "127.0.0.1", TestData.MySqlDatabase, TestData.MySqlUser, TestData.MySqlPassword)));
            Assert.Equal("Invalid licence key", Add(Filled("symetroRadio", "srv", "school", "admin", "secret")));
            Assert.Equal("No valid MIS install found with entered credentials", Add(Filled("symetroRadio", "srv", "school", "admin", "wrong")));
            // An empty licence key is caught by the field check before any connection is
            // attempted.
            Assert.Equal("Enter value for each field", Add(Filled("mysqlRadio", "127.0.0.1", TestData.MySqlDatabase, TestData.MySqlUser, TestData.MySqlPassword, "")));
            // One of the last three posts went to /licence/symetro, which shows the symetro
            // licence check reached the online endpoint.
            Assert.Contains(Enumerable.Reverse(File.ReadAllLines(Path.Combine(Online, "posts.log"))).Take(3), l => l.Contains("/licence/symetro"));
        }

        [Fact]
        public void TheCheckedRadioPicksTheDriver()
        {
            // The same server gives a different error for each radio: ibmdb2 still reaches the
            // licence step, oracle surfaces an Access denied text and mssql an Snix_Connect one,
            // so the error shows which driver ran.
            Assert.Equal("Invalid licence key", Add(Filled("ibmdb2Radio", "127.0.0.1", TestData.MySqlDatabase, TestData.MySqlUser, TestData.MySqlPassword)));
            Assert.Contains("Access denied", Add(Filled("oracleRadio", "127.0.0.1", TestData.MySqlDatabase, TestData.MySqlUser, "wrong")));
            Assert.StartsWith("Snix_Connect", Add(Filled("mssqlRadio", "127.0.0.1", TestData.MySqlDatabase, TestData.MySqlUser, "wrong")));
        }

        [Fact]
        public void RemoveSchoolRevokesItAndDeletesTheRow()
        {
            TestData.SetSetting("site_licence_key", "SITEKEY");
            Directory.CreateDirectory(Path.Combine(Online, "mis"));
            // Answer files named after each licence key are read back by the online endpoint; K2's
            // file holds a well-formed answer.
            File.WriteAllText(Path.Combine(Online, "mis", "K2"), "1");
            File.WriteAllText(Path.Combine(Online, "mis", "K1"), "<");   // not XML: S1 stays, S2 still goes
            using (var listing = Listing())
            {
                var list = Control<ListView>(listing, "schoolsListView");
                // With nothing selected, the handler only warns and asks for no confirmation.
                Assert.Equal(new[] { "Please select schools from the list before deleting" }, Answering(() => Handler(listing, "deleteSchoolToolStripMenuItem_Click")));
                list.Items[0].Selected = list.Items[1].Selected = true;
                // After Yes to the confirmation, S2 is removed while S1 fails, which adds exactly
                // one error box, so both texts arrive in this order.
                Assert.Equal(new[] { "Are you sure you want to remove these schools?", "Failed to remove school" }, Answering(() => Handler(listing, "deleteSchoolToolStripMenuItem_Click"), DialogResult.Yes));
                Assert.Equal(new[] { "S1" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
            // The removed school no longer has a licence, and the getter gives an empty string
            // rather than null.
            Assert.Equal("", new Database().getLicenceBySchoolId("S2"));
            // The last post sent went to the generic revoke endpoint.
            Assert.Contains("/register/generic/revoke", File.ReadAllLines(Path.Combine(Online, "posts.log")).Last());
            // Removes the unparsable K1 file so that later tests sharing the folder do not inherit
            // it.
            File.Delete(Path.Combine(Online, "mis", "K1"));
        }

        [Fact]
        public void SiteSettingsAreSavedAndAddSchoolAsksForThemFirst()
        {
            using (var listing = Listing())
            {
                // Adding a school with no site licence key set shows this warning and leaves a
                // SiteSettings window open, which is then found through OpenForms.
                Assert.Equal(new[] { "You must set your site licence key before adding a school" }, Answering(() => Handler(listing, "addSchoolToolStripMenuItem_Click")));
                var site = Application.OpenForms.OfType<SiteSettings>().Single();
                Control<TextBox>(site, "siteLicenceKey").Text = "SITEKEY";
                Control<TextBox>(site, "siteId").Text = "SITE9";
                // PerformClick raises the button's real click, unlike Handler, so the save goes
                // through the form's own event wiring.
                Control<Button>(site, "saveButton").PerformClick();
                // Reopening the site window shows that the saved values are loaded back into a
                // fresh form.
                Handler(listing, "siteToolStripMenuItem_Click");
                var again = Application.OpenForms.OfType<SiteSettings>().Single();
                Assert.Equal("SITEKEY SITE9", Control<TextBox>(again, "siteLicenceKey").Text + " " + Control<TextBox>(again, "siteId").Text);
                again.Close();
            }
            Assert.Equal("SITE9", new Database().getSetting("site_id"));
        }

        [Fact]
        public void NetworkSettingsAreSavedForHttpAndProxy()
        {
            var form = new ProxySettings(null);
            form.Show();
            // A freshly reset database starts with the default proxy in use.
            Assert.True(Control<CheckBox>(form, "useDefaultProxyCheckbox").Checked);
            Control<CheckBox>(form, "useDefaultProxyCheckbox").Checked = false;
            Control<TextBox>(form, "proxyDomain").Text = "http://127.0.0.1:3128";
            Control<TextBox>(form, "proxyUsername").Text = "user";
            Control<TextBox>(form, "proxyPassword").Text = "pass";
            Control<Button>(form, "saveButton").PerformClick();
            var again = new ProxySettings(null);
            again.Show();
            Assert.False(Control<CheckBox>(again, "useDefaultProxyCheckbox").Checked);
            // Proxy reads the saved settings, so any URI is routed through the manual proxy and
            // uses the saved user name.
            Assert.Equal(new Uri("http://127.0.0.1:3128"), new Proxy().GetProxy(new Uri("http://example.test")));
            Assert.Equal("user", ((System.Net.NetworkCredential) new Proxy().Credentials).UserName);
        }

        [Fact]
        public void WritebackSettingsDefaultOnAndStoreOneOrZero()
        {
            var form = new WritebackSettings();
            form.Show();
            Assert.True(Control<CheckBox>(form, "verifyAttendanceCheckbox").Checked);
            Control<CheckBox>(form, "verifyAttendanceCheckbox").Checked = false;
            Control<Button>(form, "saveButton").PerformClick();
            // Checkboxes are stored as "1" or "0": the unchecked attendance box gives "0", while
            // the untouched behaviour box keeps its default "1".
            Assert.Equal("0 1", new Database().getSetting("verify_attendance_writebacks") + " " + new Database().getSetting("verify_behaviour_writebacks"));
            var again = new WritebackSettings();
            again.Show();
            Assert.False(Control<CheckBox>(again, "verifyAttendanceCheckbox").Checked);
            Assert.True(Control<CheckBox>(again, "verifyBehaviourCheckbox").Checked);
        }

        [Fact]
        public void AdSyncSettingStoresTheTimeOrNothing()
        {
            var form = new ActiveDirectorySyncSettings();
            form.Show();
            Control<CheckBox>(form, "activeDirectorySyncCheckbox").Checked = true;
            Control<Button>(form, "saveButton").PerformClick();
            // Checking the box stores a parseable timestamp, and unchecking it stores an empty
            // string rather than removing the setting.
            Assert.True(DateTime.TryParse(new Database().getSetting("ad_enabled_at"), out _));
            var again = new ActiveDirectorySyncSettings();
            again.Show();
            Control<CheckBox>(again, "activeDirectorySyncCheckbox").Checked = false;
            Control<Button>(again, "saveButton").PerformClick();
            Assert.Equal("", new Database().getSetting("ad_enabled_at"));
        }

        [Fact]
        public void RunReportsAndInstallWizardOpen()
        {
            using (var listing = Listing())
            {
                Assert.Equal(new[] { "Please select schools from the list before running a report" }, Answering(() => Handler(listing, "runReportsToolStripMenuItem_Click")));
                // Selecting the first row, S1, opens RunReports showing that school's licence key
                // K1.
                Control<ListView>(listing, "schoolsListView").Items[0].Selected = true;
                Handler(listing, "runReportsToolStripMenuItem_Click");
                var reports = Application.OpenForms.OfType<RunReports>().Single();
                Assert.Equal("K1", Control<Label>(reports, "licenceKeyContentLabel").Text);
                reports.Close();
                Handler(listing, "wizardToolStripMenuItem_Click");
                var wizard = Application.OpenForms.OfType<InstallWizard>().Single();
                Control<TextBox>(wizard, "magicKey").Text = "MAGIC";
                // An unknown magic key shows exactly one error box when Next is clicked.
                Assert.Equal(new[] { "Invalid magic key" }, Answering(() => Control<Button>(wizard, "nextButton").PerformClick()));
                wizard.Close();
            }
        }
    }
}
