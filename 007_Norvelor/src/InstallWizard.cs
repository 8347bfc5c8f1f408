using System;
using System.Windows.Forms;
using DalbeRio.Entities;

namespace Norvelor
{
    /// <summary>
    /// The InstallWizard form: installs from a magic key, which the service checks.
    /// </summary>
    public partial class InstallWizard : Form
    {
        private SchoolsListing SchoolsListingElement { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallWizard"/> class.
        /// </summary>
        /// <param name="reference">The SchoolsListing reference.</param>
        public InstallWizard(SchoolsListing reference)
        {
            this.SchoolsListingElement = reference;

            this.InitializeComponent();
        }

        /// <summary>
        /// Event Handler for the next button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void nextButton_Click(object sender, EventArgs e)
        {
            var schoolInstall = new SchoolInstall { MagicKey = this.magicKey.Text };

            if (!schoolInstall.ParseMagicKey())
            {
                MessageBox.Show("Invalid magic key");
                return;
            }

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
