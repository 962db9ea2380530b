/*
 * Builds the form's fixed layout: a large start button, path text boxes, a column of progress
 * check boxes and square button-style check boxes that turn from red to lime when checked. All
 * check boxes have AutoCheck off, so only Form1's code can tick them. The backup button and busy
 * label start hidden, and Form1 shows them as its state requires; the find-folder button starts
 * hidden and disabled.
 */
namespace ADS_Migration_tool
{
    partial class Form1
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
            // Only the components container is disposed here; the base Form disposes the controls
            // added to Controls.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnCreateBackup = new System.Windows.Forms.Button();
            this.Source_Path = new System.Windows.Forms.TextBox();
            this.btnFindFolder = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnStartMigration = new System.Windows.Forms.Button();
            this.Zip_Path = new System.Windows.Forms.TextBox();
            this.cb_createDatabase = new System.Windows.Forms.CheckBox();
            this.cb_DatabaseExist = new System.Windows.Forms.CheckBox();
            this.cb_DatabaseMigrated = new System.Windows.Forms.CheckBox();
            this.cb_UpdatedAdsPath = new System.Windows.Forms.CheckBox();
            this.txtBusy = new System.Windows.Forms.Label();
            this.target_Path = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cbCreateBackup = new System.Windows.Forms.CheckBox();
            this.cbOldDbpathFound = new System.Windows.Forms.CheckBox();
            this.cbZipfilefound = new System.Windows.Forms.CheckBox();
            this.cbNewDbPathReady = new System.Windows.Forms.CheckBox();
            this.cbMoveDataFinished = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCreateBackup
            // 
            this.btnCreateBackup.Location = new System.Drawing.Point(594, 144);
            this.btnCreateBackup.Name = "btnCreateBackup";
            this.btnCreateBackup.Size = new System.Drawing.Size(161, 25);
            this.btnCreateBackup.TabIndex = 0;
            this.btnCreateBackup.Text = "Create data backup (zip)";
            this.btnCreateBackup.UseVisualStyleBackColor = true;
            this.btnCreateBackup.Visible = false;
            this.btnCreateBackup.Click += new System.EventHandler(this.btnCreateBackup_Click);
            // 
            // Source_Path
            // 
            this.Source_Path.Location = new System.Drawing.Point(421, 59);
            this.Source_Path.Name = "Source_Path";
            this.Source_Path.ReadOnly = true;
            this.Source_Path.Size = new System.Drawing.Size(472, 20);
            this.Source_Path.TabIndex = 1;
            // 
            // btnFindFolder
            // 
            this.btnFindFolder.Enabled = false;
            this.btnFindFolder.Location = new System.Drawing.Point(773, 141);
            this.btnFindFolder.Name = "btnFindFolder";
            this.btnFindFolder.Size = new System.Drawing.Size(161, 28);
            this.btnFindFolder.TabIndex = 2;
            this.btnFindFolder.Text = "Find Folder rundata";
            this.btnFindFolder.UseVisualStyleBackColor = true;
            this.btnFindFolder.Visible = false;
            this.btnFindFolder.Click += new System.EventHandler(this.btnFindFolder_Click);
            // 
            // btnStartMigration
            // 
            this.btnStartMigration.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnStartMigration.FlatAppearance.BorderColor = System.Drawing.Color.Red;
            this.btnStartMigration.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStartMigration.ForeColor = System.Drawing.Color.Black;
            this.btnStartMigration.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnStartMigration.Location = new System.Drawing.Point(249, 144);
            this.btnStartMigration.Name = "btnStartMigration";
            this.btnStartMigration.Size = new System.Drawing.Size(161, 120);
            this.btnStartMigration.TabIndex = 3;
            this.btnStartMigration.Text = "Start migration";
            this.btnStartMigration.UseVisualStyleBackColor = true;
            this.btnStartMigration.Click += new System.EventHandler(this.btnStartMigration_Click);
            // 
            // Zip_Path
            // 
            this.Zip_Path.Location = new System.Drawing.Point(421, 85);
            this.Zip_Path.Name = "Zip_Path";
            this.Zip_Path.Size = new System.Drawing.Size(472, 20);
            this.Zip_Path.TabIndex = 7;
            // 
            // cb_createDatabase
            // 
            this.cb_createDatabase.AutoCheck = false;
            this.cb_createDatabase.AutoSize = true;
            this.cb_createDatabase.Location = new System.Drawing.Point(421, 165);
            this.cb_createDatabase.Name = "cb_createDatabase";
            this.cb_createDatabase.Size = new System.Drawing.Size(140, 17);
            this.cb_createDatabase.TabIndex = 8;
            this.cb_createDatabase.Text = "Database folder created";
            this.cb_createDatabase.UseVisualStyleBackColor = true;
            // 
            // cb_DatabaseExist
            // 
            this.cb_DatabaseExist.AutoCheck = false;
            this.cb_DatabaseExist.AutoSize = true;
            this.cb_DatabaseExist.Location = new System.Drawing.Point(421, 186);
            this.cb_DatabaseExist.Name = "cb_DatabaseExist";
            this.cb_DatabaseExist.Size = new System.Drawing.Size(139, 17);
            this.cb_DatabaseExist.TabIndex = 9;
            this.cb_DatabaseExist.Text = "Database folder present";
            this.cb_DatabaseExist.UseVisualStyleBackColor = true;
            // 
            // cb_DatabaseMigrated
            // 
            this.cb_DatabaseMigrated.AutoCheck = false;
            this.cb_DatabaseMigrated.AutoSize = true;
            this.cb_DatabaseMigrated.Location = new System.Drawing.Point(421, 207);
            this.cb_DatabaseMigrated.Name = "cb_DatabaseMigrated";
            this.cb_DatabaseMigrated.Size = new System.Drawing.Size(115, 17);
            this.cb_DatabaseMigrated.TabIndex = 10;
            this.cb_DatabaseMigrated.Text = "Database migrated";
            this.cb_DatabaseMigrated.UseVisualStyleBackColor = true;
            // 
            // cb_UpdatedAdsPath
            // 
            this.cb_UpdatedAdsPath.AutoCheck = false;
            this.cb_UpdatedAdsPath.AutoSize = true;
            this.cb_UpdatedAdsPath.Location = new System.Drawing.Point(421, 249);
            this.cb_UpdatedAdsPath.Name = "cb_UpdatedAdsPath";
            this.cb_UpdatedAdsPath.Size = new System.Drawing.Size(138, 17);
            this.cb_UpdatedAdsPath.TabIndex = 12;
            this.cb_UpdatedAdsPath.Text = "ADS use new database";
            this.cb_UpdatedAdsPath.UseVisualStyleBackColor = true;
            // 
            // txtBusy
            // 
            this.txtBusy.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.txtBusy.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBusy.Location = new System.Drawing.Point(594, 233);
            this.txtBusy.Name = "txtBusy";
            this.txtBusy.Size = new System.Drawing.Size(346, 31);
            this.txtBusy.TabIndex = 13;
            this.txtBusy.Text = "Busy... please wait";
            this.txtBusy.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.txtBusy.Visible = false;
            // 
            // target_Path
            // 
            this.target_Path.Location = new System.Drawing.Point(421, 111);
            this.target_Path.Name = "target_Path";
            this.target_Path.Size = new System.Drawing.Size(472, 20);
            this.target_Path.TabIndex = 14;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(254, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(117, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "ADS old database path";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(254, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(161, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "ADS database backup (zip) path";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(254, 114);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(123, 13);
            this.label3.TabIndex = 17;
            this.label3.Text = "ADS new database path";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(251, 14);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(702, 31);
            this.label4.TabIndex = 18;
            this.label4.Text = "Migrate ADS run database to new database structure";
            // 
            // cbCreateBackup
            // 
            this.cbCreateBackup.AutoCheck = false;
            this.cbCreateBackup.AutoSize = true;
            this.cbCreateBackup.Location = new System.Drawing.Point(421, 144);
            this.cbCreateBackup.Name = "cbCreateBackup";
            this.cbCreateBackup.Size = new System.Drawing.Size(102, 17);
            this.cbCreateBackup.TabIndex = 19;
            this.cbCreateBackup.Text = "Backup created";
            this.cbCreateBackup.UseVisualStyleBackColor = true;
            // 
            // cbOldDbpathFound
            // 
            this.cbOldDbpathFound.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbOldDbpathFound.AutoCheck = false;
            this.cbOldDbpathFound.BackColor = System.Drawing.Color.Red;
            this.cbOldDbpathFound.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
            this.cbOldDbpathFound.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbOldDbpathFound.Location = new System.Drawing.Point(899, 57);
            this.cbOldDbpathFound.Name = "cbOldDbpathFound";
            this.cbOldDbpathFound.Size = new System.Drawing.Size(35, 23);
            this.cbOldDbpathFound.TabIndex = 20;
            this.cbOldDbpathFound.UseVisualStyleBackColor = false;
            // 
            // cbZipfilefound
            // 
            this.cbZipfilefound.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbZipfilefound.AutoCheck = false;
            this.cbZipfilefound.BackColor = System.Drawing.Color.Red;
            this.cbZipfilefound.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
            this.cbZipfilefound.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbZipfilefound.Location = new System.Drawing.Point(899, 85);
            this.cbZipfilefound.Name = "cbZipfilefound";
            this.cbZipfilefound.Size = new System.Drawing.Size(35, 23);
            this.cbZipfilefound.TabIndex = 21;
            this.cbZipfilefound.UseVisualStyleBackColor = false;
            // 
            // cbNewDbPathReady
            // 
            this.cbNewDbPathReady.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbNewDbPathReady.AutoCheck = false;
            this.cbNewDbPathReady.BackColor = System.Drawing.Color.Red;
            this.cbNewDbPathReady.FlatAppearance.CheckedBackColor = System.Drawing.Color.Lime;
            this.cbNewDbPathReady.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbNewDbPathReady.Location = new System.Drawing.Point(899, 114);
            this.cbNewDbPathReady.Name = "cbNewDbPathReady";
            this.cbNewDbPathReady.Size = new System.Drawing.Size(35, 23);
            this.cbNewDbPathReady.TabIndex = 22;
            this.cbNewDbPathReady.UseVisualStyleBackColor = false;
            // 
            // cbMoveDataFinished
            // 
            this.cbMoveDataFinished.AutoCheck = false;
            this.cbMoveDataFinished.AutoSize = true;
            this.cbMoveDataFinished.Location = new System.Drawing.Point(421, 228);
            this.cbMoveDataFinished.Name = "cbMoveDataFinished";
            this.cbMoveDataFinished.Size = new System.Drawing.Size(145, 17);
            this.cbMoveDataFinished.TabIndex = 23;
            this.cbMoveDataFinished.Text = "Move old data to backup";
            this.cbMoveDataFinished.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(-1, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(249, 255);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 24;
            this.pictureBox1.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(954, 275);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.cbMoveDataFinished);
            this.Controls.Add(this.cbNewDbPathReady);
            this.Controls.Add(this.cbZipfilefound);
            this.Controls.Add(this.cbOldDbpathFound);
            this.Controls.Add(this.cbCreateBackup);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.target_Path);
            this.Controls.Add(this.txtBusy);
            this.Controls.Add(this.cb_UpdatedAdsPath);
            this.Controls.Add(this.cb_DatabaseMigrated);
            this.Controls.Add(this.cb_DatabaseExist);
            this.Controls.Add(this.cb_createDatabase);
            this.Controls.Add(this.Zip_Path);
            this.Controls.Add(this.btnStartMigration);
            this.Controls.Add(this.btnFindFolder);
            this.Controls.Add(this.Source_Path);
            this.Controls.Add(this.btnCreateBackup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Ixvelia migration tool V1.01";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Each field is created in InitializeComponent. The check boxes are the only progress
        /// record the form keeps, and Form1 reads some back, such as cbZipfilefound and
        /// cb_DatabaseMigrated in its constructor.
        /// </summary>
        private System.Windows.Forms.Button btnCreateBackup;
        private System.Windows.Forms.TextBox Source_Path;
        private System.Windows.Forms.Button btnFindFolder;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button btnStartMigration;
        private System.Windows.Forms.TextBox Zip_Path;
        private System.Windows.Forms.CheckBox cb_createDatabase;
        private System.Windows.Forms.CheckBox cb_DatabaseExist;
        private System.Windows.Forms.CheckBox cb_DatabaseMigrated;
        private System.Windows.Forms.CheckBox cb_UpdatedAdsPath;
        private System.Windows.Forms.Label txtBusy;
        private System.Windows.Forms.TextBox target_Path;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox cbCreateBackup;
        private System.Windows.Forms.CheckBox cbOldDbpathFound;
        private System.Windows.Forms.CheckBox cbZipfilefound;
        private System.Windows.Forms.CheckBox cbNewDbPathReady;
        private System.Windows.Forms.CheckBox cbMoveDataFinished;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
