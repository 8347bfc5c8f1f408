using System;
using System.Linq;
using System.Windows.Forms;
using DalbeRio.Repositories;
using DatabaseInterface.Builders;
using DatabaseInterface.Exceptions;
using SYMETROInterface;
using System.Xml;

namespace Norvelor
{
    /// <summary>
    /// The AddSchool class.
    /// </summary>
    public partial class AddSchool: Form
    {
        /// <summary>
        /// The SchoolsListing form this form adds schools to.
        /// </summary>
        private readonly SchoolsListing SchoolsListingElement;

        /// <summary>
        /// Gets the RegisterRepository.
        /// </summary>
        private Register RegisterRepository { get; }

        /// <summary>
        /// Gets the Licence Repository.
        /// </summary>
        private Licence LicenceRepository { get; }

        /// <summary>
        /// Gets the then ConnectionType.
        /// </summary>
        private string ConnectionType { get; set; } = "symetro";

        /// <summary>
        /// Initializes a new instance of the <see cref="AddSchool"/> class.
        /// </summary>
        /// <param name="reference">The SchoolsListing reference.</param>
        public AddSchool(SchoolsListing reference)
        {
            this.SchoolsListingElement = reference;

            this.InitializeComponent();

            SYMETRODllResolution.AddSYMETRODllResolution();

            this.RegisterRepository = new Register();
            this.LicenceRepository  = new Licence();
        }

        /// <summary>
        /// Event Handler for the clicking of the cancel button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Event Handler for the clicking of the Add School button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void addSchoolButton_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (this.licence_key.Text == "" ||
                    this.database.Text    == "" ||
                    this.password.Text    == "" ||
                    this.server.Text      == "" ||
                    this.username.Text    == "")
                {
                    throw new AddSchoolException("Enter value for each field");
                }

                var genericConnection = false;
                var symetroConnection    = false;
                var schools           = new XmlDocument();

