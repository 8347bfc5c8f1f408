namespace Norvelor
{
    partial class SchoolsListing
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchoolsListing));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.addSchoolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSchoolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runReportsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButton3 = new System.Windows.Forms.ToolStripDropDownButton();
            this.siteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.proxySettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writebackSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aDSyncSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.schoolsListView = new System.Windows.Forms.ListView();
            this.schoolId = new System.Windows.Forms.ColumnHeader();
            this.schoolName = new System.Windows.Forms.ColumnHeader();
            this.schoolLaCode = new System.Windows.Forms.ColumnHeader();
            this.schoolEstablishmentNumber = new System.Windows.Forms.ColumnHeader();
            this.schoolPhaseOfEducation = new System.Windows.Forms.ColumnHeader();
            this.symetroHostname = new System.Windows.Forms.ColumnHeader();
            this.symetroDatabase = new System.Windows.Forms.ColumnHeader();
            this.schoolCreatedAt = new System.Windows.Forms.ColumnHeader();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripDropDownButton1,
            this.toolStripDropDownButton3});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1004, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addSchoolToolStripMenuItem,
            this.deleteSchoolToolStripMenuItem,
            this.runReportsToolStripMenuItem,
            this.wizardToolStripMenuItem});
            this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
            this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(38, 22);
            this.toolStripDropDownButton1.Text = "File";
            // 
            // addSchoolToolStripMenuItem
            // 
            this.addSchoolToolStripMenuItem.Name = "addSchoolToolStripMenuItem";
            this.addSchoolToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.addSchoolToolStripMenuItem.Text = "Add school";
            this.addSchoolToolStripMenuItem.Click += new System.EventHandler(this.addSchoolToolStripMenuItem_Click);
            // 
            // deleteSchoolToolStripMenuItem
            // 
            this.deleteSchoolToolStripMenuItem.Name = "deleteSchoolToolStripMenuItem";
            this.deleteSchoolToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.deleteSchoolToolStripMenuItem.Text = "Remove school";
            this.deleteSchoolToolStripMenuItem.Click += new System.EventHandler(this.deleteSchoolToolStripMenuItem_Click);
            // 
            // runReportsToolStripMenuItem
            // 
            this.runReportsToolStripMenuItem.Name = "runReportsToolStripMenuItem";
            this.runReportsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.runReportsToolStripMenuItem.Text = "Run reports";
            this.runReportsToolStripMenuItem.Visible = false;
            this.runReportsToolStripMenuItem.Click += new System.EventHandler(this.runReportsToolStripMenuItem_Click);
            // 
            // wizardToolStripMenuItem
            // 
            this.wizardToolStripMenuItem.Name = "wizardToolStripMenuItem";
            this.wizardToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.wizardToolStripMenuItem.Text = "Wizard";
            this.wizardToolStripMenuItem.Visible = false;
            this.wizardToolStripMenuItem.Click += new System.EventHandler(this.wizardToolStripMenuItem_Click);
            // 
            // toolStripDropDownButton3
            // 
            this.toolStripDropDownButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.siteToolStripMenuItem,
            this.proxySettingsToolStripMenuItem,
            this.writebackSettingsToolStripMenuItem,
            this.aDSyncSettingsToolStripMenuItem});
            this.toolStripDropDownButton3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton3.Image")));
            this.toolStripDropDownButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButton3.Name = "toolStripDropDownButton3";
            this.toolStripDropDownButton3.Size = new System.Drawing.Size(62, 22);
            this.toolStripDropDownButton3.Text = "Settings";
            // 
            // siteToolStripMenuItem
            // 
            this.siteToolStripMenuItem.Name = "siteToolStripMenuItem";
            this.siteToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.siteToolStripMenuItem.Text = "Site license";
            this.siteToolStripMenuItem.Click += new System.EventHandler(this.siteToolStripMenuItem_Click);
            // 
            // proxySettingsToolStripMenuItem
            // 
            this.proxySettingsToolStripMenuItem.Name = "proxySettingsToolStripMenuItem";
            this.proxySettingsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.proxySettingsToolStripMenuItem.Text = "Network settings";
            this.proxySettingsToolStripMenuItem.Click += new System.EventHandler(this.proxySettingsToolStripMenuItem_Click);
            // 
            // writebackSettingsToolStripMenuItem
            // 
            this.writebackSettingsToolStripMenuItem.Name = "writebackSettingsToolStripMenuItem";
            this.writebackSettingsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.writebackSettingsToolStripMenuItem.Text = "Writeback settings";
            this.writebackSettingsToolStripMenuItem.Click += new System.EventHandler(this.writebackSettingsToolStripMenuItem_Click);
            // 
            // aDSyncSettingsToolStripMenuItem
            // 
            this.aDSyncSettingsToolStripMenuItem.Name = "aDSyncSettingsToolStripMenuItem";
            this.aDSyncSettingsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.aDSyncSettingsToolStripMenuItem.Text = "AD sync settings";
            this.aDSyncSettingsToolStripMenuItem.Click += new System.EventHandler(this.aDSyncSettingsToolStripMenuItem_Click);
            // 
            // schoolsListView
            // 
            this.schoolsListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.schoolsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.schoolId,
            this.schoolName,
            this.schoolLaCode,
            this.schoolEstablishmentNumber,
            this.schoolPhaseOfEducation,
            this.symetroHostname,
            this.symetroDatabase,
            this.schoolCreatedAt});
            this.schoolsListView.Location = new System.Drawing.Point(12, 28);
            this.schoolsListView.Name = "schoolsListView";
            this.schoolsListView.Size = new System.Drawing.Size(980, 530);
            this.schoolsListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.schoolsListView.TabIndex = 1;
            this.schoolsListView.UseCompatibleStateImageBehavior = false;
            this.schoolsListView.View = System.Windows.Forms.View.Details;
            // 
            // schoolId
            // 
            this.schoolId.Text = "ID";
            this.schoolId.Width = 100;
            // 
            // schoolName
            // 
            this.schoolName.Text = "School name";
            this.schoolName.Width = 300;
            // 
            // schoolLaCode
            // 
            this.schoolLaCode.Text = "LA code";
            this.schoolLaCode.Width = 120;
            // 
            // schoolEstablishmentNumber
            // 
            this.schoolEstablishmentNumber.Text = "Establishment number";
            this.schoolEstablishmentNumber.Width = 120;
            // 
            // schoolPhaseOfEducation
            // 
            this.schoolPhaseOfEducation.Text = "Phase of education";
            this.schoolPhaseOfEducation.Width = 120;
            // 
            // symetroHostname
            // 
            this.symetroHostname.Text = "Server";
            this.symetroHostname.Width = 120;
            // 
            // symetroDatabase
            // 
            this.symetroDatabase.Text = "Database";
            this.symetroDatabase.Width = 120;
            // 
            // schoolCreatedAt
            // 
            this.schoolCreatedAt.Text = "Created at";
            this.schoolCreatedAt.Width = 120;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 28);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(980, 5);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // SchoolsListing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1004, 570);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.schoolsListView);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SchoolsListing";
            this.Text = "Norvelor";
            this.Load += new System.EventHandler(this.SchoolsListing_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem addSchoolToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteSchoolToolStripMenuItem;
        private System.Windows.Forms.ListView schoolsListView;
        private System.Windows.Forms.ColumnHeader schoolName;
        private System.Windows.Forms.ColumnHeader schoolCreatedAt;
        private System.Windows.Forms.ColumnHeader symetroHostname;
        private System.Windows.Forms.ColumnHeader symetroDatabase;
        private System.Windows.Forms.ColumnHeader schoolLaCode;
        private System.Windows.Forms.ColumnHeader schoolEstablishmentNumber;
        private System.Windows.Forms.ColumnHeader schoolPhaseOfEducation;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton3;
        private System.Windows.Forms.ToolStripMenuItem siteToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader schoolId;
        private System.Windows.Forms.ToolStripMenuItem runReportsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem proxySettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem writebackSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem wizardToolStripMenuItem;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolStripMenuItem aDSyncSettingsToolStripMenuItem;
    }
}
