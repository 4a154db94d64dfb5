namespace Fenriro.Manager.ControlPanel
{
    partial class frmChangedFilesForBackup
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmChangedFilesForBackup));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.splMain = new System.Windows.Forms.SplitContainer();
            this.pnlError = new System.Windows.Forms.Panel();
            this.btnRetry = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lstChanges = new System.Windows.Forms.ListView();
            this.colTimeStamp = new System.Windows.Forms.ColumnHeader();
            this.colMain = new System.Windows.Forms.ColumnHeader();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.colFolder = new System.Windows.Forms.ColumnHeader();
            this.ctxMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnExcludeFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tlsMoreOptions = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.btnShowHiddenChanges = new System.Windows.Forms.ToolStripButton();
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.lblTimeStamp = new System.Windows.Forms.Label();
            this.lblModuleName = new System.Windows.Forms.Label();
            this.splMain.Panel1.SuspendLayout();
            this.splMain.Panel2.SuspendLayout();
            this.splMain.SuspendLayout();
            this.pnlError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.ctxMenuStrip.SuspendLayout();
            this.tlsMoreOptions.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "blankSmall.png");
            this.imageList1.Images.SetKeyName(1, "Add16.png");
            this.imageList1.Images.SetKeyName(2, "editSmall16.png");
            this.imageList1.Images.SetKeyName(3, "deleteSmall.png");
            this.imageList1.Images.SetKeyName(4, "Messagebox_info.png");
            this.imageList1.Images.SetKeyName(5, "Alert16.png");
            // 
            // splMain
            // 
            this.splMain.BackColor = System.Drawing.Color.White;
            this.splMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splMain.Location = new System.Drawing.Point(0, 38);
            this.splMain.Name = "splMain";
            this.splMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splMain.Panel1
            // 
            this.splMain.Panel1.BackColor = System.Drawing.Color.White;
            this.splMain.Panel1.Controls.Add(this.pnlError);
            // 
            // splMain.Panel2
            // 
            this.splMain.Panel2.Controls.Add(this.lstChanges);
            this.splMain.Panel2.Controls.Add(this.tlsMoreOptions);
            this.splMain.Size = new System.Drawing.Size(784, 524);
            this.splMain.SplitterDistance = 185;
            this.splMain.TabIndex = 6;
            // 
            // pnlError
            // 
            this.pnlError.BackColor = System.Drawing.Color.White;
            this.pnlError.Controls.Add(this.btnRetry);
            this.pnlError.Controls.Add(this.label2);
            this.pnlError.Controls.Add(this.pictureBox1);
            this.pnlError.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlError.Location = new System.Drawing.Point(0, 0);
            this.pnlError.Name = "pnlError";
            this.pnlError.Size = new System.Drawing.Size(784, 138);
            this.pnlError.TabIndex = 4;
            // 
            // btnRetry
            // 
            this.btnRetry.Location = new System.Drawing.Point(66, 82);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.Size = new System.Drawing.Size(88, 23);
            this.btnRetry.TabIndex = 3;
            this.btnRetry.Text = "Refresh";
            this.btnRetry.UseVisualStyleBackColor = true;
            this.btnRetry.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.SteelBlue;
            this.label2.Location = new System.Drawing.Point(63, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(228, 15);
            this.label2.TabIndex = 1;
            this.label2.Text = "No changes were backed up at this time.";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Location = new System.Drawing.Point(19, 34);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(38, 38);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lstChanges
            // 
            this.lstChanges.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstChanges.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTimeStamp,
            this.colMain,
            this.colStatus,
            this.colFolder});
            this.lstChanges.ContextMenuStrip = this.ctxMenuStrip;
            this.lstChanges.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstChanges.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lstChanges.ForeColor = System.Drawing.Color.DimGray;
            this.lstChanges.FullRowSelect = true;
            this.lstChanges.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstChanges.Location = new System.Drawing.Point(0, 0);
            this.lstChanges.Name = "lstChanges";
            this.lstChanges.Size = new System.Drawing.Size(784, 335);
            this.lstChanges.SmallImageList = this.imageList1;
            this.lstChanges.TabIndex = 0;
            this.lstChanges.UseCompatibleStateImageBehavior = false;
            this.lstChanges.View = System.Windows.Forms.View.Details;
            this.lstChanges.DoubleClick += new System.EventHandler(this.lstChanges_DoubleClick);
            // 
            // colTimeStamp
            // 
            this.colTimeStamp.Text = "Time";
            this.colTimeStamp.Width = 195;
            // 
            // colMain
            // 
            this.colMain.Text = "";
            this.colMain.Width = 263;
            // 
            // colStatus
            // 
            this.colStatus.Text = "Backup Status";
            this.colStatus.Width = 297;
            // 
            // colFolder
            // 
            this.colFolder.Text = "";
            // 
            // ctxMenuStrip
            // 
            this.ctxMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnExcludeFile});
            this.ctxMenuStrip.Name = "ctxMenuStrip";
            this.ctxMenuStrip.Size = new System.Drawing.Size(276, 26);
            this.ctxMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenuStrip_Opening);
            // 
            // btnExcludeFile
            // 
            this.btnExcludeFile.Image = ((System.Drawing.Image)(resources.GetObject("btnExcludeFile.Image")));
            this.btnExcludeFile.Name = "btnExcludeFile";
            this.btnExcludeFile.Size = new System.Drawing.Size(275, 22);
            this.btnExcludeFile.Text = "Exclude this file from future backups...";
            this.btnExcludeFile.Click += new System.EventHandler(this.btnExcludeFile_Click);
            // 
            // tlsMoreOptions
            // 
            this.tlsMoreOptions.BackColor = System.Drawing.Color.White;
            this.tlsMoreOptions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tlsMoreOptions.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tlsMoreOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.btnShowHiddenChanges});
            this.tlsMoreOptions.Location = new System.Drawing.Point(0, 291);
            this.tlsMoreOptions.Name = "tlsMoreOptions";
            this.tlsMoreOptions.Size = new System.Drawing.Size(743, 25);
            this.tlsMoreOptions.TabIndex = 2;
            this.tlsMoreOptions.Text = "toolStrip1";
            this.tlsMoreOptions.Visible = false;
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripLabel1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripLabel1.Image")));
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(16, 22);
            this.toolStripLabel1.Text = "toolStripLabel1";
            // 
            // btnShowHiddenChanges
            // 
            this.btnShowHiddenChanges.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Underline);
            this.btnShowHiddenChanges.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnShowHiddenChanges.Image = ((System.Drawing.Image)(resources.GetObject("btnShowHiddenChanges.Image")));
            this.btnShowHiddenChanges.Name = "btnShowHiddenChanges";
            this.btnShowHiddenChanges.Size = new System.Drawing.Size(161, 22);
            this.btnShowHiddenChanges.Text = "Show 0 hidden changes...";
            this.btnShowHiddenChanges.Visible = false;
            this.btnShowHiddenChanges.Click += new System.EventHandler(this.btnShowHiddenChanges_Click);
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlTitle.Controls.Add(this.lblTimeStamp);
            this.pnlTitle.Controls.Add(this.lblModuleName);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(0, 0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(784, 38);
            this.pnlTitle.TabIndex = 21;
            // 
            // lblTimeStamp
            // 
            this.lblTimeStamp.AutoSize = true;
            this.lblTimeStamp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimeStamp.ForeColor = System.Drawing.Color.Black;
            this.lblTimeStamp.Location = new System.Drawing.Point(192, 12);
            this.lblTimeStamp.Name = "lblTimeStamp";
            this.lblTimeStamp.Size = new System.Drawing.Size(32, 15);
            this.lblTimeStamp.TabIndex = 1;
            this.lblTimeStamp.Text = "[TS]";
            // 
            // lblModuleName
            // 
            this.lblModuleName.AutoSize = true;
            this.lblModuleName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblModuleName.ForeColor = System.Drawing.Color.DimGray;
            this.lblModuleName.Location = new System.Drawing.Point(8, 12);
            this.lblModuleName.Name = "lblModuleName";
            this.lblModuleName.Size = new System.Drawing.Size(189, 15);
            this.lblModuleName.TabIndex = 0;
            this.lblModuleName.Text = "Changed files backed up on ";
            // 
            // frmChangedFilesForBackup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.splMain);
            this.Controls.Add(this.pnlTitle);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "frmChangedFilesForBackup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Backed Up Files";
            this.splMain.Panel1.ResumeLayout(false);
            this.splMain.Panel2.ResumeLayout(false);
            this.splMain.Panel2.PerformLayout();
            this.splMain.ResumeLayout(false);
            this.pnlError.ResumeLayout(false);
            this.pnlError.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ctxMenuStrip.ResumeLayout(false);
            this.tlsMoreOptions.ResumeLayout(false);
            this.tlsMoreOptions.PerformLayout();
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.SplitContainer splMain;
        private System.Windows.Forms.Panel pnlError;
        private System.Windows.Forms.Button btnRetry;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ListView lstChanges;
        private System.Windows.Forms.ColumnHeader colTimeStamp;
        private System.Windows.Forms.ColumnHeader colMain;
        private System.Windows.Forms.ColumnHeader colStatus;
        private System.Windows.Forms.ColumnHeader colFolder;
        private System.Windows.Forms.Panel pnlTitle;
        private System.Windows.Forms.Label lblModuleName;
        private System.Windows.Forms.Label lblTimeStamp;
        private System.Windows.Forms.ToolStrip tlsMoreOptions;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton btnShowHiddenChanges;
        private System.Windows.Forms.ContextMenuStrip ctxMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem btnExcludeFile;
    }
}