                // Picks the connection type from the text of the checked radio button, so the case
                // labels below must match the designer texts exactly. FirstOrDefault returns null
                // if none is checked, and reading Text then throws; SYMETRO is checked by default.
                var radioCheck = this.schoolSettingsGroup.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked).Text;

                if (radioCheck != "SYMETRO")
                {
                    this.ConnectionType = "generic";

                    // Any other text, including "MSSQL", falls to the default and is tried as a
                    // SQL Server connection.
                    switch (radioCheck)
                    {
                        case "IBM Db2":
                            genericConnection = new IBMDb2ConnectionBuilder(this.username.Text, this.password.Text, this.server.Text, this.database.Text).IsConnectionValid();
                            break;
                        case "MySQL":
                            genericConnection = new MySqlConnectionBuilder(this.username.Text, this.password.Text, this.server.Text, this.database.Text).IsConnectionValid();
                            break;
                        case "Oracle":
                            genericConnection = new OracleConnectionBuilder(this.username.Text, this.password.Text, this.server.Text, this.database.Text).IsConnectionValid();
                            break;
                        default:
                            genericConnection = new SqlConnectionBuilder(this.username.Text, this.password.Text, this.server.Text, this.database.Text).IsConnectionValid();
                            break;
                    }
                }
                else
                {
                    this.ConnectionType = "symetro";
                    // Only a successful SYMETRO login fills the schools document; a generic
                    // connection leaves it empty and skips the school check further down.
                    symetroConnection      = LoginHelper.SIMSlogin(this.server.Text, this.database.Text, this.username.Text, this.password.Text);

                    if (symetroConnection)
                    {
                        schools = School.getSchool();
                    }
                }

                // Exactly one of the two flags can be set, because only one branch runs; both
                // false means the chosen backend rejected the credentials.
                if (!symetroConnection && !genericConnection)
                {
                    throw new AddSchoolException("No valid MIS install found with entered credentials");
                }

                // The licence repository needs the connection type before Validate is called, so
                // this assignment must stay ahead of it.
                this.LicenceRepository.ConnectionType = this.ConnectionType;

                var licenceResponse = this.LicenceRepository.Validate(this.licence_key.Text);

                if (!licenceResponse.successful())
                {
                    throw new AddSchoolException("Invalid licence key");
                }

                var xml                   = licenceResponse.getAsXmlDocument();
                // These nodes are not checked for null; if the licence response lacks one, reading
                // InnerText later throws and the general catch shows the message.
                var licenceSchoolID       = xml.SelectSingleNode("/school/data/id");
                var licenceSchoolName     = xml.SelectSingleNode("/school/data/name");
                var licenceEducationPhase = xml.SelectSingleNode("/school/data/phase_of_education");
                var licenceSchoolLACode   = xml.SelectSingleNode("/school/data/la_code");
                var licenceSchoolEstNo    = xml.SelectSingleNode("/school/data/establishment_number");
                var siteLicence           = new Database().getSetting("site_licence_key");

                this.RegisterRepository.ConnectionType = this.ConnectionType;
                this.LicenceRepository.ConnectionType  = this.ConnectionType;

                this.RegisterRepository.SiteLicence    = siteLicence;
                this.RegisterRepository.SchoolLicence  = this.licence_key.Text;

                if (symetroConnection)
                {
                    var symetroSchoolVerify = this.RegisterRepository.SchoolVerify(schools);

                    if (!symetroSchoolVerify.successful())
                    {
                        // These lookups run only after verification fails, to show the MIS school
                        // details in the message so the user can compare them with the licence.
                        var symetroSchoolName    = schools.SelectSingleNode("/Schools/School/SchoolName").InnerText;
                        var symetroSchoolAddress = schools.SelectSingleNode("/Schools/School/Address1").InnerText;
                        var symetroSchoolAddress2 = schools.SelectSingleNode("/Schools/School/Address2").InnerText;
                        var symetroSchoolAddress3 = schools.SelectSingleNode("/Schools/School/Address3").InnerText;
                        var symetroSchoolPostCode = schools.SelectSingleNode("/Schools/School/PostCode").InnerText;
                        var symetroSchoolLaNo    = schools.SelectSingleNode("/Schools/School/LeaNumber").InnerText;
                        var symetroSchoolSchNo   = schools.SelectSingleNode("/Schools/School/SchoolNumber").InnerText;
                        throw new AddSchoolException("The school details do not match Norvelor's records.\nPlease double check you are installing the correct school!\n\nDfE: " + symetroSchoolLaNo + "/" + symetroSchoolSchNo + "\nName: " + symetroSchoolName + "\nAddress: " + symetroSchoolAddress + "\n" + symetroSchoolAddress2 + "\n" + symetroSchoolAddress3 + "\n" + symetroSchoolPostCode + "\n\nIf you believe this to be in error, please contact the Norvelor support team.");
                    }
                }

                // Registration happens only after the licence and, for SYMETRO, the school check have
                // passed; the local record is written after it succeeds.
                var schoolRecord = this.RegisterRepository.School(this.username.Text, this.password.Text);

                if (!schoolRecord.successful())
                {
                    throw new AddSchoolException("Failed to register school with this site.");
                }

                var database = new Database();

                database.createSchool(
                    licenceSchoolID.InnerText,
                    licenceSchoolName.InnerText,
                    this.licence_key.Text,
                    this.server.Text,
                    this.database.Text,
                    licenceSchoolLACode.InnerText,
                    licenceSchoolEstNo.InnerText,
                    licenceEducationPhase.InnerText
                );

                // The driver setting is keyed by school id, e.g. school 42 stores "42_db_driver",
                // holding the radio text such as "MySQL".
                database.updateSetting(licenceSchoolID.InnerText + "_db_driver", radioCheck);

                // The listing is updated only after the local record is written, so a failure
                // before this point leaves the list as it was.
                this.SchoolsListingElement.AddSchoolToList(
                    licenceSchoolID.InnerText,
                    licenceSchoolName.InnerText,
                    licenceSchoolLACode.InnerText,
                    licenceSchoolEstNo.InnerText,
                    licenceEducationPhase.InnerText,
                    this.server.Text,
                    this.database.Text,
                    DateTime.Now
                );

                Cursor.Current = Cursors.Default;

                this.Close();
            }
            catch (AddSchoolException s)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(s.Message);
            }
            catch (SqlConnectionException c)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(c.Message);
            }
            catch (Exception x)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Error:" + x.Message);
            }
        }

        /// <summary>
        /// Event Handler for loading the Add School page.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The events arguments.</param>
        private void AddSchool_Load(object sender, EventArgs e)
        {
            // Pre-fills server and database from the SYMETRO location; the user can overwrite them
            // for other backends.
            this.server.Text   = SYMETROLocation.SYMETROServer;
            this.database.Text = SYMETROLocation.SYMETRODatabase;
        }
    }
}
