namespace Fenriro.Manager.ControlPanel
{
    partial class frmDriveMigrator
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDriveMigrator));
            this.rbDontMigrate = new System.Windows.Forms.RadioButton();
            this.rbMigrate = new System.Windows.Forms.RadioButton();
            this.lblPercentage = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.prgProgress = new System.Windows.Forms.ProgressBar();
            this.pnlButtons1 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.pnlTop2 = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.tmrProgressCheck = new System.Windows.Forms.Timer(this.components);
            this.pnlOptions = new System.Windows.Forms.Panel();
            this.pbAttachWarning = new System.Windows.Forms.PictureBox();
            this.rbAttach = new System.Windows.Forms.RadioButton();
            this.lblAttachText = new System.Windows.Forms.Label();
            this.pbMaintenanceWarning = new System.Windows.Forms.PictureBox();
            this.lblMaintenanceWarning = new System.Windows.Forms.Label();
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.lblETR = new System.Windows.Forms.Label();
            this.lblFileName = new System.Windows.Forms.Label();
            this.pnlSuccess = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pbState = new System.Windows.Forms.PictureBox();
            this.pnlErrors = new System.Windows.Forms.Panel();
            this.lblErrors = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pnlButtons2 = new System.Windows.Forms.Panel();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.pnlAborted = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pnlButtons1.SuspendLayout();
            this.pnlTop2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.pnlOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbAttachWarning)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMaintenanceWarning)).BeginInit();
            this.pnlProgress.SuspendLayout();
            this.pnlSuccess.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbState)).BeginInit();
            this.pnlErrors.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlButtons2.SuspendLayout();
            this.pnlAborted.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // rbDontMigrate
            // 
            this.rbDontMigrate.AutoSize = true;
            this.rbDontMigrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbDontMigrate.Location = new System.Drawing.Point(49, 129);
            this.rbDontMigrate.Name = "rbDontMigrate";
            this.rbDontMigrate.Size = new System.Drawing.Size(417, 21);
            this.rbDontMigrate.TabIndex = 1;
            this.rbDontMigrate.Text = "Restart backup from scratch (you will lose any older versions).";
            this.rbDontMigrate.UseVisualStyleBackColor = true;
            // 
            // rbMigrate
            // 
            this.rbMigrate.AutoSize = true;
            this.rbMigrate.Checked = true;
            this.rbMigrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbMigrate.Location = new System.Drawing.Point(49, 11);
            this.rbMigrate.Name = "rbMigrate";
            this.rbMigrate.Size = new System.Drawing.Size(387, 21);
            this.rbMigrate.TabIndex = 0;
            this.rbMigrate.TabStop = true;
            this.rbMigrate.Text = "Migrate all backup data and old versions to the new Drive";
            this.rbMigrate.UseVisualStyleBackColor = true;
            // 
            // lblPercentage
            // 
            this.lblPercentage.AutoSize = true;
            this.lblPercentage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPercentage.Location = new System.Drawing.Point(507, 66);
            this.lblPercentage.Name = "lblPercentage";
            this.lblPercentage.Size = new System.Drawing.Size(18, 15);
            this.lblPercentage.TabIndex = 2;
            this.lblPercentage.Text = "%";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(46, 45);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(47, 15);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.Text = "Status";
            // 
            // prgProgress
            // 
            this.prgProgress.Location = new System.Drawing.Point(46, 65);
            this.prgProgress.MarqueeAnimationSpeed = 25;
            this.prgProgress.Name = "prgProgress";
            this.prgProgress.Size = new System.Drawing.Size(452, 18);
            this.prgProgress.TabIndex = 0;
            // 
            // pnlButtons1
            // 
            this.pnlButtons1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlButtons1.BackgroundImage")));
            this.pnlButtons1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlButtons1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlButtons1.Controls.Add(this.btnCancel);
            this.pnlButtons1.Controls.Add(this.btnOK);
            this.pnlButtons1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons1.Location = new System.Drawing.Point(0, 231);
            this.pnlButtons1.Name = "pnlButtons1";
            this.pnlButtons1.Size = new System.Drawing.Size(563, 36);
            this.pnlButtons1.TabIndex = 27;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(450, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(101, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(325, 5);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(119, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "Change Drive";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // pnlTop2
            // 
            this.pnlTop2.BackgroundImage = global::Fenriro.Manager.Properties.Resources.LannotoBanner;
            this.pnlTop2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlTop2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTop2.Controls.Add(this.pictureBox2);
            this.pnlTop2.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTop2.Location = new System.Drawing.Point(0, 0);
            this.pnlTop2.Name = "pnlTop2";
            this.pnlTop2.Size = new System.Drawing.Size(563, 58);
            this.pnlTop2.TabIndex = 28;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Image = global::Fenriro.Manager.Properties.Resources.ProductLogoPlaceHolder_DarkBackground;
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(382, -1);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(180, 58);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            // 
            // tmrProgressCheck
            // 
            this.tmrProgressCheck.Interval = 1000;
            this.tmrProgressCheck.Tick += new System.EventHandler(this.tmrProgressCheck_Tick);
            // 
            // pnlOptions
            // 
            this.pnlOptions.Controls.Add(this.pbAttachWarning);
            this.pnlOptions.Controls.Add(this.rbAttach);
            this.pnlOptions.Controls.Add(this.rbMigrate);
            this.pnlOptions.Controls.Add(this.lblAttachText);
            this.pnlOptions.Controls.Add(this.pbMaintenanceWarning);
            this.pnlOptions.Controls.Add(this.lblMaintenanceWarning);
            this.pnlOptions.Controls.Add(this.rbDontMigrate);
            this.pnlOptions.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlOptions.Location = new System.Drawing.Point(0, 58);
            this.pnlOptions.Name = "pnlOptions";
            this.pnlOptions.Size = new System.Drawing.Size(563, 200);
            this.pnlOptions.TabIndex = 29;
            // 
            // pbAttachWarning
            // 
            this.pbAttachWarning.BackColor = System.Drawing.Color.Transparent;
            this.pbAttachWarning.Image = ((System.Drawing.Image)(resources.GetObject("pbAttachWarning.Image")));
            this.pbAttachWarning.Location = new System.Drawing.Point(24, 73);
            this.pbAttachWarning.Name = "pbAttachWarning";
            this.pbAttachWarning.Size = new System.Drawing.Size(20, 20);
            this.pbAttachWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbAttachWarning.TabIndex = 46;
            this.pbAttachWarning.TabStop = false;
            this.pbAttachWarning.Visible = false;
            // 
            // rbAttach
            // 
            this.rbAttach.AutoSize = true;
            this.rbAttach.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbAttach.Location = new System.Drawing.Point(49, 70);
            this.rbAttach.Name = "rbAttach";
            this.rbAttach.Size = new System.Drawing.Size(332, 21);
            this.rbAttach.TabIndex = 44;
            this.rbAttach.Text = "Continue backing up to an existing backup folder";
            this.rbAttach.UseVisualStyleBackColor = true;
            // 
            // lblAttachText
            // 
            this.lblAttachText.AutoSize = true;
            this.lblAttachText.BackColor = System.Drawing.Color.Transparent;
            this.lblAttachText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lblAttachText.ForeColor = System.Drawing.Color.DimGray;
            this.lblAttachText.Location = new System.Drawing.Point(65, 89);
            this.lblAttachText.Name = "lblAttachText";
            this.lblAttachText.Size = new System.Drawing.Size(463, 30);
            this.lblAttachText.TabIndex = 45;
            this.lblAttachText.Text = "You have not selected a suitable [%DestFolder%] backup folder.  Please ensure you \r\nselect the folder called [%DestFolder%] which contains your backup.";
            this.lblAttachText.Visible = false;
            // 
            // pbMaintenanceWarning
            // 
            this.pbMaintenanceWarning.BackColor = System.Drawing.Color.Transparent;
            this.pbMaintenanceWarning.Image = ((System.Drawing.Image)(resources.GetObject("pbMaintenanceWarning.Image")));
            this.pbMaintenanceWarning.Location = new System.Drawing.Point(24, 12);
            this.pbMaintenanceWarning.Name = "pbMaintenanceWarning";
            this.pbMaintenanceWarning.Size = new System.Drawing.Size(20, 20);
            this.pbMaintenanceWarning.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbMaintenanceWarning.TabIndex = 42;
            this.pbMaintenanceWarning.TabStop = false;
            this.pbMaintenanceWarning.Visible = false;
            // 
            // lblMaintenanceWarning
            // 
            this.lblMaintenanceWarning.AutoSize = true;
            this.lblMaintenanceWarning.BackColor = System.Drawing.Color.Transparent;
            this.lblMaintenanceWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lblMaintenanceWarning.ForeColor = System.Drawing.Color.DimGray;
            this.lblMaintenanceWarning.Location = new System.Drawing.Point(65, 31);
            this.lblMaintenanceWarning.Name = "lblMaintenanceWarning";
            this.lblMaintenanceWarning.Size = new System.Drawing.Size(388, 30);
            this.lblMaintenanceWarning.TabIndex = 43;
            this.lblMaintenanceWarning.Text = "Drive migration is not available because there isn't enough free space \r\non the selected drive.";
            this.lblMaintenanceWarning.Visible = false;
            // 
            // pnlProgress
            // 
            this.pnlProgress.Controls.Add(this.lblETR);
            this.pnlProgress.Controls.Add(this.lblFileName);
            this.pnlProgress.Controls.Add(this.lblPercentage);
            this.pnlProgress.Controls.Add(this.lblStatus);
            this.pnlProgress.Controls.Add(this.prgProgress);
            this.pnlProgress.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlProgress.Location = new System.Drawing.Point(0, 258);
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Size = new System.Drawing.Size(563, 150);
            this.pnlProgress.TabIndex = 30;
            this.pnlProgress.Visible = false;
            // 
            // lblETR
            // 
            this.lblETR.AutoSize = true;
            this.lblETR.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblETR.Location = new System.Drawing.Point(46, 110);
            this.lblETR.Name = "lblETR";
            this.lblETR.Size = new System.Drawing.Size(85, 15);
            this.lblETR.TabIndex = 5;
            this.lblETR.Text = "(Calculating...)";
            // 
            // lblFileName
            // 
            this.lblFileName.AutoSize = true;
            this.lblFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFileName.ForeColor = System.Drawing.Color.DimGray;
            this.lblFileName.Location = new System.Drawing.Point(46, 86);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new System.Drawing.Size(0, 13);
            this.lblFileName.TabIndex = 3;
            // 
            // pnlSuccess
            // 
            this.pnlSuccess.Controls.Add(this.label1);
            this.pnlSuccess.Controls.Add(this.pbState);
            this.pnlSuccess.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlSuccess.Location = new System.Drawing.Point(0, 408);
            this.pnlSuccess.Name = "pnlSuccess";
            this.pnlSuccess.Size = new System.Drawing.Size(563, 150);
            this.pnlSuccess.TabIndex = 31;
            this.pnlSuccess.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(88, 70);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(365, 17);
            this.label1.TabIndex = 6;
            this.label1.Text = "All your backup data has been migrated to the new Drive";
            // 
            // pbState
            // 
            this.pbState.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pbState.Image = global::Fenriro.Manager.Properties.Resources.SaveSmall;
            this.pbState.Location = new System.Drawing.Point(49, 62);
            this.pbState.Name = "pbState";
            this.pbState.Size = new System.Drawing.Size(32, 32);
            this.pbState.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbState.TabIndex = 5;
            this.pbState.TabStop = false;
            // 
            // pnlErrors
            // 
            this.pnlErrors.Controls.Add(this.lblErrors);
            this.pnlErrors.Controls.Add(this.label2);
            this.pnlErrors.Controls.Add(this.pictureBox1);
            this.pnlErrors.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlErrors.Location = new System.Drawing.Point(0, 558);
            this.pnlErrors.Name = "pnlErrors";
            this.pnlErrors.Size = new System.Drawing.Size(563, 150);
            this.pnlErrors.TabIndex = 32;
            this.pnlErrors.Visible = false;
            // 
            // lblErrors
            // 
            this.lblErrors.AutoSize = true;
            this.lblErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrors.ForeColor = System.Drawing.Color.Red;
            this.lblErrors.Location = new System.Drawing.Point(88, 95);
            this.lblErrors.Name = "lblErrors";
            this.lblErrors.Size = new System.Drawing.Size(57, 13);
            this.lblErrors.TabIndex = 9;
            this.lblErrors.Text = "(0 errors...)";
            this.lblErrors.Click += new System.EventHandler(this.lblErrors_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(88, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(344, 17);
            this.label2.TabIndex = 8;
            this.label2.Text = "Unable to migrate your backup data to the new Drive.";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Image = global::Fenriro.Manager.Properties.Resources.Alert32;
            this.pictureBox1.Location = new System.Drawing.Point(49, 60);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // pnlButtons2
            // 
            this.pnlButtons2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlButtons2.BackgroundImage")));
            this.pnlButtons2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlButtons2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlButtons2.Controls.Add(this.btnStop);
            this.pnlButtons2.Controls.Add(this.btnFinish);
            this.pnlButtons2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons2.Location = new System.Drawing.Point(0, 195);
            this.pnlButtons2.Name = "pnlButtons2";
            this.pnlButtons2.Size = new System.Drawing.Size(563, 36);
            this.pnlButtons2.TabIndex = 33;
            this.pnlButtons2.Visible = false;
            // 
            // btnStop
            // 
            this.btnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(450, 5);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(101, 23);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "Stop Migrating";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFinish.Enabled = false;
            this.btnFinish.Location = new System.Drawing.Point(325, 5);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(119, 23);
            this.btnFinish.TabIndex = 0;
            this.btnFinish.Text = "Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // pnlAborted
            // 
            this.pnlAborted.Controls.Add(this.label4);
            this.pnlAborted.Controls.Add(this.pictureBox3);
            this.pnlAborted.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlAborted.Location = new System.Drawing.Point(0, 708);
            this.pnlAborted.Name = "pnlAborted";
            this.pnlAborted.Size = new System.Drawing.Size(563, 150);
            this.pnlAborted.TabIndex = 34;
            this.pnlAborted.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(88, 68);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(113, 17);
            this.label4.TabIndex = 8;
            this.label4.Text = "Migrate Aborted.";
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox3.Image = global::Fenriro.Manager.Properties.Resources.Alert32;
            this.pictureBox3.Location = new System.Drawing.Point(49, 60);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(32, 32);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox3.TabIndex = 7;
            this.pictureBox3.TabStop = false;
            // 
            // frmDriveMigrator
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(563, 267);
            this.ControlBox = false;
            this.Controls.Add(this.pnlAborted);
            this.Controls.Add(this.pnlButtons2);
            this.Controls.Add(this.pnlButtons1);
            this.Controls.Add(this.pnlErrors);
            this.Controls.Add(this.pnlSuccess);
            this.Controls.Add(this.pnlProgress);
            this.Controls.Add(this.pnlOptions);
            this.Controls.Add(this.pnlTop2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(565, 269);
            this.Name = "frmDriveMigrator";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Migrate Backup Drive Tool";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmDriveMigrator_FormClosed);
            this.pnlButtons1.ResumeLayout(false);
            this.pnlTop2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.pnlOptions.ResumeLayout(false);
            this.pnlOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbAttachWarning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMaintenanceWarning)).EndInit();
            this.pnlProgress.ResumeLayout(false);
            this.pnlProgress.PerformLayout();
            this.pnlSuccess.ResumeLayout(false);
            this.pnlSuccess.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbState)).EndInit();
            this.pnlErrors.ResumeLayout(false);
            this.pnlErrors.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlButtons2.ResumeLayout(false);
            this.pnlAborted.ResumeLayout(false);
            this.pnlAborted.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.RadioButton rbDontMigrate;
        private System.Windows.Forms.RadioButton rbMigrate;
        private System.Windows.Forms.ProgressBar prgProgress;
        private System.Windows.Forms.Panel pnlButtons1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblPercentage;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Panel pnlTop2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Timer tmrProgressCheck;
        private System.Windows.Forms.Panel pnlOptions;
        private System.Windows.Forms.Panel pnlProgress;
        private System.Windows.Forms.Panel pnlSuccess;
        private System.Windows.Forms.Panel pnlErrors;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pbState;
        private System.Windows.Forms.Label lblErrors;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel pnlButtons2;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Label lblMaintenanceWarning;
        private System.Windows.Forms.PictureBox pbMaintenanceWarning;
        private System.Windows.Forms.Label lblETR;
        private System.Windows.Forms.Label lblFileName;
        private System.Windows.Forms.Panel pnlAborted;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.RadioButton rbAttach;
        private System.Windows.Forms.Label lblAttachText;
        private System.Windows.Forms.PictureBox pbAttachWarning;
    }
}
