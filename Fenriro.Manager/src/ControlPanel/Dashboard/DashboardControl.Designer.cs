namespace Fenriro.Manager.ControlPanel.Dashboard
{
    partial class DashboardControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DashboardControl));
            this.trendKPI1 = new Fenriro.Manager.ControlPanel.KPIs.TrendKPI();
            this.backupDriveKPI1 = new Fenriro.Manager.ControlPanel.KPIs.BackupDriveKPI();
            this.dashboardErrorsControl1 = new Fenriro.Manager.ControlPanel.Dashboard.DashboardErrorsControl();
            this.dashboardChangesControl1 = new Fenriro.Manager.ControlPanel.Dashboard.DashboardChangesControl();
            this.dashboardHistoryControl1 = new Fenriro.Manager.ControlPanel.Dashboard.DashboardHistoryControl();
            this.splKPIs = new System.Windows.Forms.SplitContainer();
            this.splMain = new System.Windows.Forms.SplitContainer();
            this.tabMain = new Lannoto.Controls.CustomTabControl();
            this.tbpLatestBackups = new System.Windows.Forms.TabPage();
            this.tbpLatestSync = new System.Windows.Forms.TabPage();
            this.dashboardSyncHistoryControl1 = new Fenriro.Manager.ControlPanel.Dashboard.DashboardSyncHistoryControl();
            this.tbpChanges = new System.Windows.Forms.TabPage();
            this.tbpErrors = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlWarnings = new System.Windows.Forms.Panel();
            this.lblWarnings = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.splKPIs.Panel1.SuspendLayout();
            this.splKPIs.Panel2.SuspendLayout();
            this.splKPIs.SuspendLayout();
            this.splMain.Panel1.SuspendLayout();
            this.splMain.Panel2.SuspendLayout();
            this.splMain.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tbpLatestBackups.SuspendLayout();
            this.tbpLatestSync.SuspendLayout();
            this.tbpChanges.SuspendLayout();
            this.tbpErrors.SuspendLayout();
            this.pnlWarnings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // trendKPI1
            // 
            this.trendKPI1.BackColor = System.Drawing.Color.Transparent;
            this.trendKPI1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.trendKPI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trendKPI1.Location = new System.Drawing.Point(0, 0);
            this.trendKPI1.Name = "trendKPI1";
            this.trendKPI1.Size = new System.Drawing.Size(371, 201);
            this.trendKPI1.TabIndex = 2;
            // 
            // backupDriveKPI1
            // 
            this.backupDriveKPI1.BackColor = System.Drawing.Color.Transparent;
            this.backupDriveKPI1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.backupDriveKPI1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.backupDriveKPI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.backupDriveKPI1.Location = new System.Drawing.Point(0, 0);
            this.backupDriveKPI1.Name = "backupDriveKPI1";
            this.backupDriveKPI1.ParentSplitContainer = null;
            this.backupDriveKPI1.Size = new System.Drawing.Size(245, 201);
            this.backupDriveKPI1.TabIndex = 1;
            // 
            // dashboardErrorsControl1
            // 
            this.dashboardErrorsControl1.BackColor = System.Drawing.Color.Transparent;
            this.dashboardErrorsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dashboardErrorsControl1.Location = new System.Drawing.Point(0, 0);
            this.dashboardErrorsControl1.Name = "dashboardErrorsControl1";
            this.dashboardErrorsControl1.Size = new System.Drawing.Size(613, 314);
            this.dashboardErrorsControl1.TabIndex = 27;
            // 
            // dashboardChangesControl1
            // 
            this.dashboardChangesControl1.BackColor = System.Drawing.Color.Transparent;
            this.dashboardChangesControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dashboardChangesControl1.Location = new System.Drawing.Point(0, 0);
            this.dashboardChangesControl1.Name = "dashboardChangesControl1";
            this.dashboardChangesControl1.Size = new System.Drawing.Size(613, 314);
            this.dashboardChangesControl1.TabIndex = 26;
            // 
            // dashboardHistoryControl1
            // 
            this.dashboardHistoryControl1.BackColor = System.Drawing.Color.Transparent;
            this.dashboardHistoryControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dashboardHistoryControl1.Location = new System.Drawing.Point(0, 0);
            this.dashboardHistoryControl1.Name = "dashboardHistoryControl1";
            this.dashboardHistoryControl1.Size = new System.Drawing.Size(613, 314);
            this.dashboardHistoryControl1.TabIndex = 25;
            // 
            // splKPIs
            // 
            this.splKPIs.BackColor = System.Drawing.Color.Transparent;
            this.splKPIs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splKPIs.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splKPIs.Location = new System.Drawing.Point(10, 10);
            this.splKPIs.Name = "splKPIs";
            // 
            // splKPIs.Panel1
            // 
            this.splKPIs.Panel1.BackColor = System.Drawing.Color.White;
            this.splKPIs.Panel1.Controls.Add(this.backupDriveKPI1);
            // 
            // splKPIs.Panel2
            // 
            this.splKPIs.Panel2.BackColor = System.Drawing.Color.White;
            this.splKPIs.Panel2.Controls.Add(this.trendKPI1);
            this.splKPIs.Size = new System.Drawing.Size(621, 201);
            this.splKPIs.SplitterDistance = 245;
            this.splKPIs.SplitterWidth = 5;
            this.splKPIs.TabIndex = 3;
            // 
            // splMain
            // 
            this.splMain.BackColor = System.Drawing.Color.WhiteSmoke;
            this.splMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splMain.Location = new System.Drawing.Point(0, 0);
            this.splMain.Name = "splMain";
            this.splMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splMain.Panel1
            // 
            this.splMain.Panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.splMain.Panel1.Controls.Add(this.splKPIs);
            this.splMain.Panel1.Padding = new System.Windows.Forms.Padding(10, 10, 10, 5);
            // 
            // splMain.Panel2
            // 
            this.splMain.Panel2.BackColor = System.Drawing.Color.WhiteSmoke;
            this.splMain.Panel2.Controls.Add(this.tabMain);
            this.splMain.Panel2.Controls.Add(this.panel1);
            this.splMain.Panel2.Controls.Add(this.pnlWarnings);
            this.splMain.Panel2.Padding = new System.Windows.Forms.Padding(10, 5, 10, 5);
            this.splMain.Size = new System.Drawing.Size(641, 610);
            this.splMain.SplitterDistance = 216;
            this.splMain.SplitterWidth = 2;
            this.splMain.TabIndex = 29;
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tbpLatestBackups);
            this.tabMain.Controls.Add(this.tbpLatestSync);
            this.tabMain.Controls.Add(this.tbpChanges);
            this.tabMain.Controls.Add(this.tbpErrors);
            this.tabMain.DisplayStyle = Lannoto.Controls.TabStyle.VS2005;
            // 
            // 
            // 
            this.tabMain.DisplayStyleProvider.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.tabMain.DisplayStyleProvider.BorderColorHot = System.Drawing.SystemColors.ControlDark;
            this.tabMain.DisplayStyleProvider.BorderColorSelected = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.tabMain.DisplayStyleProvider.CloserColor = System.Drawing.Color.DarkGray;
            this.tabMain.DisplayStyleProvider.FocusTrack = false;
            this.tabMain.DisplayStyleProvider.HotTrack = true;
            this.tabMain.DisplayStyleProvider.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tabMain.DisplayStyleProvider.Opacity = 1F;
            this.tabMain.DisplayStyleProvider.Overlap = 0;
            this.tabMain.DisplayStyleProvider.Padding = new System.Drawing.Point(6, 3);
            this.tabMain.DisplayStyleProvider.Radius = 10;
            this.tabMain.DisplayStyleProvider.ShowTabCloser = false;
            this.tabMain.DisplayStyleProvider.TextColor = System.Drawing.SystemColors.ControlText;
            this.tabMain.DisplayStyleProvider.TextColorDisabled = System.Drawing.SystemColors.ControlDark;
            this.tabMain.DisplayStyleProvider.TextColorSelected = System.Drawing.SystemColors.ControlText;
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.HotTrack = true;
            this.tabMain.Location = new System.Drawing.Point(10, 46);
            this.tabMain.Margin = new System.Windows.Forms.Padding(0);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(621, 341);
            this.tabMain.TabIndex = 29;
            // 
            // tbpLatestBackups
            // 
            this.tbpLatestBackups.BackColor = System.Drawing.Color.White;
            this.tbpLatestBackups.Controls.Add(this.dashboardHistoryControl1);
            this.tbpLatestBackups.Location = new System.Drawing.Point(4, 23);
            this.tbpLatestBackups.Name = "tbpLatestBackups";
            this.tbpLatestBackups.Size = new System.Drawing.Size(613, 314);
            this.tbpLatestBackups.TabIndex = 0;
            this.tbpLatestBackups.Text = "Latest Backups";
            this.tbpLatestBackups.UseVisualStyleBackColor = true;
            // 
            // tbpLatestSync
            // 
            this.tbpLatestSync.Controls.Add(this.dashboardSyncHistoryControl1);
            this.tbpLatestSync.Location = new System.Drawing.Point(4, 23);
            this.tbpLatestSync.Name = "tbpLatestSync";
            this.tbpLatestSync.Size = new System.Drawing.Size(613, 314);
            this.tbpLatestSync.TabIndex = 3;
            this.tbpLatestSync.Text = "2nd Backup Drive History ";
            this.tbpLatestSync.UseVisualStyleBackColor = true;
            // 
            // dashboardSyncHistoryControl1
            // 
            this.dashboardSyncHistoryControl1.BackColor = System.Drawing.Color.Transparent;
            this.dashboardSyncHistoryControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dashboardSyncHistoryControl1.Location = new System.Drawing.Point(0, 0);
            this.dashboardSyncHistoryControl1.Name = "dashboardSyncHistoryControl1";
            this.dashboardSyncHistoryControl1.Size = new System.Drawing.Size(613, 314);
            this.dashboardSyncHistoryControl1.TabIndex = 0;
            // 
            // tbpChanges
            // 
            this.tbpChanges.BackColor = System.Drawing.Color.White;
            this.tbpChanges.Controls.Add(this.dashboardChangesControl1);
            this.tbpChanges.Location = new System.Drawing.Point(4, 23);
            this.tbpChanges.Name = "tbpChanges";
            this.tbpChanges.Size = new System.Drawing.Size(613, 314);
            this.tbpChanges.TabIndex = 1;
            this.tbpChanges.Text = "Changed Files Since Last Backup";
            this.tbpChanges.UseVisualStyleBackColor = true;
            // 
            // tbpErrors
            // 
            this.tbpErrors.BackColor = System.Drawing.Color.White;
            this.tbpErrors.Controls.Add(this.dashboardErrorsControl1);
            this.tbpErrors.Location = new System.Drawing.Point(4, 23);
            this.tbpErrors.Name = "tbpErrors";
            this.tbpErrors.Size = new System.Drawing.Size(613, 314);
            this.tbpErrors.TabIndex = 2;
            this.tbpErrors.Text = "Errors Since Last Backup";
            this.tbpErrors.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(10, 38);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(621, 8);
            this.panel1.TabIndex = 31;
            // 
            // pnlWarnings
            // 
            this.pnlWarnings.BackColor = System.Drawing.Color.Ivory;
            this.pnlWarnings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlWarnings.Controls.Add(this.lblWarnings);
            this.pnlWarnings.Controls.Add(this.pictureBox1);
            this.pnlWarnings.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlWarnings.Location = new System.Drawing.Point(10, 5);
            this.pnlWarnings.Name = "pnlWarnings";
            this.pnlWarnings.Size = new System.Drawing.Size(621, 33);
            this.pnlWarnings.TabIndex = 30;
            // 
            // lblWarnings
            // 
            this.lblWarnings.AutoSize = true;
            this.lblWarnings.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblWarnings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWarnings.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblWarnings.Location = new System.Drawing.Point(38, 7);
            this.lblWarnings.Name = "lblWarnings";
            this.lblWarnings.Size = new System.Drawing.Size(481, 15);
            this.lblWarnings.TabIndex = 1;
            this.lblWarnings.Text = "Failed to backup one or more files during the last backup (click here for further" +
                " details...)";
            this.lblWarnings.Click += new System.EventHandler(this.lblWarnings_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(38, 31);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // DashboardControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.splMain);
            this.Name = "DashboardControl";
            this.Size = new System.Drawing.Size(641, 610);
            this.splKPIs.Panel1.ResumeLayout(false);
            this.splKPIs.Panel2.ResumeLayout(false);
            this.splKPIs.ResumeLayout(false);
            this.splMain.Panel1.ResumeLayout(false);
            this.splMain.Panel2.ResumeLayout(false);
            this.splMain.ResumeLayout(false);
            this.tabMain.ResumeLayout(false);
            this.tbpLatestBackups.ResumeLayout(false);
            this.tbpLatestSync.ResumeLayout(false);
            this.tbpChanges.ResumeLayout(false);
            this.tbpErrors.ResumeLayout(false);
            this.pnlWarnings.ResumeLayout(false);
            this.pnlWarnings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Fenriro.Manager.ControlPanel.Dashboard.DashboardHistoryControl dashboardHistoryControl1;
        private Fenriro.Manager.ControlPanel.Dashboard.DashboardChangesControl dashboardChangesControl1;
        private Fenriro.Manager.ControlPanel.Dashboard.DashboardErrorsControl dashboardErrorsControl1;
        private Fenriro.Manager.ControlPanel.KPIs.BackupDriveKPI backupDriveKPI1;
        private Fenriro.Manager.ControlPanel.KPIs.TrendKPI trendKPI1;
        private System.Windows.Forms.SplitContainer splKPIs;
        private System.Windows.Forms.SplitContainer splMain;
        private Lannoto.Controls.CustomTabControl tabMain;
        private System.Windows.Forms.TabPage tbpLatestBackups;
        private System.Windows.Forms.TabPage tbpChanges;
        private System.Windows.Forms.TabPage tbpErrors;
        private System.Windows.Forms.Panel pnlWarnings;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblWarnings;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TabPage tbpLatestSync;
        private Fenriro.Manager.ControlPanel.Dashboard.DashboardSyncHistoryControl dashboardSyncHistoryControl1;
    }
}
