using System.ComponentModel;
using System.Windows.Forms;

namespace Norvelor
{
    partial class AddSchool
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(AddSchool));
            this.groupBox1           = new System.Windows.Forms.GroupBox();
            this.label1              = new System.Windows.Forms.Label();
            this.licence_key         = new System.Windows.Forms.TextBox();
            this.schoolSettingsGroup = new System.Windows.Forms.GroupBox();
            this.ibmdb2Radio         = new System.Windows.Forms.RadioButton();
            this.oracleRadio         = new System.Windows.Forms.RadioButton();
            this.mysqlRadio          = new System.Windows.Forms.RadioButton();
            this.mssqlRadio          = new System.Windows.Forms.RadioButton();
            this.symetroRadio           = new System.Windows.Forms.RadioButton();
            this.label5              = new System.Windows.Forms.Label();
            this.password            = new System.Windows.Forms.TextBox();
            this.label4              = new System.Windows.Forms.Label();
            this.username            = new System.Windows.Forms.TextBox();
            this.label3              = new System.Windows.Forms.Label();
            this.database            = new System.Windows.Forms.TextBox();
            this.label2              = new System.Windows.Forms.Label();
            this.server              = new System.Windows.Forms.TextBox();
            this.addSchoolButton     = new System.Windows.Forms.Button();
            this.cancelButton        = new System.Windows.Forms.Button();

            this.groupBox1.SuspendLayout();
            this.schoolSettingsGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.licence_key);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name     = "groupBox1";
            this.groupBox1.Size     = new System.Drawing.Size(426, 81);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop  = false;
            this.groupBox1.Text     = "Norvelor Settings";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 26);
            this.label1.Name     = "label1";
            this.label1.Size     = new System.Drawing.Size(65, 13);
            this.label1.TabIndex = 1;
            this.label1.Text     = "Licence key";
            // 
            // licence_key
            // 
            this.licence_key.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.licence_key.Location = new System.Drawing.Point(10, 47);
            this.licence_key.Margin   = new System.Windows.Forms.Padding(6);
            this.licence_key.Name     = "licence_key";
            this.licence_key.Size     = new System.Drawing.Size(407, 20);
            this.licence_key.TabIndex = 0;
            // 
            // schoolSettingsGroup
            // 
            this.schoolSettingsGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.schoolSettingsGroup.Controls.Add(this.ibmdb2Radio);
            this.schoolSettingsGroup.Controls.Add(this.oracleRadio);
            this.schoolSettingsGroup.Controls.Add(this.mysqlRadio);
            this.schoolSettingsGroup.Controls.Add(this.mssqlRadio);
            this.schoolSettingsGroup.Controls.Add(this.symetroRadio);
            this.schoolSettingsGroup.Controls.Add(this.label5);
            this.schoolSettingsGroup.Controls.Add(this.password);
            this.schoolSettingsGroup.Controls.Add(this.label4);
            this.schoolSettingsGroup.Controls.Add(this.username);
            this.schoolSettingsGroup.Controls.Add(this.label3);
            this.schoolSettingsGroup.Controls.Add(this.database);
            this.schoolSettingsGroup.Controls.Add(this.label2);
            this.schoolSettingsGroup.Controls.Add(this.server);
            this.schoolSettingsGroup.Location = new System.Drawing.Point(12, 99);
            this.schoolSettingsGroup.Name     = "schoolSettingsGroup";
            this.schoolSettingsGroup.Size     = new System.Drawing.Size(426, 247);
            this.schoolSettingsGroup.TabIndex = 1;
            this.schoolSettingsGroup.TabStop  = false;
            this.schoolSettingsGroup.Text     = "School settings";
            // 
            // ibmdb2Radio
            // 
            this.ibmdb2Radio.AutoSize = true;
            this.ibmdb2Radio.Location = new System.Drawing.Point(260, 23);
            this.ibmdb2Radio.Name     = "ibmdb2Radio";
            this.ibmdb2Radio.Size     = new System.Drawing.Size(67, 17);
            this.ibmdb2Radio.TabIndex = 15;
            this.ibmdb2Radio.Text     = "IBM Db2";
            this.ibmdb2Radio.UseVisualStyleBackColor = true;
            // 
            // oracleRadio
            // 
            this.oracleRadio.AutoSize = true;
            this.oracleRadio.Location = new System.Drawing.Point(198, 23);
            this.oracleRadio.Name     = "oracleRadio";
            this.oracleRadio.Size     = new System.Drawing.Size(56, 17);
            this.oracleRadio.TabIndex = 14;
            this.oracleRadio.Text     = "Oracle";
            this.oracleRadio.UseVisualStyleBackColor = true;
            // 
            // mysqlRadio
            // 
            this.mysqlRadio.AutoSize = true;
            this.mysqlRadio.Location = new System.Drawing.Point(136, 23);
            this.mysqlRadio.Name     = "mysqlRadio";
            this.mysqlRadio.Size     = new System.Drawing.Size(60, 17);
            this.mysqlRadio.TabIndex = 13;
            this.mysqlRadio.Text     = "MySQL";
            this.mysqlRadio.UseVisualStyleBackColor = true;
            // 
            // mssqlRadio
            // 
            this.mssqlRadio.AutoSize = true;
            this.mssqlRadio.Location = new System.Drawing.Point(68, 23);
            this.mssqlRadio.Name     = "mssqlRadio";
            this.mssqlRadio.Size     = new System.Drawing.Size(62, 17);
            this.mssqlRadio.TabIndex = 12;
            this.mssqlRadio.Text     = "MSSQL";
            this.mssqlRadio.UseVisualStyleBackColor = true;
            // 
            // symetroRadio
            // 
            this.symetroRadio.AutoSize = true;
            this.symetroRadio.Checked  = true;
            this.symetroRadio.Location = new System.Drawing.Point(11, 23);
            this.symetroRadio.Name     = "symetroRadio";
            this.symetroRadio.Size     = new System.Drawing.Size(51, 17);
            this.symetroRadio.TabIndex = 11;
            this.symetroRadio.TabStop  = true;
            this.symetroRadio.Text     = "SYMETRO";
            this.symetroRadio.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 189);
            this.label5.Name     = "label5";
            this.label5.Size     = new System.Drawing.Size(53, 13);
            this.label5.TabIndex = 9;
            this.label5.Text     = "Password";
            // 
            // password
            // 
            this.password.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.password.Location = new System.Drawing.Point(10, 210);
            this.password.Margin   = new System.Windows.Forms.Padding(6);
            this.password.Name     = "password";
            this.password.PasswordChar = '*';
            this.password.Size     = new System.Drawing.Size(407, 20);
            this.password.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 142);
            this.label4.Name     = "label4";
            this.label4.Size     = new System.Drawing.Size(55, 13);
            this.label4.TabIndex = 7;
            this.label4.Text     = "Username";
            // 
            // username
            // 
            this.username.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.username.Location = new System.Drawing.Point(10, 163);
            this.username.Margin   = new System.Windows.Forms.Padding(6);
            this.username.Name     = "username";
            this.username.Size     = new System.Drawing.Size(407, 20);
            this.username.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 95);
            this.label3.Name     = "label3";
            this.label3.Size     = new System.Drawing.Size(53, 13);
            this.label3.TabIndex = 5;
            this.label3.Text     = "Database";
            // 
            // database
            // 
            this.database.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.database.Location = new System.Drawing.Point(10, 116);
            this.database.Margin   = new System.Windows.Forms.Padding(6);
            this.database.Name     = "database";
            this.database.Size     = new System.Drawing.Size(407, 20);
            this.database.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 48);
            this.label2.Name     = "label2";
            this.label2.Size     = new System.Drawing.Size(38, 13);
            this.label2.TabIndex = 3;
            this.label2.Text     = "Server";
            // 
            // server
            // 
            this.server.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.server.Location = new System.Drawing.Point(10, 69);
            this.server.Margin   = new System.Windows.Forms.Padding(6);
            this.server.Name     = "server";
            this.server.Size     = new System.Drawing.Size(407, 20);
            this.server.TabIndex = 2;
            // 
            // addSchoolButton
            // 
            this.addSchoolButton.Location = new System.Drawing.Point(12, 352);
            this.addSchoolButton.Name     = "addSchoolButton";
            this.addSchoolButton.Size     = new System.Drawing.Size(203, 23);
            this.addSchoolButton.TabIndex = 2;
            this.addSchoolButton.Text     = "Add School";
            this.addSchoolButton.UseVisualStyleBackColor = true;
            this.addSchoolButton.Click   += new System.EventHandler(this.addSchoolButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor      = AnchorStyles.Top | AnchorStyles.Right;
            this.cancelButton.Location    = new System.Drawing.Point(235, 352);
            this.cancelButton.Name        = "cancelButton";
            this.cancelButton.Size        = new System.Drawing.Size(203, 23);
            this.cancelButton.TabIndex    = 3;
            this.cancelButton.Text        = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click      += new System.EventHandler(this.cancelButton_Click);
            // 
            // AddSchool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize          = new System.Drawing.Size(450, 384);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.addSchoolButton);
            this.Controls.Add(this.schoolSettingsGroup);
            this.Controls.Add(this.groupBox1);
            this.Icon        = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(466, 407);
            this.Name        = "AddSchool";
            this.Text        = "Add School";
            this.Load       += new System.EventHandler(this.AddSchool_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.schoolSettingsGroup.ResumeLayout(false);
            this.schoolSettingsGroup.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private GroupBox                         groupBox1;
        private Label                            label1;
        private TextBox                          licence_key;
        private GroupBox                         schoolSettingsGroup;
        private Label                            label5;
        private TextBox                          password;
        private Label                            label4;
        private Label                            label3;
        private TextBox                          database;
        private Label                            label2;
        private TextBox                          server;
        private Button                           addSchoolButton;
        private Button                           cancelButton;
        private TextBox                          username;
        private RadioButton                      oracleRadio;
        private RadioButton                      mysqlRadio;
        private RadioButton                      mssqlRadio;
        private RadioButton                      symetroRadio;
        private RadioButton                      ibmdb2Radio;
    }
}
