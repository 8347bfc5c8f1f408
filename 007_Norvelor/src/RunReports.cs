using System;
using System.Windows.Forms;

namespace Norvelor
{
    /// <summary>
    /// The RunReports form, for the school with the given licence key.
    /// </summary>
    public partial class RunReports : Form
    {
        private SchoolsListing SchoolsListingElement { get; }

        private string LicenceKey { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunReports"/> class.
        /// </summary>
        /// <param name="reference">The SchoolsListing reference.</param>
        /// <param name="licenceKey">The licence key of the selected school.</param>
        public RunReports(SchoolsListing reference, string licenceKey)
        {
            this.SchoolsListingElement = reference;
            this.LicenceKey            = licenceKey;

            this.InitializeComponent();

            this.licenceKeyContentLabel.Text = this.LicenceKey;
        }

        /// <summary>
        /// Event Handler for the close button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
