/*
 * A Windows Forms dialog that turns two writeback verification settings on or off. On load it
 * reads each setting from the database and ticks its checkbox unless the stored value is exactly
 * "0". Save writes "1" or "0" back for each setting and closes, while Cancel closes without
 * writing anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalbeRio.Repositories;

namespace Norvelor
{
    public class WritebackSettings : Form
    {
        private IContainer components;
        private GroupBox groupBox1;
        private CheckBox verifyBehaviourCheckbox;
        private CheckBox verifyAttendanceCheckbox;
        private Button saveButton;
        private Button cancelButton;

        public WritebackSettings()
        {
            InitializeComponent();
        }

        private void WritebackSettings_Load(object sender, EventArgs e)
        {
            DalbeRio.Repositories.Database database = new DalbeRio.Repositories.Database();
            string verifyAttendanceWritebacks = database.getSetting("verify_attendance_writebacks");
            string verifyBehaviourWritebacks = database.getSetting("verify_behaviour_writebacks");

            // Starts checked, so any stored value other than "0", including null, shows the
            // setting as enabled.
            this.verifyAttendanceCheckbox.Checked = true;
            if (verifyAttendanceWritebacks == "0") {
                this.verifyAttendanceCheckbox.Checked = false;
            }

            this.verifyBehaviourCheckbox.Checked = true;
            if (verifyBehaviourWritebacks == "0") {
                this.verifyBehaviourCheckbox.Checked = false;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            DalbeRio.Repositories.Database database = new DalbeRio.Repositories.Database();
            // Saving "1" or "0" means the load handler's check for "0" reads the same state back.
            string verifyAttendanceWritebacks = verifyAttendanceCheckbox.Checked ? "1" : "0";
            string verifyBehaviourWritebacks = verifyBehaviourCheckbox.Checked ? "1" : "0";

            database.updateSetting("verify_attendance_writebacks", verifyAttendanceWritebacks);
            database.updateSetting("verify_behaviour_writebacks", verifyBehaviourWritebacks);

            this.Close();
        }

        /// <summary>
        /// Designer-owned components are disposed only when called from Dispose() rather than a
        /// finaliser, then the base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WritebackSettings));
            this.groupBox1 = new GroupBox();
            this.verifyAttendanceCheckbox = new CheckBox();
            this.verifyBehaviourCheckbox = new CheckBox();
            this.saveButton = new Button();
            this.cancelButton = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.verifyBehaviourCheckbox);
            this.groupBox1.Controls.Add(this.verifyAttendanceCheckbox);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(295, 73);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Writeback verification";
            //
            // verifyAttendanceCheckbox
            //
            this.verifyAttendanceCheckbox.AutoSize = true;
            this.verifyAttendanceCheckbox.Location = new Point(7, 20);
            this.verifyAttendanceCheckbox.Name = "verifyAttendanceCheckbox";
            this.verifyAttendanceCheckbox.Size = new Size(163, 17);
            this.verifyAttendanceCheckbox.TabIndex = 0;
            this.verifyAttendanceCheckbox.Text = "Verify attendance writebacks";
            this.verifyAttendanceCheckbox.UseVisualStyleBackColor = true;
            //
            // verifyBehaviourCheckbox
            //
            this.verifyBehaviourCheckbox.AutoSize = true;
            this.verifyBehaviourCheckbox.Location = new Point(7, 44);
            this.verifyBehaviourCheckbox.Name = "verifyBehaviourCheckbox";
            this.verifyBehaviourCheckbox.Size = new Size(156, 17);
            this.verifyBehaviourCheckbox.TabIndex = 1;
            this.verifyBehaviourCheckbox.Text = "Verify behaviour writebacks";
            this.verifyBehaviourCheckbox.UseVisualStyleBackColor = true;
            //
            // saveButton
            //
            this.saveButton.Location = new Point(12, 92);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(134, 23);
            this.saveButton.TabIndex = 1;
            this.saveButton.Text = "Save settings";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new EventHandler(this.saveButton_Click);
            //
            // cancelButton
            //
            this.cancelButton.Location = new Point(173, 92);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(134, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            //
            // WritebackSettings
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(323, 127);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.groupBox1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "WritebackSettings";
            this.Text = "Writeback settings";
            this.Load += new EventHandler(this.WritebackSettings_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
