using System;
using System.Windows.Forms;
using DalbeRio.Repositories;

namespace Norvelor
{
    /// <summary>
    /// The SiteSettings form: the site licence key and site id that the comms service reads.
    /// </summary>
    public partial class SiteSettings : Form
    {
        private SchoolsListing SchoolsListingElement { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteSettings"/> class.
        /// </summary>
        /// <param name="reference">The SchoolsListing reference.</param>
        public SiteSettings(SchoolsListing reference)
        {
            this.SchoolsListingElement = reference;

            this.InitializeComponent();
        }

        /// <summary>
        /// Event Handler for the loading of the site settings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void SiteSettings_Load(object sender, EventArgs e)
        {
            var database = new Database();

            this.siteLicenceKey.Text = database.getSetting("site_licence_key");
            this.siteId.Text         = database.getSetting("site_id");
        }

        /// <summary>
        /// Event Handler for the save button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void saveButton_Click(object sender, EventArgs e)
        {
            var database = new Database();

            database.updateSetting("site_licence_key", this.siteLicenceKey.Text);
            database.updateSetting("site_id", this.siteId.Text);

            this.Close();
        }

        /// <summary>
        /// Event Handler for the cancel button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
