using System.Windows.Forms;

namespace Norvelor
{
    public partial class SiteSettings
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
            this.siteLicenceKeyLabel = new System.Windows.Forms.Label();
            this.siteLicenceKey      = new System.Windows.Forms.TextBox();
            this.siteIdLabel         = new System.Windows.Forms.Label();
            this.siteId              = new System.Windows.Forms.TextBox();
            this.saveButton          = new System.Windows.Forms.Button();
            this.cancelButton        = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // siteLicenceKeyLabel
            // 
            this.siteLicenceKeyLabel.AutoSize = true;
            this.siteLicenceKeyLabel.Location = new System.Drawing.Point(12, 15);
            this.siteLicenceKeyLabel.Name     = "siteLicenceKeyLabel";
            this.siteLicenceKeyLabel.Text     = "Site licence key";
            // 
            // siteLicenceKey
            // 
            this.siteLicenceKey.Location = new System.Drawing.Point(110, 12);
            this.siteLicenceKey.Name     = "siteLicenceKey";
            this.siteLicenceKey.Size     = new System.Drawing.Size(189, 20);
            this.siteLicenceKey.TabIndex = 0;
            // 
            // siteIdLabel
            // 
            this.siteIdLabel.AutoSize = true;
            this.siteIdLabel.Location = new System.Drawing.Point(12, 41);
            this.siteIdLabel.Name     = "siteIdLabel";
            this.siteIdLabel.Text     = "Site ID";
            // 
            // siteId
            // 
            this.siteId.Location = new System.Drawing.Point(110, 38);
            this.siteId.Name     = "siteId";
            this.siteId.Size     = new System.Drawing.Size(189, 20);
            this.siteId.TabIndex = 1;
            // 
            // saveButton
            // 
            this.saveButton.Location  = new System.Drawing.Point(12, 70);
            this.saveButton.Name      = "saveButton";
            this.saveButton.Size      = new System.Drawing.Size(134, 23);
            this.saveButton.TabIndex  = 2;
            this.saveButton.Text      = "Save settings";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click    += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location  = new System.Drawing.Point(165, 70);
            this.cancelButton.Name      = "cancelButton";
            this.cancelButton.Size      = new System.Drawing.Size(134, 23);
            this.cancelButton.TabIndex  = 3;
            this.cancelButton.Text      = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click    += new System.EventHandler(this.cancelButton_Click);
            // 
            // SiteSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize          = new System.Drawing.Size(323, 105);
            this.Controls.Add(this.siteLicenceKeyLabel);
            this.Controls.Add(this.siteLicenceKey);
            this.Controls.Add(this.siteIdLabel);
            this.Controls.Add(this.siteId);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.Name = "SiteSettings";
            this.Text = "Site Settings";
            this.Load += new System.EventHandler(this.SiteSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Label                            siteLicenceKeyLabel;
        private TextBox                          siteLicenceKey;
        private Label                            siteIdLabel;
        private TextBox                          siteId;
        private Button                           saveButton;
        private Button                           cancelButton;
    }
}
