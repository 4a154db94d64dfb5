/*
 * Shows the file and folder changes found since the last backup, gathered from every module that
 * SystemController.Instance lists. LoadModuleChanges asks each module for its entries and filters
 * out files with the Hidden attribute or names matching
 * UISystemController.HiddenFilesRegularExpressions. It then trims, sorts and fills the ListView
 * through AddChange, after which UpdateWarnings swaps in a message pane when nothing is listed.
 * The toolbar links set showAll or showHiddenTemporaryFiles, reset previousChangesCount and call
 * Reload. The context menu hands a selected row's path to FileExcludeManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Common;
using Fenriro.Manager.Properties;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel.ChangesControl
{
    /// <summary>
    /// Hosted as a MainControlBase, whose Reload is overridden below so that every reload of the
    /// control also reloads the change list.
    /// </summary>
    public class ChangesControl : MainControlBase
    {
        #region Member Variables and Constructors

        /// <summary>
        /// InitializeComponent must run before the placeholder is replaced, because label4 and its
        /// designer text exist only after it.
        /// </summary>
        public ChangesControl()
        {
            InitializeComponent();

            // The designer text contains a placeholder that is replaced with the branded product
            // name at runtime.
            label4.Text = label4.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);
        }

        private IContainer components;
        private ListView lstChanges;
        private ColumnHeader colMain;
        private ImageList imageList1;
        private ToolStrip tlsMoreOptions;
        private ColumnHeader colStatus;
        private Panel pnlError;
        private Button btnRetry;
        private Label label2;
        private PictureBox pictureBox1;
        private SplitContainer splMain;
        private Panel pnlPendingCheck;
        private Button btnRetry2;
        private Label label4;
        private PictureBox pictureBox2;
        private ColumnHeader colTimeStamp;
        private ColumnHeader colFolder;
        private ToolStripButton btnShowHiddenChanges;
        private ToolStripButton btnShowOlderChanges;
        private ToolStripLabel toolStripLabel1;
        private Panel pnlMaxReached;
        private Label lblMax;
        private PictureBox pictureBox3;
        private ToolStrip tlsMain;
        private ToolStripButton btnRefresh;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// While false, LoadModuleChanges filters hidden entries. Only the Show hidden link sets
        /// it, to true, and nothing in this class sets it back.
        /// </summary>
        private bool showHiddenTemporaryFiles;
        /// <summary>
        /// Number of entries filtered out in the latest load. It is reset at the start of each load
        /// and read by UpdateWarnings to decide whether the empty-state pane may appear.
        /// </summary>
        private int hiddenTemporyFilesCount;
        /// <summary>
        /// Total entry count at the last list rebuild. It starts at 0, so a first load that finds
        /// no changes takes the unchanged-count path and leaves the designer's empty list.
        /// </summary>
        private int previousChangesCount;
        /// <summary>
        /// Once set by the Show older link, every later load requests int.MaxValue entries and
        /// skips trimming. It is never cleared here.
        /// </summary>
        private bool showAll;
        private ContextMenuStrip ctxMenuStrip;
        private ToolStripMenuItem btnExcludeFile;
        /// <summary>
        /// True while LoadModuleChanges runs. It is a plain bool with no locking, checked and set
        /// at the top of that method.
        /// </summary>
        private bool updating;

        /// <summary>
        /// The designer container owns imageList1 and ctxMenuStrip, since both were created with
        /// it. Child controls are disposed by the base Control.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangesControl));
            this.lstChanges = new System.Windows.Forms.ListView();
            this.colTimeStamp = new System.Windows.Forms.ColumnHeader();
            this.colMain = new System.Windows.Forms.ColumnHeader();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.colFolder = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tlsMoreOptions = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.btnShowHiddenChanges = new System.Windows.Forms.ToolStripButton();
            this.btnShowOlderChanges = new System.Windows.Forms.ToolStripButton();
            this.pnlError = new System.Windows.Forms.Panel();
            this.btnRetry = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.splMain = new System.Windows.Forms.SplitContainer();
            this.pnlPendingCheck = new System.Windows.Forms.Panel();
            this.btnRetry2 = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pnlMaxReached = new System.Windows.Forms.Panel();
            this.lblMax = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.tlsMain = new System.Windows.Forms.ToolStrip();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ctxMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnExcludeFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tlsMoreOptions.SuspendLayout();
            this.pnlError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.splMain.Panel1.SuspendLayout();
            this.splMain.Panel2.SuspendLayout();
            this.splMain.SuspendLayout();
            this.pnlPendingCheck.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.pnlMaxReached.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.tlsMain.SuspendLayout();
            this.ctxMenuStrip.SuspendLayout();
            this.SuspendLayout();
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
            this.lstChanges.ForeColor = System.Drawing.Color.Black;
            this.lstChanges.FullRowSelect = true;
            this.lstChanges.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstChanges.Location = new System.Drawing.Point(0, 57);
            this.lstChanges.Name = "lstChanges";
            this.lstChanges.Size = new System.Drawing.Size(656, 152);
            this.lstChanges.SmallImageList = this.imageList1;
            this.lstChanges.TabIndex = 0;
            this.lstChanges.UseCompatibleStateImageBehavior = false;
            this.lstChanges.View = System.Windows.Forms.View.Details;
            // 
            // colTimeStamp
            // 
            this.colTimeStamp.Text = "Time";
            this.colTimeStamp.Width = 143;
            // 
            // colMain
            // 
            this.colMain.Text = "";
            this.colMain.Width = 263;
            // 
            // colStatus
            // 
            this.colStatus.Text = "Backup Status";
            this.colStatus.Width = 158;
            // 
            // colFolder
            // 
            this.colFolder.Text = "Folder";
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
            // 
            // tlsMoreOptions
            // 
            this.tlsMoreOptions.BackColor = System.Drawing.Color.White;
            this.tlsMoreOptions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tlsMoreOptions.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tlsMoreOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.btnShowHiddenChanges,
            this.btnShowOlderChanges});
            this.tlsMoreOptions.Location = new System.Drawing.Point(0, 59);
            this.tlsMoreOptions.Name = "tlsMoreOptions";
            this.tlsMoreOptions.Size = new System.Drawing.Size(656, 25);
            this.tlsMoreOptions.TabIndex = 1;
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
            // btnShowOlderChanges
            // 
            this.btnShowOlderChanges.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Underline);
            this.btnShowOlderChanges.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnShowOlderChanges.Image = ((System.Drawing.Image)(resources.GetObject("btnShowOlderChanges.Image")));
            this.btnShowOlderChanges.Name = "btnShowOlderChanges";
            this.btnShowOlderChanges.Size = new System.Drawing.Size(151, 22);
            this.btnShowOlderChanges.Text = "Show 0 older changes...";
            this.btnShowOlderChanges.Visible = false;
            this.btnShowOlderChanges.Click += new System.EventHandler(this.btnShowAllChanges_Click);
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
            this.pnlError.Size = new System.Drawing.Size(656, 138);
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
            this.label2.Size = new System.Drawing.Size(287, 15);
            this.label2.TabIndex = 1;
            this.label2.Text = "No changes have been found since the last backup.";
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
            // splMain
            // 
            this.splMain.BackColor = System.Drawing.Color.White;
            this.splMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splMain.Location = new System.Drawing.Point(0, 0);
            this.splMain.Name = "splMain";
            this.splMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splMain.Panel1
            // 
            this.splMain.Panel1.BackColor = System.Drawing.Color.White;
            this.splMain.Panel1.Controls.Add(this.pnlPendingCheck);
            this.splMain.Panel1.Controls.Add(this.pnlError);
            // 
            // splMain.Panel2
            // 
            this.splMain.Panel2.Controls.Add(this.lstChanges);
            this.splMain.Panel2.Controls.Add(this.pnlMaxReached);
            this.splMain.Panel2.Controls.Add(this.tlsMain);
            this.splMain.Panel2.Controls.Add(this.tlsMoreOptions);
            this.splMain.Size = new System.Drawing.Size(656, 464);
            this.splMain.SplitterDistance = 251;
            this.splMain.TabIndex = 5;
            // 
            // pnlPendingCheck
            // 
            this.pnlPendingCheck.BackColor = System.Drawing.Color.White;
            this.pnlPendingCheck.Controls.Add(this.btnRetry2);
            this.pnlPendingCheck.Controls.Add(this.label4);
            this.pnlPendingCheck.Controls.Add(this.pictureBox2);
            this.pnlPendingCheck.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlPendingCheck.Location = new System.Drawing.Point(0, 138);
            this.pnlPendingCheck.Name = "pnlPendingCheck";
            this.pnlPendingCheck.Size = new System.Drawing.Size(656, 138);
            this.pnlPendingCheck.TabIndex = 5;
            // 
            // btnRetry2
            // 
            this.btnRetry2.Location = new System.Drawing.Point(66, 82);
            this.btnRetry2.Name = "btnRetry2";
            this.btnRetry2.Size = new System.Drawing.Size(88, 23);
            this.btnRetry2.TabIndex = 3;
            this.btnRetry2.Text = "Refresh";
            this.btnRetry2.UseVisualStyleBackColor = true;
            this.btnRetry2.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.SteelBlue;
            this.label4.Location = new System.Drawing.Point(63, 46);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(391, 15);
            this.label4.TabIndex = 1;
            this.label4.Text = "[%Product Name%] still needs to check for any files that were changed.";
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox2.BackgroundImage")));
            this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox2.Location = new System.Drawing.Point(19, 34);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(38, 38);
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            // 
            // pnlMaxReached
            // 
            this.pnlMaxReached.BackColor = System.Drawing.Color.LightYellow;
            this.pnlMaxReached.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlMaxReached.Controls.Add(this.lblMax);
            this.pnlMaxReached.Controls.Add(this.pictureBox3);
            this.pnlMaxReached.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlMaxReached.Location = new System.Drawing.Point(0, 31);
            this.pnlMaxReached.Name = "pnlMaxReached";
            this.pnlMaxReached.Size = new System.Drawing.Size(656, 26);
            this.pnlMaxReached.TabIndex = 2;
            this.pnlMaxReached.Visible = false;
            // 
            // lblMax
            // 
            this.lblMax.AutoSize = true;
            this.lblMax.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblMax.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblMax.Location = new System.Drawing.Point(27, 4);
            this.lblMax.Name = "lblMax";
            this.lblMax.Size = new System.Drawing.Size(239, 15);
            this.lblMax.TabIndex = 2;
            this.lblMax.Text = "Only 1,000 changes will be displayed here.";
            // 
            // pictureBox3
            // 
            this.pictureBox3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox3.BackgroundImage")));
            this.pictureBox3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox3.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox3.Location = new System.Drawing.Point(0, 0);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(26, 24);
            this.pictureBox3.TabIndex = 1;
            this.pictureBox3.TabStop = false;
            // 
            // tlsMain
            // 
            this.tlsMain.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tlsMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.tlsMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.tlsMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tlsMain.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.tlsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRefresh,
            this.toolStripSeparator1});
            this.tlsMain.Location = new System.Drawing.Point(0, 0);
            this.tlsMain.Name = "tlsMain";
            this.tlsMain.Size = new System.Drawing.Size(656, 31);
            this.tlsMain.TabIndex = 4;
            this.tlsMain.Text = "toolStrip1";
            // 
            // btnRefresh
            // 
            this.btnRefresh.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnRefresh.Font = new System.Drawing.Font("Arial", 9F);
            this.btnRefresh.Image = global::Fenriro.Manager.Properties.Resources.move24;
            this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(79, 28);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // ctxMenuStrip
            // 
            this.ctxMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnExcludeFile});
            this.ctxMenuStrip.Name = "ctxMenuStrip";
            this.ctxMenuStrip.Size = new System.Drawing.Size(276, 48);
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
            // ChangesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splMain);
            this.Name = "ChangesControl";
            this.Size = new System.Drawing.Size(656, 464);
            this.tlsMoreOptions.ResumeLayout(false);
            this.tlsMoreOptions.PerformLayout();
            this.pnlError.ResumeLayout(false);
            this.pnlError.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.splMain.Panel1.ResumeLayout(false);
            this.splMain.Panel2.ResumeLayout(false);
            this.splMain.Panel2.PerformLayout();
            this.splMain.ResumeLayout(false);
            this.pnlPendingCheck.ResumeLayout(false);
            this.pnlPendingCheck.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.pnlMaxReached.ResumeLayout(false);
            this.pnlMaxReached.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.tlsMain.ResumeLayout(false);
            this.tlsMain.PerformLayout();
            this.ctxMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #endregion

        /// <summary>
        /// The base reload runs first, then 100 entries are requested. LoadModuleChanges raises
        /// that to int.MaxValue when showAll is set, and its result is ignored here.
        /// </summary>
        public override void Reload()
        {
            base.Reload();

            LoadModuleChanges(showAll, 100);
        }

        #region Control Logics

        /// <summary>
        /// Runs the same load as Reload without the base Reload. It returns false if a load is
        /// already running or a module reports UNDEFINED_FAIL.
        /// </summary>
        public bool UpdateModuleChanges()
        {
            return LoadModuleChanges(showAll, 100);
        }

        /// <summary>
        /// changesRequested goes to each module separately, so up to that many entries per module
        /// arrive before the combined list is trimmed. It returns true after a full rebuild and
        /// also after the unchanged-count shortcut.
        /// </summary>
        public bool LoadModuleChanges(bool AllChanges, int changesRequested)
        {
            // Guards against re-entry while a load is running. A nested call returns false without
            // touching the list, and every exit path below must clear this flag again.
            if (updating)
                return false;
            updating = true;

            // Showing all changes overrides the requested count, so the trimming step below does
            // nothing and the 1,000 limit check can trigger.
            if (showAll)
                changesRequested = int.MaxValue;

            // specFolder records whether any row got a Folder subitem. alternate flips once per
            // row to shade every second row.
            bool specFolder = false;
            bool alternate = false;
            bool maxReached = false;
            // The banner is hidden up front and shown again only if this load passes the limit.
            pnlMaxReached.Visible = false;

            // The list pane is shown by default. UpdateWarnings may swap back to the message pane
            // after the rows are in place.
            splMain.Panel1Collapsed = true;
            splMain.Panel2Collapsed = false;
            int changesCount = 0;
            // changesCount is local, but the hidden count is a field so that UpdateWarnings can
            // read it after this method returns.
            hiddenTemporyFilesCount = 0;

            List<XMLLogEntry> list = new List<XMLLogEntry>();

            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                // A fresh log per module, filled by reference in the next call.
                XMLLog moduleChanges = new XMLLog();

                int changesMade = 0;
                // Only UNDEFINED_FAIL aborts. Any other result is treated as success and
                // moduleChanges is read as returned.
                Fenriro.Common.Definitions.ReturnResult bOK = SystemController.SystemController.Instance.GetUniqueNewChanges(module.ModuleName, 
                    changesRequested, out changesMade, ref moduleChanges);
                // A single module failing with UNDEFINED_FAIL abandons the whole load and leaves
                // the current list unchanged.
                if (bOK == Fenriro.Common.Definitions.ReturnResult.UNDEFINED_FAIL)
                {
                    updating = false;
                    return false;
                }
                // Every returned entry is counted, hidden ones included, so changesCount is the
                // total before filtering.
                changesCount += moduleChanges.LogEntries.Count;
                // changesCount is summed across modules, so the limit can be reached part way
                // through the module list. This can only happen when the request exceeds 1000,
                // which in practice means showAll.
                if (changesRequested > 1000 && changesCount > 1000)
                {
                    lblMax.Text = String.Format("Only the latest {0} changes will be shown here.",
                        1000.ToString());
                    maxReached = true;
                }

                foreach (XMLLogEntry LogEntry in moduleChanges.LogEntries)
                {
                    // Nothing is filtered once the user has asked to see hidden changes, so
                    // hiddenTemporyFilesCount stays 0 on those loads.
                    bool hidden = false;
                    if (!showHiddenTemporaryFiles)
                    {
                        // If this is a Hidden file by attribute, don't show it...
                        string fullFilename = LogEntry.FileName;
                        string filename = fullFilename;
                        // A folder path ends in a backslash. That backslash is stripped first so
                        // the last segment becomes the name, e.g. "C:\a\b\" gives "b".
                        if (filename.EndsWith(@"\"))
                            filename = filename.Substring(0, filename.LastIndexOf(@"\"));
                        // Keeps the text after the last backslash, e.g. "C:\a\report.tmp" gives
                        // "report.tmp". A path with no backslash stays whole, since LastIndexOf
                        // returns -1 and adding 1 gives 0.
                        filename = filename.Substring(filename.LastIndexOf(@"\") + 1);
                        try
                        {
                            // File.Exists is false for folders, so only files can be hidden by
                            // their attribute. Errors such as access denied leave the entry
                            // visible.
                            if ((File.Exists(fullFilename)) &&
                                ((File.GetAttributes(fullFilename) & FileAttributes.Hidden) ==
                                 FileAttributes.Hidden))
                            {
                                hiddenTemporyFilesCount++;
                                hidden = true;
                            }
                        }
                        catch { }

                        // ... or if it's a file to be excluded
                        try
                        {
                            // The patterns are matched against the last segment only. An exception
                            // here abandons the remaining patterns for this entry, which keeps
                            // whatever hidden state it has so far.
                            foreach (Regex filenameRegex in UISystemController.HiddenFilesRegularExpressions)
                            {
                                // The !hidden check makes sure an entry is counted at most once,
                                // even if it matched the Hidden attribute or several patterns.
                                if (!hidden && filenameRegex.IsMatch(filename))
                                {
                                    hiddenTemporyFilesCount++;
                                    hidden = true;
                                }
                            }
                        }
                        catch { }
                    }
                    if (hidden == false)
                    {
                        // The module name is stamped on the entry because the rebuild loop runs
                        // after the module loop and passes it to AddChange.
                        LogEntry.ModuleName = module.ModuleName;
                        list.Add(LogEntry);
                    }
                }
            }

            // Drops entries from the end until the list holds the requested count. For example,
            // 130 visible entries with 100 requested removes 30.
            int toRemove = 0;
            if (list.Count > changesRequested)
            {
                if (!showAll)
                {
                    for (int i = (list.Count - changesRequested); i > 0; i--)
                    {
                        list.RemoveAt(list.Count - 1);
                        toRemove++;
                    }
                }
            }

            // All three more-options controls start hidden, and only the conditions below show
            // them. The strip appears when either link does.
            btnShowHiddenChanges.Visible = false;
            btnShowOlderChanges.Visible = false;
            tlsMoreOptions.Visible = false;
            // Older changes are the ones neither shown nor hidden. For example, 150 total, 100
            // listed and 20 hidden gives "Show 30 older change(s)...".
            if (changesCount > (list.Count + hiddenTemporyFilesCount))
            {
                btnShowOlderChanges.Visible = true;
                tlsMoreOptions.Visible = true;
                btnShowOlderChanges.Text = String.Format("Show {0} older change(s)...", (changesCount - list.Count - hiddenTemporyFilesCount));
            }
            if (hiddenTemporyFilesCount > 0)
            {
                btnShowHiddenChanges.Visible = true;
                tlsMoreOptions.Visible = true;
                btnShowHiddenChanges.Text = String.Format("Show {0} hidden change(s)...", hiddenTemporyFilesCount);
            }

            // When the total number of changes matches the previous load, the existing list items
            // are kept and only the warnings, buttons and banner are refreshed. Anything that
            // changes filtering must reset previousChangesCount, or the list will not be redrawn.
            if (changesCount == previousChangesCount)
            {
                UpdateWarnings();
                // When the 1,000 banner is shown it takes the place of the "older changes" link.
                if (maxReached)
                {
                    pnlMaxReached.Visible = true;
                    btnShowOlderChanges.Visible = false;
                }
                updating = false;
                return true;
            }
            // This is recorded before the rows are added, so a row that fails to add does not stop
            // a later load with the same total from taking the shortcut.
            previousChangesCount = changesCount;
            // The list is sorted before it is filled, so the alternating row shading follows the
            // display order.
            list.Sort();

            // Rows are cleared only on this path, so the shortcut path never removes or replaces
            // rows.
            lstChanges.Items.Clear();
            foreach (XMLLogEntry LogEntry in list)
            {
                bool specItem = false;
                try
                {
                    // The flag flips before the row is added, and it starts false, so the first
                    // row is shaded.
                    alternate = !alternate;
                    bool folder = false;
                    // An entry counts as a folder if either its original or its renamed path ends
                    // in a backslash.
                    if ((LogEntry.FileName.EndsWith(@"\")) ||
                        (LogEntry.Renamed.EndsWith(@"\")))
                    {
                        folder = true;
                    }

                    // PendingBackup is always true here, so every row reads "Pending Backup".
                    // FileName is passed both as the shown name and as Path, which becomes the
                    // row's Tag.
                    AddChange(LogEntry.ModuleName,true, 
                        LogEntry.DateTime,
                        LogEntry.ChangeType,LogEntry.FileName,
                        folder, 
                        LogEntry.FileName, alternate, out specItem);
                    if (specItem)
                    {
                        specFolder = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failing entry is logged and skipped, and the loop goes on with the next
                    // one.
                    UILogProvider.WriteToLog("ChangesControl - Cannot list change entry - Exception: " + ex.Message);
                }
            }

            // Column 1 (sentence) and column 3 (Folder) are sized to their content. Columns 0 and
            // 2 keep their designer widths of 143 and 158.
            lstChanges.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
            lstChanges.AutoResizeColumn(3, ColumnHeaderAutoResizeStyle.ColumnContent);

            // If any row has a module folder, the Folder column is moved to the front. Otherwise
            // rows are indented instead.
            if (specFolder)
            {
                // DisplayIndex moves only the on-screen position, so subitems still use index 3.
                // Nothing in this class moves the column back on later loads.
                lstChanges.Columns[3].DisplayIndex = 0;
            }
            else
            {
                foreach (ListViewItem item in lstChanges.Items)
                {
                    // An IndentCount of 1 shifts each row's first column by one small-image width.
                    item.IndentCount = 1;
                }
            }
            // This must run after the rows exist, since it tests lstChanges.Items.Count.
            UpdateWarnings();
            if (maxReached)
            {
                pnlMaxReached.Visible = true;
                btnShowOlderChanges.Visible = false;
            }
            updating = false;
            return true;
        }

        /// <summary>
        /// This only ever switches to the message pane. The list pane comes back when
        /// LoadModuleChanges uncollapses it at the start of the next load. For example, 0 listed
        /// and 3 hidden keeps the list pane, showing just the Show hidden link.
        /// </summary>
        public void UpdateWarnings()
        {
            // The empty-state panels replace the list only when nothing is listed and nothing was
            // filtered out as hidden.
            if ((lstChanges.Items.Count == 0) && (hiddenTemporyFilesCount==0))
            {
                bool pendingCheck = false;
                // One module with a pending check is enough to show the "still needs to check"
                // message instead of "no changes".
                foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
                {
                    if (SystemController.SystemController.Instance.IsCheckPending(module.ModuleName))
                    {
                        pendingCheck = true;
                        break;
                    }
                }
                if (pendingCheck)
                {
                    // A message to say that the product still hasn't completed a pre-backup
                    // check for changes made to your files.

                    pnlError.Visible = false;
                    pnlPendingCheck.Visible = true;
                }
                else
                {
                    // A message to say that no changes were found
                    // made to the filesystem for any folders that you are backing up...

                    pnlError.Visible = true;
                    pnlPendingCheck.Visible = false;
                }

                // Collapsing Panel2 hides the list, the limit banner and both toolstrips,
                // including the Refresh button, leaving only the chosen message.
                splMain.Panel1Collapsed = false;
                splMain.Panel2Collapsed = true;
            }
        }

        /// <summary>
        /// Adds one row to lstChanges and returns it. The columns are: 0 time text with the action
        /// icon, 1 the sentence, 2 the backup status, 3 the module name for modules other than the
        /// main one. Action must not be null, since ToLower is called on it, and a throw here is
        /// caught by the loop in LoadModuleChanges.
        /// </summary>
        public ListViewItem AddChange(string ModuleName,
                                       bool PendingBackup,
                                       DateTime TimeStamp,
                                       string Action,
                                       string FileName,
                                       bool Folder,
                                       string Path,
                                       bool alternate,
                                       out bool specFolder)
        {
            specFolder = false;
            // Only TimeStamp.Date is compared with DateTime.Today, so the time of day does not
            // change the wording. A stamp from yesterday at 23:59 gives "Yesterday at 23:59",
            // while dates four or more days back, or in the future, fall to the long date.
            string time = "";
            string alertMess = "";

            // DateTime.MinValue marks an unknown time. Dates up to three days back get relative
            // wording, and older ones get the long date.
            if (TimeStamp == DateTime.MinValue)
                time = "Unknown Time";
            else if (TimeStamp.Date == DateTime.Today)
                time = "Today at " + TimeStamp.ToString("HH:mm");
            else if (TimeStamp.Date == DateTime.Today.AddDays(-1))
                    time = "Yesterday at " + TimeStamp.ToString("HH:mm");
            else if (TimeStamp.Date == DateTime.Today.AddDays(-2))
                    time = "2 Days Ago at " + TimeStamp.ToString("HH:mm");
            else if (TimeStamp.Date == DateTime.Today.AddDays(-3))
                time = "3 Days Ago at " + TimeStamp.ToString("HH:mm");
            else
                time = TimeStamp.ToLongDateString() + " at " + TimeStamp.ToString("HH:mm");

            // The action text is lower-cased into the sentence, e.g. "Created" gives "You created
            // the file 'x'."
            alertMess = string.Format("You {2} the {0} '{1}'.", Folder ? "folder" : "file", FileName, Action.ToLower());

            ListViewItem item;
            // Image 0 is the blank icon, which is kept for any action not matched in the switch
            // below.
            item = lstChanges.Items.Add(time, 0);
            // The context menu and the exclude action read the path back from this Tag.
            item.Tag = Path;
            // Subitem colours are applied one by one because the item style is not copied to them.
            item.UseItemStyleForSubItems = false;
            item.SubItems.Add(alertMess);

            // The black status text is never used: the row text is gray or green depending on
            // PendingBackup, and the status subitem is DimGray either way.
            if (PendingBackup)
            {
                item.ForeColor = Color.DimGray;
                ListViewItem.ListViewSubItem lvsi =
                    item.SubItems.Add("Pending Backup");
                lvsi.ForeColor = Color.DimGray;
            }
            else
            {
                item.ForeColor = Color.Green;
                ListViewItem.ListViewSubItem lvsi =
                    item.SubItems.Add("Backup Successful");
                lvsi.ForeColor = Color.DimGray;
            }

            // The Folder subitem is added only for modules other than "Main Module" or an empty
            // name, and only those rows set specFolder.
            if (ModuleName != "Main Module" && ModuleName != "")
            {
                ListViewItem.ListViewSubItem lvsiFolder =
                    item.SubItems.Add(ModuleName);
                lvsiFolder.ForeColor = Color.SteelBlue;
                specFolder = true;
            }

            // Only the first three subitems are shaded here, since the Folder subitem exists only
            // on some rows.
            if (alternate)
            {
                // Because UseItemStyleForSubItems is false, the item colour alone would not shade
                // the subitems, so each one is set.
                item.BackColor = Color.AliceBlue;
                item.SubItems[0].BackColor = Color.AliceBlue;
                item.SubItems[1].BackColor = Color.AliceBlue;
                item.SubItems[2].BackColor = Color.AliceBlue;
            }

            // The indices follow imageList1: 1 is Add16, 2 is editSmall16 (used for both changed
            // and renamed), and 3 is deleteSmall.
            switch (Action.ToLower())
            {
                case "created":
                    item.ImageIndex = 1;
                    break;
                case "changed":
                    item.ImageIndex = 2;
                    break;
                case "renamed":
                    item.ImageIndex = 2;
                    break;
                case "deleted":
                    item.ImageIndex = 3;
                    break;
            }

            // LoadModuleChanges discards the returned item and uses only the out flag.
            return item;
        }
#endregion

        #region Event Handlers

        private void btnShowAllChanges_Click(object sender, EventArgs e)
        {
            // A count can never be -1, so this forces the next load past the "count unchanged"
            // shortcut and rebuilds the list with older entries included.
            previousChangesCount = -1;
            showAll = true;
            this.Reload();
        }

        private void btnShowHiddenChanges_Click(object sender, EventArgs e)
        {
            // Resets to -1 so the next load rebuilds the list even though the total change count
            // has not moved.
            previousChangesCount = -1;
            showHiddenTemporaryFiles = true;
            this.Reload();
        }

        private void btnReload_Click(object sender, EventArgs e)
        {
            this.Reload();
        }

        /// <summary>
        /// Refresh keeps showAll and showHiddenTemporaryFiles as they are and does not reset
        /// previousChangesCount. The rows are therefore rebuilt only if the total count has moved.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            Reload();
        }        
#endregion

        private void ctxMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // The menu opens only for a single selected row whose path has an extension. Folders
            // and extensionless paths cancel it.
            if ((lstChanges.SelectedItems.Count == 1) &&
                (lstChanges.SelectedItems[0].Tag != null))
            {

                string folder = lstChanges.SelectedItems[0].Tag.ToString();
                // Path here is System.IO.Path, not a parameter. GetExtension gives an empty string
                // for a path ending in a backslash, so folder rows cancel the menu.
                string ext = Path.GetExtension(folder);
                if (ext != "")
                {
                    return;
                }
            }
            e.Cancel = true;
        }

        /// <summary>
        /// The selection is checked again here instead of relying on the Opening handler. Any
        /// exception from the exclude step is only logged, and the list is not reloaded afterwards.
        /// </summary>
        private void btnExcludeFile_Click(object sender, EventArgs e)
        {
            try
            {
                if ((lstChanges.SelectedItems.Count == 1) &&
                    (lstChanges.SelectedItems[0].Tag != null))
                {

                    // The row Tag holds the full path that was set in AddChange.
                    FileExcludeManager.ExcludeFile(this, lstChanges.SelectedItems[0].Tag.ToString());
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Unable to add exclude ERROR: " + ex.Message);
            }
        }
    }
}
