using System;
using System.Windows.Forms;
using DalbeRio.Repositories;

namespace Norvelor
{
    /// <summary>
    /// The ProxySettings form: the network settings that Http and Proxy read.
    /// </summary>
    public partial class ProxySettings : Form
    {
        private SchoolsListing SchoolsListingElement { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxySettings"/> class.
        /// </summary>
        /// <param name="reference">The SchoolsListing reference.</param>
        public ProxySettings(SchoolsListing reference)
        {
            this.SchoolsListingElement = reference;

            this.InitializeComponent();
        }

        /// <summary>
        /// Event Handler for the loading of the proxy settings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void ProxySettings_Load(object sender, EventArgs e)
        {
            var database = new Database();

            // Only "0" forces the manual proxy, as in Http and Proxy.
            this.useDefaultProxyCheckbox.Checked = database.getSetting("use_default_proxy_settings") != "0";
            this.proxyDomain.Text   = database.getSetting("man_proxy_domain");
            this.proxyUsername.Text = database.getSetting("man_proxy_username");
            this.proxyPassword.Text = database.getSetting("man_proxy_password");
        }

        /// <summary>
        /// Event Handler for the save button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void saveButton_Click(object sender, EventArgs e)
        {
            var database = new Database();

            database.updateSetting("use_default_proxy_settings", this.useDefaultProxyCheckbox.Checked ? "1" : "0");
            database.updateSetting("man_proxy_domain", this.proxyDomain.Text);
            database.updateSetting("man_proxy_username", this.proxyUsername.Text);
            database.updateSetting("man_proxy_password", this.proxyPassword.Text);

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
