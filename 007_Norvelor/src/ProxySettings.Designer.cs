using System.Windows.Forms;

namespace Norvelor
{
    public partial class ProxySettings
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
            this.useDefaultProxyCheckbox = new System.Windows.Forms.CheckBox();
            this.proxyDomainLabel        = new System.Windows.Forms.Label();
            this.proxyDomain             = new System.Windows.Forms.TextBox();
            this.proxyUsernameLabel      = new System.Windows.Forms.Label();
            this.proxyUsername           = new System.Windows.Forms.TextBox();
            this.proxyPasswordLabel      = new System.Windows.Forms.Label();
            this.proxyPassword           = new System.Windows.Forms.TextBox();
            this.saveButton              = new System.Windows.Forms.Button();
            this.cancelButton            = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // useDefaultProxyCheckbox
            // 
            this.useDefaultProxyCheckbox.AutoSize = true;
            this.useDefaultProxyCheckbox.Location = new System.Drawing.Point(12, 12);
            this.useDefaultProxyCheckbox.Name     = "useDefaultProxyCheckbox";
            this.useDefaultProxyCheckbox.TabIndex = 0;
            this.useDefaultProxyCheckbox.Text     = "Use default proxy settings";
            this.useDefaultProxyCheckbox.UseVisualStyleBackColor = true;
            // 
            // proxyDomainLabel
            // 
            this.proxyDomainLabel.AutoSize = true;
            this.proxyDomainLabel.Location = new System.Drawing.Point(12, 43);
            this.proxyDomainLabel.Name     = "proxyDomainLabel";
            this.proxyDomainLabel.Text     = "Proxy address";
            // 
            // proxyDomain
            // 
            this.proxyDomain.Location = new System.Drawing.Point(110, 40);
            this.proxyDomain.Name     = "proxyDomain";
            this.proxyDomain.Size     = new System.Drawing.Size(189, 20);
            this.proxyDomain.TabIndex = 1;
            // 
            // proxyUsernameLabel
            // 
            this.proxyUsernameLabel.AutoSize = true;
            this.proxyUsernameLabel.Location = new System.Drawing.Point(12, 69);
            this.proxyUsernameLabel.Name     = "proxyUsernameLabel";
            this.proxyUsernameLabel.Text     = "Username";
            // 
            // proxyUsername
            // 
            this.proxyUsername.Location = new System.Drawing.Point(110, 66);
            this.proxyUsername.Name     = "proxyUsername";
            this.proxyUsername.Size     = new System.Drawing.Size(189, 20);
            this.proxyUsername.TabIndex = 2;
            // 
            // proxyPasswordLabel
            // 
            this.proxyPasswordLabel.AutoSize = true;
            this.proxyPasswordLabel.Location = new System.Drawing.Point(12, 95);
            this.proxyPasswordLabel.Name     = "proxyPasswordLabel";
            this.proxyPasswordLabel.Text     = "Password";
            // 
            // proxyPassword
            // 
            this.proxyPassword.Location     = new System.Drawing.Point(110, 92);
            this.proxyPassword.Name         = "proxyPassword";
            this.proxyPassword.PasswordChar = '*';
            this.proxyPassword.Size         = new System.Drawing.Size(189, 20);
            this.proxyPassword.TabIndex     = 3;
            // 
            // saveButton
            // 
            this.saveButton.Location  = new System.Drawing.Point(12, 124);
            this.saveButton.Name      = "saveButton";
            this.saveButton.Size      = new System.Drawing.Size(134, 23);
            this.saveButton.TabIndex  = 4;
            this.saveButton.Text      = "Save settings";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click    += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location  = new System.Drawing.Point(165, 124);
            this.cancelButton.Name      = "cancelButton";
            this.cancelButton.Size      = new System.Drawing.Size(134, 23);
            this.cancelButton.TabIndex  = 5;
            this.cancelButton.Text      = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click    += new System.EventHandler(this.cancelButton_Click);
            // 
            // ProxySettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize          = new System.Drawing.Size(323, 159);
            this.Controls.Add(this.useDefaultProxyCheckbox);
            this.Controls.Add(this.proxyDomainLabel);
            this.Controls.Add(this.proxyDomain);
            this.Controls.Add(this.proxyUsernameLabel);
            this.Controls.Add(this.proxyUsername);
            this.Controls.Add(this.proxyPasswordLabel);
            this.Controls.Add(this.proxyPassword);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.Name = "ProxySettings";
            this.Text = "Network Settings";
            this.Load += new System.EventHandler(this.ProxySettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private CheckBox                         useDefaultProxyCheckbox;
        private Label                            proxyDomainLabel;
        private TextBox                          proxyDomain;
        private Label                            proxyUsernameLabel;
        private TextBox                          proxyUsername;
        private Label                            proxyPasswordLabel;
        private TextBox                          proxyPassword;
        private Button                           saveButton;
        private Button                           cancelButton;
    }
}
