using System;
using System.Windows.Forms;
using DalbeRio.Repositories;

namespace Norvelor
{
    /// <summary>
    /// The ActiveDirectorySyncSettings form.
    /// </summary>
    public partial class ActiveDirectorySyncSettings : Form
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveDirectorySyncSettings"/> class.
        /// </summary>
        public ActiveDirectorySyncSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event Handler for the loading of the AD sync settings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void ActiveDirectorySyncSettings_Load(object sender, EventArgs e)
        {
            var database             = new Database();
            var adSyncEnabledSetting = database.getSetting("ad_enabled_at");

            // Any non-empty stored value counts as enabled, whatever its content; only an empty
            // string leaves the box unchecked.
            if (adSyncEnabledSetting != "")
            {
                this.activeDirectorySyncCheckbox.Checked = true;
            }
        }

        /// <summary>
        /// Event Handler for the save button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void saveButton_Click(object sender, EventArgs e)
        {
            var database = new Database();
            // Sync on/off is stored as the local time it was switched on, or an empty string to
            // switch it off, so the load handler reads enabled from non-emptiness.
            var adSync   = this.activeDirectorySyncCheckbox.Checked ? DateTime.Now.ToString() : "";

            database.updateSetting("ad_enabled_at", adSync);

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
