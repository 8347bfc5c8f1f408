using System.ComponentModel;
using System.Windows.Forms;

namespace Norvelor
{
    public partial class ActiveDirectorySyncSettings
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ActiveDirectorySyncSettings));
            this.activeDirectorySyncCheckbox = new System.Windows.Forms.CheckBox();
            this.connectionDetailsGroupBox   = new System.Windows.Forms.GroupBox();
            this.lastMessageContentLabel     = new System.Windows.Forms.Label();
            this.statusContentLabel          = new System.Windows.Forms.Label();
            this.lastMessageLabel            = new System.Windows.Forms.Label();
            this.statusLabel                 = new System.Windows.Forms.Label();
            this.saveButton                  = new System.Windows.Forms.Button();
            this.cancelButton                = new System.Windows.Forms.Button();

            this.connectionDetailsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // activeDirectorySyncCheckbox
            // 
            this.activeDirectorySyncCheckbox.AutoSize = true;
            this.activeDirectorySyncCheckbox.Location = new System.Drawing.Point(7, 20);
            this.activeDirectorySyncCheckbox.Name     = "activeDirectorySyncCheckbox";
            this.activeDirectorySyncCheckbox.Size     = new System.Drawing.Size(182, 17);
            this.activeDirectorySyncCheckbox.TabIndex = 0;
            this.activeDirectorySyncCheckbox.Text     = "Active Directory sync connection";
            this.activeDirectorySyncCheckbox.UseVisualStyleBackColor = true;
            // 
            // connectionDetailsGroupBox
            // 
            this.connectionDetailsGroupBox.Controls.Add(this.lastMessageContentLabel);
            this.connectionDetailsGroupBox.Controls.Add(this.activeDirectorySyncCheckbox);
            this.connectionDetailsGroupBox.Controls.Add(this.statusContentLabel);
            this.connectionDetailsGroupBox.Controls.Add(this.lastMessageLabel);
            this.connectionDetailsGroupBox.Controls.Add(this.statusLabel);
            this.connectionDetailsGroupBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.connectionDetailsGroupBox.Location  = new System.Drawing.Point(12, 12);
            this.connectionDetailsGroupBox.Name      = "connectionDetailsGroupBox";
            this.connectionDetailsGroupBox.Size      = new System.Drawing.Size(287, 56);
            this.connectionDetailsGroupBox.TabIndex  = 1;
            this.connectionDetailsGroupBox.TabStop   = false;
            this.connectionDetailsGroupBox.Text      = "Connection settings";
            // 
            // lastMessageContentLabel
            // 
            this.lastMessageContentLabel.AutoSize = true;
            this.lastMessageContentLabel.Location = new System.Drawing.Point(87, 48);
            this.lastMessageContentLabel.Name     = "lastMessageContentLabel";
            this.lastMessageContentLabel.Size     = new System.Drawing.Size(0, 13);
            this.lastMessageContentLabel.TabIndex = 3;
            // 
            // statusContentLabel
            // 
            this.statusContentLabel.AutoSize = true;
            this.statusContentLabel.Location = new System.Drawing.Point(52, 26);
            this.statusContentLabel.Name     = "statusContentLabel";
            this.statusContentLabel.Size     = new System.Drawing.Size(0, 13);
            this.statusContentLabel.TabIndex = 2;
            // 
            // lastMessageLabel
            // 
            this.lastMessageLabel.AutoSize = true;
            this.lastMessageLabel.Location = new System.Drawing.Point(6, 48);
            this.lastMessageLabel.Name     = "lastMessageLabel";
            this.lastMessageLabel.Size     = new System.Drawing.Size(0, 13);
            this.lastMessageLabel.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(6, 26);
            this.statusLabel.Name     = "statusLabel";
            this.statusLabel.Size     = new System.Drawing.Size(0, 13);
            this.statusLabel.TabIndex = 0;
            // 
            // saveButton
            // 
            this.saveButton.Location  = new System.Drawing.Point(12, 76);
            this.saveButton.Name      = "saveButton";
            this.saveButton.Size      = new System.Drawing.Size(134, 23);
            this.saveButton.TabIndex  = 2;
            this.saveButton.Text      = "Save settings";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click    += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location  = new System.Drawing.Point(165, 76);
            this.cancelButton.Name      = "cancelButton";
            this.cancelButton.Size      = new System.Drawing.Size(134, 23);
            this.cancelButton.TabIndex  = 3;
            this.cancelButton.Text      = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click    += new System.EventHandler(this.cancelButton_Click);
            // 
            // ActiveDirectorySyncSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize          = new System.Drawing.Size(323, 111);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.connectionDetailsGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ActiveDirectorySyncSettings";
            this.Text = "Active Directory Sync Settings";
            this.Load += new System.EventHandler(this.ActiveDirectorySyncSettings_Load);
            this.connectionDetailsGroupBox.ResumeLayout(false);
            this.connectionDetailsGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private CheckBox                         activeDirectorySyncCheckbox;
        private GroupBox                         connectionDetailsGroupBox;
        private Label                            lastMessageLabel;
        private Label                            statusLabel;
        private Label                            lastMessageContentLabel;
        private Label                            statusContentLabel;
        private Button                           saveButton;
        private Button                           cancelButton;
    }
}
