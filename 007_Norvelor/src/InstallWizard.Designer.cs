using System.Windows.Forms;

namespace Norvelor
{
    public partial class InstallWizard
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
            this.magicKeyLabel = new System.Windows.Forms.Label();
            this.magicKey      = new System.Windows.Forms.TextBox();
            this.nextButton    = new System.Windows.Forms.Button();
            this.cancelButton  = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // magicKeyLabel
            // 
            this.magicKeyLabel.AutoSize = true;
            this.magicKeyLabel.Location = new System.Drawing.Point(12, 15);
            this.magicKeyLabel.Name     = "magicKeyLabel";
            this.magicKeyLabel.Text     = "Magic key";
            // 
            // magicKey
            // 
            this.magicKey.Location = new System.Drawing.Point(110, 12);
            this.magicKey.Name     = "magicKey";
            this.magicKey.Size     = new System.Drawing.Size(189, 20);
            this.magicKey.TabIndex = 0;
            // 
            // nextButton
            // 
            this.nextButton.Location  = new System.Drawing.Point(12, 44);
            this.nextButton.Name      = "nextButton";
            this.nextButton.Size      = new System.Drawing.Size(134, 23);
            this.nextButton.TabIndex  = 1;
            this.nextButton.Text      = "Next";
            this.nextButton.UseVisualStyleBackColor = true;
            this.nextButton.Click    += new System.EventHandler(this.nextButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location  = new System.Drawing.Point(165, 44);
            this.cancelButton.Name      = "cancelButton";
            this.cancelButton.Size      = new System.Drawing.Size(134, 23);
            this.cancelButton.TabIndex  = 2;
            this.cancelButton.Text      = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click    += new System.EventHandler(this.cancelButton_Click);
            // 
            // InstallWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize          = new System.Drawing.Size(323, 79);
            this.Controls.Add(this.magicKeyLabel);
            this.Controls.Add(this.magicKey);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.cancelButton);
            this.Name = "InstallWizard";
            this.Text = "Install Wizard";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Label                            magicKeyLabel;
        private TextBox                          magicKey;
        private Button                           nextButton;
        private Button                           cancelButton;
    }
}
