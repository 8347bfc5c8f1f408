using System.Windows.Forms;

namespace Norvelor
{
    public partial class RunReports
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
            this.licenceKeyLabel        = new System.Windows.Forms.Label();
            this.licenceKeyContentLabel = new System.Windows.Forms.Label();
            this.closeButton            = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // licenceKeyLabel
            // 
            this.licenceKeyLabel.AutoSize = true;
            this.licenceKeyLabel.Location = new System.Drawing.Point(12, 15);
            this.licenceKeyLabel.Name     = "licenceKeyLabel";
            this.licenceKeyLabel.Text     = "Licence key";
            // 
            // licenceKeyContentLabel
            // 
            this.licenceKeyContentLabel.AutoSize = true;
            this.licenceKeyContentLabel.Location = new System.Drawing.Point(110, 15);
            this.licenceKeyContentLabel.Name     = "licenceKeyContentLabel";
            // 
            // closeButton
            // 
            this.closeButton.Location  = new System.Drawing.Point(165, 44);
            this.closeButton.Name      = "closeButton";
            this.closeButton.Size      = new System.Drawing.Size(134, 23);
            this.closeButton.TabIndex  = 0;
            this.closeButton.Text      = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click    += new System.EventHandler(this.closeButton_Click);
            // 
            // RunReports
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize          = new System.Drawing.Size(323, 79);
            this.Controls.Add(this.licenceKeyLabel);
            this.Controls.Add(this.licenceKeyContentLabel);
            this.Controls.Add(this.closeButton);
            this.Name = "RunReports";
            this.Text = "Run Reports";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Label                            licenceKeyLabel;
        private Label                            licenceKeyContentLabel;
        private Button                           closeButton;
    }
}
