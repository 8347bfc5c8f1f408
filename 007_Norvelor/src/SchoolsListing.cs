/*
 * Lists the locally stored schools in a details grid and handles the menu actions that act on
 * them. On load it prepares the local SQLite store, records whether the system proxy applies to
 * outbound requests, then reads each school row into the list through AddSchoolToList. Removing
 * schools reuses one Register instance for each selected row: it loads the site and school
 * licences, asks for the school's MIS type, revokes the school, and only then drops the row and
 * the record. The other menu items open settings, add-school, report and wizard forms, most of
 * which receive this form as their first argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Windows.Forms;
using DalbeRio;
using System.Net;
using DalbeRio.Repositories;
using System.Xml;

namespace Norvelor
{
    public partial class SchoolsListing : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created once in the constructor and shared by every delete, so SiteLicence,
        /// SchoolLicence and ConnectionType carry over from one school to the next unless they are
        /// set again first.
        /// </summary>
        private Register RegisterRepository { get; set; }

        public SchoolsListing()
        {
            InitializeComponent();

            this.RegisterRepository = new Register();
            // Runs at construction, before the load handler or any menu action can send a request
            // through RegisterRepository.
            DalbeRio.Repositories.Http.SetCipher();
        }

        private void SchoolsListing_Load(object sender, EventArgs e)
        {

            Database databaseRepository = new Database();
            // Runs before the proxy settings are written and before the school query, so both come
            // after it on every load.
            databaseRepository.createDatabaseSchema();

            // Update proxy details.
            Uri proxyURL = WebRequest.GetSystemWebProxy().GetProxy(new Uri("https://relay.example"));

            // When no proxy applies, GetProxy returns the destination URI itself, so its host
            // equals the probe host. For example, a proxy at proxy.local:8080 stores proxy_used
            // "true", host "proxy.local", scheme "http" and port "8080".
            if (proxyURL.Host == "relay.example")
            {
                databaseRepository.updateSetting("proxy_used", "false");
            }
            else
            {
                databaseRepository.updateSetting("proxy_used", "true");
                databaseRepository.updateSetting("proxy_host", proxyURL.Host);
                databaseRepository.updateSetting("proxy_scheme", proxyURL.Scheme);
                databaseRepository.updateSetting("proxy_port", proxyURL.Port.ToString());
            }

            // Rows are added in reader order, but the list sorts ascending by item Text, which is
            // the ID. The sort compares text, so "10" is placed before "9".
            SQLiteDataReader schools = databaseRepository.getSchools();

            while (schools.Read())
            {
                // GetString and GetDateTime throw on NULL or mistyped columns, so every listed
                // column but the nullable server must hold a value for the load to finish.
                this.AddSchoolToList(
                    schools.GetString(schools.GetOrdinal("id")),
                    schools.GetString(schools.GetOrdinal("name")),
                    schools.GetString(schools.GetOrdinal("la_code")),
                    schools.GetString(schools.GetOrdinal("establishment_number")),
                    schools.GetString(schools.GetOrdinal("phase_of_education")),
                    schools["server"] as string,
                    schools.GetString(schools.GetOrdinal("database")),
                    schools.GetDateTime(schools.GetOrdinal("created_at"))
                );
            }
            schools.Close();
        }

        /// <summary>
        /// The sub-items are appended in the designer's column order: ID, name, LA code,
        /// establishment, phase, server, database, created at. The updatedAt argument fills the
        /// "Created at" column.
        /// </summary>
        public void AddSchoolToList(string schoolId, string schoolName, string lacode, string establishment, string phase, string server, string database, DateTime updatedAt)
        {
            ListViewItem row = new ListViewItem();
            row.Text = schoolId;
            // Text and Tag both hold the ID. The delete and report handlers read it back from
            // Text.
            row.Tag = schoolId;

            ListViewItem.ListViewSubItem schoolNameSubItem = new ListViewItem.ListViewSubItem();
            schoolNameSubItem.Text = schoolName;
            row.SubItems.Add(schoolNameSubItem);

            ListViewItem.ListViewSubItem lacodeSubItem = new ListViewItem.ListViewSubItem();
            lacodeSubItem.Text = lacode;
            row.SubItems.Add(lacodeSubItem);

            ListViewItem.ListViewSubItem establishmentSubItem = new ListViewItem.ListViewSubItem();
            establishmentSubItem.Text = establishment;
            row.SubItems.Add(establishmentSubItem);

            ListViewItem.ListViewSubItem phaseSubItem = new ListViewItem.ListViewSubItem();
            phaseSubItem.Text = phase;
            row.SubItems.Add(phaseSubItem);

            ListViewItem.ListViewSubItem serverSubItem = new ListViewItem.ListViewSubItem();
            serverSubItem.Text = server;
            row.SubItems.Add(serverSubItem);

            ListViewItem.ListViewSubItem databaseSubItem = new ListViewItem.ListViewSubItem();
            databaseSubItem.Text = database;
            row.SubItems.Add(databaseSubItem);

            ListViewItem.ListViewSubItem updatedAtSubItem = new ListViewItem.ListViewSubItem();
            // Uses the default DateTime format of the current culture, so the displayed text
            // depends on the machine.
            updatedAtSubItem.Text = updatedAt.ToString();
            row.SubItems.Add(updatedAtSubItem);

            // With ascending sorting enabled, the new row is placed by its ID text rather than at
            // the end.
            this.schoolsListView.Items.Add(row);
        }

        private void addSchoolToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Database databaseRepository = new Database();

            string siteLicenceKey = databaseRepository.getSetting("site_licence_key");

            // A blank site licence opens site settings instead of the add form. Both forms are
            // shown modelessly, so this handler returns at once.
            if (siteLicenceKey == "")
            {
                MessageBox.Show("You must set your site licence key before adding a school");
                SiteSettings siteSettingsForm = new SiteSettings(this);
                siteSettingsForm.Show();
            }
            else
            {
                AddSchool addSchoolForm = new AddSchool(this);
                addSchoolForm.Show();
            }
        }

        private void deleteSchoolToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.schoolsListView.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select schools from the list before deleting");
                return;
            }

            // YesNoCancel is used, but only Yes goes ahead. No and Cancel both leave the selection
            // untouched.
            if (MessageBox.Show(this.schoolsListView.SelectedItems.Count > 1 ? "Are you sure you want to remove these schools?" : "Are you sure you want to remove this school?",
                                     "Confirm delete",
                                     MessageBoxButtons.YesNoCancel).Equals(DialogResult.Yes))
            {
                Database databaseRepository = new Database();

                // The site licence is read once and applied to the repository for each selected
                // school.
                string siteLicenceKey = databaseRepository.getSetting("site_licence_key");

                foreach (ListViewItem listViewItem in this.schoolsListView.SelectedItems)
                {
                    // Column zero holds the school ID, which was set as the row Text in
                    // AddSchoolToList.
                    string schoolId = listViewItem.SubItems[0].Text;
                    string schoolLicenceKey = databaseRepository.getLicenceBySchoolId(schoolId);

                    this.RegisterRepository.SiteLicence = siteLicenceKey;
                    this.RegisterRepository.SchoolLicence = schoolLicenceKey;

                    try
                    {
                        // The request is built from the site and school licences that were just
                        // set on the shared repository.
                        DalbeRio.Repositories.Http.Response validateResponse = this.RegisterRepository.FetchSchoolMis();

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(validateResponse.body());

                        // If the reply has no /mis/generic node, misNode is null, reading
                        // InnerText throws, and the catch reports a failure for this school.
                        XmlNode misNode = doc.SelectSingleNode("/mis/generic");

                        // The connection type must be set from the school's MIS reply before
                        // RevokeSchool, because the repository is shared across all selected schools.
                        // "1" selects generic, and any other text selects symetro.
                        RegisterRepository.ConnectionType = (misNode.InnerText == "1") ? "generic" : "symetro";

                        this.RegisterRepository.RevokeSchool();

                        // The row and the database record are removed only after the MIS reply is
                        // read and RevokeSchool returns without throwing. On failure, both stay and
                        // the loop moves on to the next selected school.
                        listViewItem.Remove();
                        databaseRepository.deleteSchool(schoolId);
                    }
                    catch (Exception)
                    {
                        // One message is shown for each failed school, with no detail. The loop
                        // then goes on with the remaining selected rows.
                        MessageBox.Show("Failed to remove school");
                    }
                }
            }
        }

        private void siteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Focus brings the new modeless form to the front after it opens.
            SiteSettings siteSettingsForm = new SiteSettings(this);
            siteSettingsForm.Show();
            siteSettingsForm.Focus();
        }

        private void startServiceButton_Click(object sender, EventArgs e)
        {
            // The wait cursor is set before the blocking service call and reset in both branches,
            // after the user dismisses the message box.
            Cursor.Current = Cursors.WaitCursor;
            bool result = ServiceControl.Start();
            if (result)
            {
                MessageBox.Show("Service started");
                Cursor.Current = Cursors.Default;
            }
            else
            {
                MessageBox.Show("Failed to start service");
                Cursor.Current = Cursors.Default;
            }
        }

        private void stopServiceButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Same pattern as start: a wait cursor around the blocking call, reset after the
            // result message on either outcome.
            bool result = ServiceControl.Stop();
            if (result)
            {
                MessageBox.Show("Service stopped");
                Cursor.Current = Cursors.Default;
            }
            else
            {
                MessageBox.Show("Failed to stop service");
                Cursor.Current = Cursors.Default;
            }
        }

        private void restartServiceButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Same pattern again for restart. The boolean result alone picks the message.
            bool result = ServiceControl.Restart();
            if (result)
            {
                MessageBox.Show("Service restarted");
                Cursor.Current = Cursors.Default;
            }
            else
            {
                MessageBox.Show("Failed to restart service");
                Cursor.Current = Cursors.Default;
            }
        }

        private void toolStripDropDownButton2_Click(object sender, EventArgs e)
        {

        }

        private void runReportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reports need exactly one selected school. Zero or more than one selected rows stop
            // the handler with a message.
            if (this.schoolsListView.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select schools from the list before running a report");
                return;
            }
            else if (this.schoolsListView.SelectedItems.Count > 1)
            {
                MessageBox.Show("Please only select one school");
                return;
            }

            Database databaseRepository = new Database();

            string schoolId = this.schoolsListView.SelectedItems[0].Text;

            // The licence is looked up by the selected row's ID and passed to the report form
            // together with this form.
            string licenceKey = databaseRepository.getLicenceBySchoolId(schoolId);

            RunReports runReports = new RunReports(this, licenceKey);

            runReports.Show();
        }

        private void proxySettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProxySettings proxySettings = new ProxySettings(this);
            proxySettings.Show();
        }

        private void writebackSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Unlike most forms opened here, this one gets no reference to the listing form.
            WritebackSettings writebackSettings = new WritebackSettings();
            writebackSettings.Show();
        }

        private void wizardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InstallWizard wizard = new InstallWizard(this);
            wizard.Show();
        }

        private void aDSyncSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Also opened without a reference to the listing form, as a modeless window.
            ActiveDirectorySyncSettings settings = new ActiveDirectorySyncSettings();
            settings.Show();
        }
    }
}
